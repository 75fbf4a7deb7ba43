// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in as the identity given to this Host
// (StandIn.Settings.FacebookId / FacebookName / FacebookEmail), Graph API "me?fields=..." answered from it, pictures
// as blank textures, and Canvas.Pay, which takes no payment: it always answers with an error (unpaid).
// Every callback runs on the main thread (Engine.Post).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public enum HttpMethod { GET }

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult { Texture2D Texture { get; } }
	public interface ILoginResult : IResult { }
	public interface IAccessTokenRefreshResult : IResult { }
	public interface IPayResult : IResult { }

	class Result : IGraphResult, ILoginResult, IAccessTokenRefreshResult, IPayResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		/// <summary>
		/// Always false here, while the Facebook SDK sets it when the user closes its dialog.
		/// </summary>
		public bool Cancelled { get { return false; } }
		public Texture2D Texture { get; private set; }

		public Result(string error, IDictionary<string, object> values, Texture2D texture = null)
		{
			Error = error;
			ResultDictionary = values ?? new Dictionary<string, object>();
			RawResult = JsonConvert.SerializeObject(error != null ? new Dictionary<string, object> { { "error", error } } : ResultDictionary);
			Texture = texture;
		}
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; private set; }

		static void Answer<T>(FacebookDelegate<T> callback, Result result) where T : IResult
		{
			if (callback != null) Engine.Post(() => callback((T)(IResult)result));
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) Engine.Post(() => onInitComplete());
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(callback); }

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(callback); }

		static void LogIn(FacebookDelegate<ILoginResult> callback)
		{
			// No login dialog is shown; the result comes at once from the identity in settings,
			// not from the user as in the SDK.
			if (!IsInitialized) { Answer(callback, new Result("FB.Init has not been called", null)); return; }
			if (string.IsNullOrEmpty(StandIn.Settings.FacebookId)) { Answer(callback, new Result("No Facebook identity is set for this player", null)); return; }
			IsLoggedIn = true;
			Answer(callback, new Result(null, new Dictionary<string, object> { { "user_id", StandIn.Settings.FacebookId } }));
		}

		public static void LogOut() { IsLoggedIn = false; }

		/// <summary>Graph API GET: "me" (or this player's id) with ?fields=id,name,email, and "&lt;id&gt;/picture".</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			string[] parts = query.Split('?');
			string[] path = parts[0].Trim('/').Split('/');
			var args = parts.Length > 1 ? parts[1].Split('&').Select(a => a.Split('=')).ToDictionary(a => a[0], a => a.Length > 1 ? Uri.UnescapeDataString(a[1]) : "") : new Dictionary<string, string>();
			bool me = path[0] == "me" || path[0] == StandIn.Settings.FacebookId;
			if (!IsLoggedIn) Answer(callback, new Result("An active access token must be used to query information about the current user.", null));
			else if (path.Length == 2 && path[1] == "picture")
			{
				int width, height;
				int.TryParse(args.ContainsKey("width") ? args["width"] : "50", out width);
				int.TryParse(args.ContainsKey("height") ? args["height"] : "50", out height);
				// Returns a new texture of the requested size, 50 by 50 when none is given, in
				// place of the profile picture the Graph API returns.
				Answer(callback, new Result(null, null, new Texture2D(Math.Max(width, 1), Math.Max(height, 1))));
			}
			else if (path.Length == 1 && me)
			{
				var known = new Dictionary<string, object> { { "id", StandIn.Settings.FacebookId }, { "name", StandIn.Settings.FacebookName }, { "email", StandIn.Settings.FacebookEmail } };
				string fields = args.ContainsKey("fields") ? args["fields"] : "id,name";
				var values = new Dictionary<string, object>();
				foreach (string f in fields.Split(','))
					if (known.ContainsKey(f) && !string.IsNullOrEmpty((string)known[f])) values[f] = known[f];
				Answer(callback, new Result(null, values));
			}
			else Answer(callback, new Result("Unsupported get request: " + query, null));
		}

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
			{
				Answer(callback, IsLoggedIn ? new Result(null, new Dictionary<string, object> { { "user_id", StandIn.Settings.FacebookId } }) : new Result("No access token to refresh", null));
			}
		}

		public static class Canvas
		{
			/// <summary>Billing stays in force: no payment is taken, so the answer is always an error.</summary>
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
				string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				Answer(callback, new Result("Payment not completed: no payment is taken for " + product, null));
			}
		}
	}
}
