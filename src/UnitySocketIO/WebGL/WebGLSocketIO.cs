/*
 * Serializable shapes for acknowledgement and event messages carried as JSON in the WebGL
 * Socket.IO path.
 */
using UnityEngine;
using UnitySocketIO.Events;

namespace UnitySocketIO.WebGL
{
    [System.Serializable]
    public class AckJson {
        public int packetID;
        public string data;
    }
    [System.Serializable]
    public class EventJson {
        public string socketEvent;
        public string eventData;
    }
}
