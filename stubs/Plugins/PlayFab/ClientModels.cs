// Stand-in for the PlayFab SDK's data models: the PlayFab.ClientModels requests and results that the game uses (with
// the members it reads or sets, named as PlayFab's JSON names them), and the two enums that
// src/PlayFab/PlayStreamModels/PlayStreamModels.cs names.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetPlayerCombinedInfoRequestParams
	{
		public bool GetUserAccountInfo;
		public bool GetUserVirtualCurrency;
		public bool GetPlayerStatistics;
		public bool GetUserReadOnlyData;
		public List<string> UserReadOnlyDataKeys;
		public bool GetUserData;
		public List<string> UserDataKeys;
		public bool GetTitleData;
		public List<string> TitleDataKeys;
	}

	public class GetPlayerCombinedInfoResultPayload
	{
		public UserAccountInfo AccountInfo;
		public Dictionary<string, int> UserVirtualCurrency;
		public List<StatisticValue> PlayerStatistics;
		public Dictionary<string, UserDataRecord> UserReadOnlyData;
		public Dictionary<string, UserDataRecord> UserData;
		public Dictionary<string, string> TitleData;
	}

	public class UserAccountInfo
	{
		public string PlayFabId;
		public string Username;
		public UserTitleInfo TitleInfo;
	}

	public class UserTitleInfo
	{
		public string DisplayName;
		public bool? isBanned;
	}

	public class StatisticValue
	{
		public string StatisticName;
		public int Value;
	}

	public class UserDataRecord
	{
		public string Value;
		public DateTime LastUpdated;
	}

	public class LoginWithPlayFabRequest
	{
		public string TitleId;
		public string Username;
		public string Password;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class LoginResult
	{
		public string PlayFabId;
		public string SessionTicket;
		public GetPlayerCombinedInfoResultPayload InfoResultPayload;
	}

	public class RegisterPlayFabUserRequest
	{
		public string TitleId;
		public string Username;
		public string Password;
		public string Email;
		public bool? RequireBothUsernameAndEmail;
	}

	public class RegisterPlayFabUserResult
	{
		public string PlayFabId;
		public string SessionTicket;
		public string Username;
	}

	public class ExecuteCloudScriptRequest
	{
		public string FunctionName;
		public object FunctionParameter;
		public bool? GeneratePlayStreamEvent;
	}

	public class ExecuteCloudScriptResult
	{
		/// <summary>The function's answer: a PlayFab.Json.JsonObject for a JSON object; null when the function failed.</summary>
		public object FunctionResult;
	}

	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult
	{
		public string DisplayName;
	}

	public class GetAccountInfoRequest
	{
		public string PlayFabId;
		public string Username;
	}

	public class GetAccountInfoResult
	{
		public UserAccountInfo AccountInfo;
	}

	public class GetUserDataRequest
	{
		public string PlayFabId;
		public List<string> Keys;
	}

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}

	public class UpdateUserDataResult
	{
	}

	public class GetUserInventoryRequest
	{
	}

	public class GetUserInventoryResult
	{
		public Dictionary<string, int> VirtualCurrency;
	}

	public class GetPlayerStatisticsRequest
	{
		public List<string> StatisticNames;
	}

	public class GetPlayerStatisticsResult
	{
		public List<StatisticValue> Statistics;
	}

	public class GetTitleNewsRequest
	{
		public int? Count;
	}

	public class GetTitleNewsResult
	{
		public List<TitleNewsItem> News;
	}

	public class TitleNewsItem
	{
		public string Title;
		public string Body;
	}

	public class GetContentDownloadUrlRequest
	{
		public string Key;
	}

	public class GetContentDownloadUrlResult
	{
		public string URL;
	}
}

namespace PlayFab.PlayStreamModels
{
	public enum PushNotificationPlatform { ApplePushNotificationService, GoogleCloudMessaging }

	/// <summary>
	/// PlayFab's enum lists more providers between PlayFab and Facebook, Custom among them, so only
	/// the names and the first two values match the SDK's.
	/// </summary>
	public enum LoginIdentityProvider { Unknown, PlayFab, Facebook }
}
