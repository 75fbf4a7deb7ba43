// Stand-in for the parts of the UnitySocketIO asset that src/UnitySocketIO lacks: SocketIOSettings, SocketIOEvent,
// BaseSocketIO and its NativeSocketIO / WebGLSocketIO, handed on to the NuGet package SocketIOClient. The address in
// the settings is mapped to the server stand-in (StandIn.Settings.Server). Events ("connect", "disconnect" and the
// server's) and acks are delivered on the main thread (Engine.Post); event data is the JSON text of the payload.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnitySocketIO.Events;

namespace UnitySocketIO.Events
{
	public class SocketIOEvent
	{
		public string name;
		public string data;

		public SocketIOEvent(string name, string data) { this.name = name; this.data = data; }
	}
}

namespace UnitySocketIO.SocketIO
{
	[Serializable]
	public class SocketIOSettings
	{
		public string url = "localhost";
		public int port = 3000;
	}

	public abstract class BaseSocketIO : MonoBehaviour
	{
		public abstract string SocketID { get; }
		public abstract void Init(SocketIOSettings settings);
		public abstract void Connect();
		public abstract void Close();
		public abstract void Emit(string e);
		public abstract void Emit(string e, Action<string> action);
		public abstract void Emit(string e, string data);
		public abstract void Emit(string e, string data, Action<string> action);
		public abstract void On(string e, Action<SocketIOEvent> callback);
		public abstract void Off(string e, Action<SocketIOEvent> callback);
	}

	public class NativeSocketIO : BaseSocketIO
	{
		SocketIOClient.SocketIO client;
		readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();

		public override string SocketID { get { return client == null ? null : client.Id; } }

		public override void Init(SocketIOSettings settings)
		{
			client = new SocketIOClient.SocketIO(new Uri(StandIn.Settings.Server));
			client.OnConnected += (s, a) => Dispatch("connect", null);
			client.OnDisconnected += (s, reason) => Dispatch("disconnect", JsonSerializer.Serialize(reason));
			client.OnAny((e, ctx) =>
			{
				JsonElement args = JsonDocument.Parse(ctx.RawText).RootElement;
				Dispatch(e, args.GetArrayLength() > 1 ? args[1].GetRawText() : null);
				return Task.CompletedTask;
			});
		}

		void Dispatch(string e, string data)
		{
			Engine.Post(() =>
			{
				List<Action<SocketIOEvent>> list;
				if (!handlers.TryGetValue(e, out list)) return;
				foreach (var callback in list.ToArray()) callback(new SocketIOEvent(e, data));
			});
		}

		public override void Connect() { Run(client.ConnectAsync()); }

		public override void Close() { Run(client.DisconnectAsync()); }

		// The connection belongs to the component: it ends with it.
		void OnDestroy() { if (client != null && client.Connected) Close(); }

		public override void Emit(string e) { Run(client.EmitAsync(e)); }

		public override void Emit(string e, Action<string> action) { Run(client.EmitAsync(e, Ack(action))); }

		public override void Emit(string e, string data) { Run(client.EmitAsync(e, new object[] { Parse(data) })); }

		public override void Emit(string e, string data, Action<string> action) { Run(client.EmitAsync(e, new object[] { Parse(data) }, Ack(action))); }

		public override void On(string e, Action<SocketIOEvent> callback)
		{
			if (!handlers.ContainsKey(e)) handlers[e] = new List<Action<SocketIOEvent>>();
			handlers[e].Add(callback);
		}

		public override void Off(string e, Action<SocketIOEvent> callback)
		{
			if (handlers.ContainsKey(e)) handlers[e].Remove(callback);
		}

		// The data string is JSON (SocketIOController sends JsonUtility.ToJson); it goes out as that JSON value.
		static JsonElement Parse(string data) { return JsonDocument.Parse(data).RootElement.Clone(); }

		static Func<SocketIOClient.Common.Messages.IDataMessage, Task> Ack(Action<string> action)
		{
			return message =>
			{
				Engine.Post(() => action(message.RawText));
				return Task.CompletedTask;
			};
		}

		static void Run(Task task)
		{
			task.ContinueWith(t => Engine.Post(() => Debug.Log("socket.io: " + t.Exception.GetBaseException().Message)), TaskContinuationOptions.OnlyOnFaulted);
		}
	}

	/// <summary>The browser build's bridge; off the browser it is the native client.</summary>
	public class WebGLSocketIO : NativeSocketIO { }
}
