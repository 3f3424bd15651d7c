// Stand-in for the PlayFab server (PlayFab): the client calls, answered on the next frame from a title kept in one file in $GAME_SERVER_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public class PlayFabError
	{
		public string ErrorMessage;
	}

	public static class PlayFabClientAPI
	{
		class Player
		{
			public string id;
			public string displayName;
			public Dictionary<string, string> data = new Dictionary<string, string>();
			public Dictionary<string, int> stats = new Dictionary<string, int>();
		}

		// Answers are sent from this object's Update, so no callback runs inside the call.
		class Dispatcher : MonoBehaviour
		{
			void Update()
			{
				List<Action> now = new List<Action>(pending);
				pending.Clear();
				foreach (Action action in now)
					action();
			}
		}

		class RequestFailed : Exception
		{
			public RequestFailed(string message) : base(message) { }
		}

		// What the file holds; the logins point at the players of the list.
		class Title
		{
			public List<Player> players = new List<Player>();
			public Dictionary<string, Player> customIds = new Dictionary<string, Player>();
			public Dictionary<string, Player> facebookTokens = new Dictionary<string, Player>();
			public List<string[]> reports = new List<string[]>();
		}

		static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, ReferenceHandler = ReferenceHandler.Preserve };
		static List<Player> players;
		static Dictionary<string, Player> customIds;
		static Dictionary<string, Player> facebookTokens;
		static List<string[]> reports;
		static readonly List<Action> pending = new List<Action>();
		static Dispatcher dispatcher;
		static Player session;

		public static bool IsClientLoggedIn()
		{
			return session != null;
		}

		public static void ForgetAllCredentials()
		{
			session = null;
			players = null;	// the title too: the next call reads the file again, as a new run does
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(false, () => Login(customIds, request.CustomId, request.CreateAccount == true), resultCallback, errorCallback);
		}

		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			// PlayFab checks the token with Facebook and ties the account to the Facebook user;
			// here the token string itself is the key, so another token for the same person finds
			// a different account.
			Post(false, () => Login(facebookTokens, request.AccessToken, request.CreateAccount == true), resultCallback, errorCallback);
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => new GetUserDataResult {
				Data = session.data.ToDictionary(kv => kv.Key, kv => new UserDataRecord { Value = kv.Value })
			}, resultCallback, errorCallback);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => {
				if (request.Data != null)
					foreach (KeyValuePair<string, string> kv in request.Data)
						session.data[kv.Key] = kv.Value;
				if (request.KeysToRemove != null)
					foreach (string key in request.KeysToRemove)
						session.data.Remove(key);
				Save();
				return new UpdateUserDataResult();
			}, resultCallback, errorCallback);
		}

		public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => {
				// Each value overwrites the stored one; PlayFab instead follows the statistic's
				// aggregation setting (Last, Min, Max or Sum) and rejects client updates unless
				// the title allows them.
				foreach (StatisticUpdate stat in request.Statistics)
					session.stats[stat.StatisticName] = stat.Value;
				Save();
				return new UpdatePlayerStatisticsResult();
			}, resultCallback, errorCallback);
		}

		public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			// PlayFab allows at most 100 results per call; this stub takes any count.
			Post(true, () => new GetLeaderboardResult {
				Leaderboard = Board(request.StatisticName).Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList()
			}, resultCallback, errorCallback);
		}

		public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => {
				List<PlayerLeaderboardEntry> board = Board(request.StatisticName);
				int count = request.MaxResultsCount ?? 10;
				int at = board.FindIndex(e => e.PlayFabId == session.id);
				if (at < 0) at = board.Count;
				// The player sits in the middle of the window, which is kept inside the board.
				int start = Math.Max(0, Math.Min(at - count / 2, board.Count - count));
				return new GetLeaderboardAroundPlayerResult { Leaderboard = board.Skip(start).Take(count).ToList() };
			}, resultCallback, errorCallback);
		}

		public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => new GetPlayerProfileResult {
				PlayerProfile = new PlayerProfileModel { DisplayName = session.displayName }
			}, resultCallback, errorCallback);
		}

		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => {
				string name = request.DisplayName ?? string.Empty;
				if (name.Length < 3 || name.Length > 25)
					throw new RequestFailed("Display name must be 3 to 25 characters.");
				if (players.Exists(p => p != session && string.Equals(p.displayName, name, StringComparison.OrdinalIgnoreCase)))
					throw new RequestFailed("Display name is not available.");
				session.displayName = name;
				Save();
				return new UpdateUserTitleDisplayNameResult { DisplayName = name };
			}, resultCallback, errorCallback);
		}

		public static void ReportPlayer(ReportPlayerClientRequest request, Action<ReportPlayerClientResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Post(true, () => {
				if (!players.Exists(p => p.id == request.ReporteeId))
					throw new RequestFailed("Reported player not found.");
				reports.Add(new string[] { session.id, request.ReporteeId, request.Comment });
				Save();
				return new ReportPlayerClientResult();
			}, resultCallback, errorCallback);
		}

		static LoginResult Login(Dictionary<string, Player> ids, string key, bool create)
		{
			if (string.IsNullOrEmpty(key))
				throw new RequestFailed("Missing login id.");
			Player player;
			if (!ids.TryGetValue(key, out player)) {
				if (!create)
					throw new RequestFailed("User not found.");
				// Ids are the join count in sixteen hex digits, e.g. the third player gets
				// 0000000000000003, unlike the ids PlayFab assigns.
				player = new Player { id = (players.Count + 1).ToString("X16") };
				players.Add(player);
				ids[key] = player;
				Save();
			}
			session = player;
			return new LoginResult { PlayFabId = player.id };
		}

		static string FilePath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-server");
				return Path.Combine(dir, "server.json");
			}
		}

		static void Load()
		{
			Title title = File.Exists(FilePath) ? JsonSerializer.Deserialize<Title>(File.ReadAllText(FilePath), json) : new Title();
			players = title.players;
			customIds = title.customIds;
			facebookTokens = title.facebookTokens;
			reports = title.reports;
		}

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(new Title { players = players, customIds = customIds, facebookTokens = facebookTokens, reports = reports }, json));
		}

		// Positions count from 0; equal values keep the order the players joined in.
		static List<PlayerLeaderboardEntry> Board(string statName)
		{
			return players.Where(p => p.stats.ContainsKey(statName))
				.OrderByDescending(p => p.stats[statName])
				.Select((p, i) => new PlayerLeaderboardEntry {
					DisplayName = p.displayName, PlayFabId = p.id, Position = i, StatValue = p.stats[statName]
				}).ToList();
		}

		// The request is served on the next frame, then answered through one of the callbacks.
		static void Post<T>(bool needLogin, Func<T> serve, Action<T> resultCallback, Action<PlayFabError> errorCallback)
		{
			pending.Add(() => {
				T result;
				try {
					if (players == null) Load();
					if (needLogin && session == null)
						throw new RequestFailed("Must be logged in to call this method.");
					result = serve();
				} catch (RequestFailed e) {
					if (errorCallback != null) errorCallback(new PlayFabError { ErrorMessage = e.Message });
					return;
				}
				if (resultCallback != null) resultCallback(result);
			});
			if (dispatcher == null) {
				GameObject obj = new GameObject("PlayFabHttp");
				UnityEngine.Object.DontDestroyOnLoad(obj);
				dispatcher = obj.AddComponent<Dispatcher>();
			}
		}
	}
}
