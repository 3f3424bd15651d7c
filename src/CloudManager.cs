using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Cloud save and leaderboards on the game's server. Each save slot is kept there under its
/// PlayerPrefs keys, the data unpacked with "||" for its newlines, as GameManager sends it. On
/// connecting, the copy of a slot with the later save time wins on both sides.
/// </summary>
public class CloudManager {
	const string DEVICE_ID_KEY = "CloudDeviceId";
	const string FACEBOOK_KEY = "CloudFacebook";
	const int TOP_ENTRIES = 10;
	const int NEAR_ENTRIES = 9;

	public static CloudManager inst = new CloudManager();

	static GameObject notifyObj = null;
	static string playFabId = null;
	static bool connecting = false;
	static bool usingFacebook = false;

	public static void SetNotifyObj(GameObject obj) {
		notifyObj = obj;
	}

	static void Notify(string method) {
		if (notifyObj != null) {
			notifyObj.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
	}

	static void Notify(string method, object value) {
		if (notifyObj != null) {
			notifyObj.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Returns true when a connection has started; CloudDone is then sent once the slots are
	/// synced or the attempt failed. An existing connection is kept unless Facebook is asked for.
	/// </summary>
	public static bool CloudConnect(bool forceFacebook) {
		if (connecting || (PlayFabClientAPI.IsClientLoggedIn() && !forceFacebook)) {
			return false;
		}
		connecting = true;
		if (forceFacebook || PlayerPrefs.GetInt(FACEBOOK_KEY, 0) == 1) {
			if (FB.IsInitialized) {
				FacebookLogin(forceFacebook);
			} else {
				FB.Init(() => FacebookLogin(forceFacebook));
			}
		} else {
			DeviceLogin();
		}
		return true;
	}

	static void DeviceLogin() {
		string deviceId = PlayerPrefs.GetString(DEVICE_ID_KEY, string.Empty);
		if (deviceId.Length == 0) {
			deviceId = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(DEVICE_ID_KEY, deviceId);
			PlayerPrefs.Save();
		}
		usingFacebook = false;
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest {
			CustomId = deviceId, CreateAccount = true
		}, LoggedIn, ConnectFailed);
	}

	// Only an explicit request opens the Facebook dialog; otherwise a lapsed login falls back.
	static void FacebookLogin(bool askPlayer) {
		if (FB.IsLoggedIn) {
			PlayFabFacebookLogin(AccessToken.CurrentAccessToken.TokenString);
		} else if (askPlayer) {
			FB.LogInWithReadPermissions(new List<string> { "public_profile" }, FacebookResult);
		} else {
			FacebookFailed();
		}
	}

	static void FacebookResult(ILoginResult result) {
		if (result.Error != null || result.Cancelled || result.AccessToken == null) {
			FacebookFailed();
			return;
		}
		PlayFabFacebookLogin(result.AccessToken.TokenString);
	}

	static void PlayFabFacebookLogin(string token) {
		PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest {
			AccessToken = token, CreateAccount = true
		}, result => {
			usingFacebook = true;
			PlayerPrefs.SetInt(FACEBOOK_KEY, 1);
			PlayerPrefs.Save();
			LoggedIn(result);
		}, error => FacebookFailed());
	}

	// Keeps the account already in use, else signs in with the device.
	static void FacebookFailed() {
		if (PlayFabClientAPI.IsClientLoggedIn()) {
			SyncData();
		} else {
			DeviceLogin();
		}
	}

	static void LoggedIn(LoginResult result) {
		playFabId = result.PlayFabId;
		SyncData();
	}

	static void SyncData() {
		PlayFabClientAPI.GetUserData(new GetUserDataRequest(), MergeData, ConnectFailed);
	}

	static void MergeData(GetUserDataResult result) {
		Dictionary<string, string> local = GameManager.GetAllData();
		Dictionary<string, string> upload = new Dictionary<string, string>();
		bool currentChanged = false;
		for (int i = 1; i <= 4; i++) {
			string dataKey = GameManager.MakeKey("S", i);
			string labelKey = GameManager.MakeKey("L", i);
			UserDataRecord cloudData = null, cloudLabel = null;
			bool inCloud = result.Data.TryGetValue(dataKey, out cloudData) &&
					result.Data.TryGetValue(labelKey, out cloudLabel);
			bool inLocal = local.ContainsKey(dataKey);
			long cloudTime = inCloud ? SaveTime(cloudLabel.Value) : -1;
			long localTime = inLocal ? SaveTime(local[labelKey]) : -1;
			if (cloudTime > localTime) {
				PlayerPrefs.SetString(dataKey, GameManager.packer.Pack(cloudData.Value.Replace("||", "\n")));
				PlayerPrefs.SetString(labelKey, cloudLabel.Value);
				if (dataKey == GameManager.storeDataKey) {
					currentChanged = true;
				}
			} else if (inLocal && localTime > cloudTime) {
				upload.Add(dataKey, local[dataKey]);
				upload.Add(labelKey, local[labelKey]);
			}
		}
		PlayerPrefs.Save();
		if (upload.Count > 0) {
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = upload }, null, LogError);
		}
		ConnectDone(currentChanged);
	}

	// The save time is field 3 of the label.
	static long SaveTime(string label) {
		string[] fields = label.Split(',');
		long time = 0;
		if (fields.Length > 3) {
			long.TryParse(fields[3], out time);
		}
		return time;
	}

	static void ConnectDone(bool currentChanged) {
		connecting = false;
		// The load screen reloads its slot when one is chosen; elsewhere the game picks up the
		// newer progress at once.
		if (currentChanged && !GameManager.IsLoadScene()) {
			GameManager.Load();
			GameManager.inst.HandleDataChanged();
		}
		Notify("CloudDone");
	}

	static void ConnectFailed(PlayFabError error) {
		LogError(error);
		connecting = false;
		Notify("CloudDone");
	}

	static void LogError(PlayFabError error) {
		Debug.Log("CloudManager: " + error.ErrorMessage);
	}

	public static bool UsingFacebook() {
		return usingFacebook;
	}

	// Goes back to the device's own account, so the slots keep syncing.
	public static void FacebookLogout() {
		FB.LogOut();
		PlayFabClientAPI.ForgetAllCredentials();
		PlayerPrefs.SetInt(FACEBOOK_KEY, 0);
		PlayerPrefs.Save();
		usingFacebook = false;
		playFabId = null;
		connecting = true;
		DeviceLogin();
	}

	public static string GetPlayFabId() {
		return playFabId;
	}

	// A save made while connecting is in PlayerPrefs, so the merge uploads it.
	public static void CloudSave(Dictionary<string, string> data) {
		if (connecting || !PlayFabClientAPI.IsClientLoggedIn()) {
			return;
		}
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, null, LogError);
	}

	public static void CloudDelete(List<string> keys) {
		if (!PlayFabClientAPI.IsClientLoggedIn()) {
			return;
		}
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { KeysToRemove = keys }, null, LogError);
	}

	/// <summary>
	/// Sends one statistic per leaderboard, in LeaderMenuController's order: the 14 guild
	/// levels, then the campaign stars and the hatched royal dragons.
	/// </summary>
	public static void ReportScores() {
		if (!PlayFabClientAPI.IsClientLoggedIn()) {
			return;
		}
		string[] names = LeaderMenuController.leaderboardNames;
		List<StatisticUpdate> stats = new List<StatisticUpdate>();
		for (int i = 0; i < PlayerGuild.allGuilds.Length; i++) {
			stats.Add(new StatisticUpdate { StatisticName = names[i], Value = (int)PlayerGuild.allGuilds[i].level });
		}
		stats.Add(new StatisticUpdate { StatisticName = names[14], Value = AchManager.TotalCampStars() });
		stats.Add(new StatisticUpdate { StatisticName = names[15], Value = RoyalDragonController.hatched });
		PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = stats }, null, LogError);
	}

	public void LoadLeaderboardTop(int num) {
		PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest {
			StatisticName = LeaderMenuController.leaderboardNames[num], StartPosition = 0, MaxResultsCount = TOP_ENTRIES
		}, result => Notify("CloudTopEntries", result.Leaderboard), LogError);
	}

	public void LoadLeaderboardNear(int num) {
		PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest {
			StatisticName = LeaderMenuController.leaderboardNames[num], MaxResultsCount = NEAR_ENTRIES
		}, result => Notify("CloudNearEntries", result.Leaderboard), LogError);
	}

	public void GetPlayerName() {
		PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest(),
				result => Notify("CloudPlayerName", result.PlayerProfile.DisplayName ?? string.Empty), LogError);
	}

	public void ChangePlayerName(string newName) {
		PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = newName },
				result => Notify("CloudNameChanged", true),
				error => { LogError(error); Notify("CloudNameChanged", false); });
	}

	public void ReportPlayer(string reporteeId, string reason) {
		PlayFabClientAPI.ReportPlayer(new ReportPlayerClientRequest { ReporteeId = reporteeId, Comment = reason }, null, LogError);
	}
}
