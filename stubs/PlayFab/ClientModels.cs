// Stand-in for the PlayFab server (PlayFab.ClientModels): the requests and results of the client calls the game makes.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		public bool? CreateAccount;
	}

	public class LoginWithFacebookRequest
	{
		public string AccessToken;
		public bool? CreateAccount;
	}

	public class LoginResult
	{
		/// <summary>
		/// PlayFab's own result also carries a session ticket and a NewlyCreated flag; this stub
		/// gives only the id.
		/// </summary>
		public string PlayFabId;
	}

	public class UserDataRecord
	{
		/// <summary>
		/// PlayFab's records also hold LastUpdated and Permission; only the value exists here.
		/// </summary>
		public string Value;
	}

	public class GetUserDataRequest { }

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}

	public class UpdateUserDataResult { }

	public class StatisticUpdate
	{
		public string StatisticName;
		public int Value;
	}

	public class UpdatePlayerStatisticsRequest
	{
		public List<StatisticUpdate> Statistics;
	}

	public class UpdatePlayerStatisticsResult { }

	public class PlayerLeaderboardEntry
	{
		public string DisplayName;
		public string PlayFabId;
		public int Position;
		public int StatValue;
	}

	public class GetLeaderboardRequest
	{
		public string StatisticName;
		public int StartPosition;
		public int? MaxResultsCount;
	}

	public class GetLeaderboardResult
	{
		public List<PlayerLeaderboardEntry> Leaderboard;
	}

	public class GetLeaderboardAroundPlayerRequest
	{
		public string StatisticName;
		public int? MaxResultsCount;
	}

	public class GetLeaderboardAroundPlayerResult
	{
		public List<PlayerLeaderboardEntry> Leaderboard;
	}

	public class GetPlayerProfileRequest { }

	public class PlayerProfileModel
	{
		public string DisplayName;
	}

	public class GetPlayerProfileResult
	{
		public PlayerProfileModel PlayerProfile;
	}

	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult
	{
		public string DisplayName;
	}

	public class ReportPlayerClientRequest
	{
		public string ReporteeId;
		public string Comment;
	}

	public class ReportPlayerClientResult { }
}
