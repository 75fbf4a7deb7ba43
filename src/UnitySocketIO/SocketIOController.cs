/*
 * A MonoBehaviour front for a Socket.IO connection. Awake picks the WebGL or native implementation
 * by platform, adds it as a component and calls Init with the inspector settings. Every other
 * member forwards to that implementation, so all calls depend on Awake having run first. Callers
 * register handlers with On and Off, and send events with Emit, with or without data and an
 * acknowledgement callback.
 */
using UnityEngine;
using UnitySocketIO.SocketIO;
using UnitySocketIO.Events;

namespace UnitySocketIO
{
    public class SocketIOController : MonoBehaviour
    {
        public SocketIOSettings settings;

        private BaseSocketIO socketIO = null;

        public string SocketID
        {
            get
            {
                // Reads from the implementation created in Awake, so it throws if used before
                // Awake.
                return socketIO.SocketID;
            }
        }

        // Use this for initialization
        void Awake()
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                this.socketIO = this.gameObject.AddComponent<WebGLSocketIO>();
            }
            else
            {
                this.socketIO = this.gameObject.AddComponent<NativeSocketIO>();
            }
            this.socketIO.Init(this.settings);
        }

        public void Connect()
        {
            this.socketIO.Connect();
        }

        public void Close()
        {
            this.socketIO.Close();
        }

        public void Emit(string e)
        {
            this.socketIO.Emit(e);
        }

        public void Emit(string e, System.Action<string> action)
        {
            this.socketIO.Emit(e, action);
        }

        public void Emit(string e, string data)
        {
            this.socketIO.Emit(e, data);
        }

        public void Emit(string e, string data, System.Action<string> action)
        {
            this.socketIO.Emit(e, data, action);
        }

        public void Emit(string e, object data)
        {
            // Objects are serialized with JsonUtility, so only fields it can serialize are sent,
            // and the JSON string goes out through the string overload.
            this.socketIO.Emit(e, JsonUtility.ToJson(data));
        }

        public void On(string e, System.Action<SocketIOEvent> callback)
        {
            this.socketIO.On(e, callback);
        }

        public void Off(string e, System.Action<SocketIOEvent> callback)
        {
            this.socketIO.Off(e, callback);
        }
    }
}
