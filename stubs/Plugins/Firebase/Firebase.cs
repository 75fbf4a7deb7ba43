// Stand-in for SimpleFirebaseUnity (Firebase Realtime Database over REST): a node (Firebase) with Child, GetValue, Push
// and Delete, its success and failure events raised on the main thread (Engine.Post), and DataSnapshot.RawJson.
// The host named in the game is mapped to the server stand-in: requests go to StandIn.Settings.Server + "/firebase/".
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using UnityEngine;

namespace SimpleFirebaseUnity
{
	public class DataSnapshot
	{
		public string RawJson { get; private set; }

		internal DataSnapshot(string json) { RawJson = json; }
	}

	public class FirebaseError : Exception
	{
		public HttpStatusCode Status { get; private set; }

		public FirebaseError(HttpStatusCode status, string message) : base(message) { Status = status; }
	}

	public class Firebase
	{
		static readonly HttpClient http = new HttpClient();

		public Action<Firebase, DataSnapshot> OnGetSuccess, OnPushSuccess;
		public Action<Firebase, FirebaseError> OnGetFailed, OnPushFailed;

		readonly string path;

		public string Key { get; private set; }

		Firebase(string path, string key) { this.path = path; Key = key; }

		public static Firebase CreateNew(string host, string credential = "") { return new Firebase("", null); }

		/// <summary>A node under this one; with silence true it reports to this node's handlers.</summary>
		public Firebase Child(string key, bool silence = false)
		{
			var child = new Firebase(path + "/" + key, key);
			if (silence)
			{
				child.OnGetSuccess = OnGetSuccess; child.OnGetFailed = OnGetFailed;
				child.OnPushSuccess = OnPushSuccess; child.OnPushFailed = OnPushFailed;
			}
			return child;
		}

		public void GetValue() { Send(HttpMethod.Get, null, OnGetSuccess, OnGetFailed); }

		/// <summary>Adds the value under a new time-ordered key; without isJson it is sent as a JSON string.</summary>
		public void Push(string json, bool isJson)
		{
			Send(HttpMethod.Post, isJson ? json : Newtonsoft.Json.JsonConvert.SerializeObject(json), OnPushSuccess, OnPushFailed);
		}

		public void Delete() { Send(HttpMethod.Delete, null, null, null); }

		void Send(HttpMethod method, string body, Action<Firebase, DataSnapshot> ok, Action<Firebase, FirebaseError> fail)
		{
			string url = StandIn.Settings.Server.TrimEnd('/') + "/firebase/" + string.Join("/", path.TrimStart('/').Split('/').Select(Uri.EscapeDataString)) + ".json";
			var request = new HttpRequestMessage(method, url);
			if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
			http.SendAsync(request).ContinueWith(t =>
			{
				FirebaseError error = null;
				string text = null;
				if (t.IsFaulted) error = new FirebaseError(0, t.Exception.GetBaseException().Message);
				else
				{
					text = t.Result.Content.ReadAsStringAsync().Result;
					if (!t.Result.IsSuccessStatusCode) error = new FirebaseError(t.Result.StatusCode, text);
				}
				Engine.Post(() =>
				{
					if (error != null) { if (fail != null) fail(this, error); }
					else if (ok != null) ok(this, new DataSnapshot(text));
				});
			});
		}
	}
}
