// Stand-in for the PlayFab Unity SDK's client side: PlayFabClientAPI (the calls the game makes), PlayFabSettings,
// PlayFabSharedSettings, PlayFabError/PlayFabErrorCode and PlayFab.Json.JsonObject. Each call is an HTTP POST of the
// request as JSON to StandIn.Settings.Server + "/Client/<ApiName>" (the PlayFab stand-in in stubs/server/playfab.js);
// the session ticket from a login or registration goes with every later call, and the result or error callback runs
// on the engine loop's thread, as the SDK runs them on Unity's main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId;
	}

	public class PlayFabSharedSettings : UnityEngine.Object
	{
		public string TitleId;
	}

	public enum PlayFabErrorCode
	{
		Unknown = 1,
		AccountNotFound = 1001,
		AccountBanned = 1002,
		InvalidUsernameOrPassword = 1003,
	}

	public class PlayFabError
	{
		public int HttpCode;
		public string HttpStatus;
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		internal string ApiEndpoint;
		internal string ErrorName;

		public override string ToString()
		{
			return ApiEndpoint + ": " + ErrorName + ": " + ErrorMessage;
		}
	}

	public static class PlayFabClientAPI
	{
		static readonly HttpClient http = new HttpClient();
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
		static string sessionTicket;

		/// <summary>
		/// customData is ignored in this stub, while the SDK hands it back on the result and on the
		/// error; a login or registration request with no TitleId also goes out as it is, while the
		/// SDK fills it from PlayFabSettings.TitleId and throws if that is unset.
		/// </summary>
		public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("LoginWithPlayFab", request, resultCallback, errorCallback); }
		public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("RegisterPlayFabUser", request, resultCallback, errorCallback); }
		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("ExecuteCloudScript", request, resultCallback, errorCallback); }
		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("UpdateUserTitleDisplayName", request, resultCallback, errorCallback); }
		public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetAccountInfo", request, resultCallback, errorCallback); }
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetUserData", request, resultCallback, errorCallback); }
		public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetUserReadOnlyData", request, resultCallback, errorCallback); }
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("UpdateUserData", request, resultCallback, errorCallback); }
		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetUserInventory", request, resultCallback, errorCallback); }
		public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetPlayerStatistics", request, resultCallback, errorCallback); }
		public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetTitleNews", request, resultCallback, errorCallback); }
		public static void GetContentDownloadUrl(GetContentDownloadUrlRequest request, Action<GetContentDownloadUrlResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) { Post("GetContentDownloadUrl", request, resultCallback, errorCallback); }

		static void Post<TResult>(string api, object request, Action<TResult> resultCallback, Action<PlayFabError> errorCallback) where TResult : class
		{
			string endpoint = "/Client/" + api;
			var message = new HttpRequestMessage(HttpMethod.Post, StandIn.Settings.Server.TrimEnd('/') + endpoint);
			message.Content = new StringContent(JsonConvert.SerializeObject(request, settings), Encoding.UTF8, "application/json");
			// Before any login the call simply goes out without the header; the SDK instead throws
			// for calls that need a logged-in player.
			if (!string.IsNullOrEmpty(sessionTicket)) message.Headers.Add("X-Authorization", sessionTicket);
			Task.Run(async () => {
				TResult result = null;
				var error = new PlayFabError { ApiEndpoint = endpoint, Error = PlayFabErrorCode.Unknown, ErrorName = "ServiceUnavailable" };
				try {
					HttpResponseMessage response = await http.SendAsync(message);
					JObject body = JObject.Parse(await response.Content.ReadAsStringAsync());
					error.HttpCode = (int)response.StatusCode;
					error.HttpStatus = (string)body["status"];
					if (response.IsSuccessStatusCode) {
						result = body["data"].ToObject<TResult>();
					} else {
						error.ErrorName = (string)body["error"];
						error.ErrorMessage = (string)body["errorMessage"];
						PlayFabErrorCode code;
						// The code is looked up by the error's name, so a name missing from this
						// short enum leaves Unknown; the SDK takes the numeric errorCode from the
						// reply.
						if (Enum.TryParse(error.ErrorName, out code)) error.Error = code;
					}
				} catch (Exception e) {
					error.ErrorMessage = e.Message;
				}
				Engine.Post(() => {
					if (result == null) {
						if (errorCallback != null) errorCallback(error);
						return;
					}
					Received(result);
					if (resultCallback != null) resultCallback(result);
				});
			});
		}

		// Keeps the session ticket for later calls and hands a CloudScript object result over as a JsonObject.
		static void Received(object result)
		{
			var login = result as LoginResult;
			if (login != null) sessionTicket = login.SessionTicket;
			var register = result as RegisterPlayFabUserResult;
			if (register != null) sessionTicket = register.SessionTicket;
			var script = result as ExecuteCloudScriptResult;
			if (script != null && script.FunctionResult is JToken) script.FunctionResult = Json.JsonObject.FromToken((JToken)script.FunctionResult);
		}
	}
}

namespace PlayFab.Json
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}

		internal static object FromToken(JToken token)
		{
			var obj = token as JObject;
			if (obj != null) {
				var result = new JsonObject();
				foreach (var p in obj.Properties()) result[p.Name] = FromToken(p.Value);
				return result;
			}
			var array = token as JArray;
			if (array != null) {
				var list = new List<object>();
				foreach (var item in array) list.Add(FromToken(item));
				return list;
			}
			return ((JValue)token).Value;
		}
	}
}
