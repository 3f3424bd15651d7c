/*
 * Sends gameplay events to Firebase Analytics for guild ranks, adverts, campaign and tower
 * results, royal dragon fights and mine actions, reading the current state from the game's static
 * managers.
 */
using Firebase.Analytics;
using UnityEngine;

public class Analytics
{
	public static void LogRank()
	{
		PlayerGuild guild = PlayerGuild.current;
		// Example: guild id 4 at rank 2 logs "4_2"; rank 1 logs the join count instead of
		// "rank_up".
		string ranking = guild.info.id.ToString() + '_' + guild.rank.ToString();
		string joinType = guild.rank == 1 ? "guilds_" + PlayerGuild.JoinCount().ToString() : "rank_up";

		FirebaseAnalytics.LogEvent("guilds", new Parameter("rank", ranking), new Parameter("joined", joinType));
	}

	public static void LogAdvert(string location)
	{
		FirebaseAnalytics.LogEvent("advert", "location", location);
	}

	public static void LogCampaign()
	{
		int camp = GameManager.stage;
		int wave = GameManager.wave;
		bool isBoss = wave == CampSelController.MaxWave(camp);

		// Always log campaign level attempted
		string levelString = "stage" + camp.ToString() + "_wave" + wave.ToString();

		if (EnemyManager.waveCompleted)
		{
			string diffString = GameManager.difficulty.ToString().ToLower();
			int stars = Mathf.FloorToInt(EnemyManager.StarProgress());
			// The final wave of a stage logs "boss", auto-hunt logs "auto", and otherwise the
			// floored star progress is logged, prefixed with the lowercased difficulty.
			string starsString = isBoss ? "boss" :
				PlayerManager.current.GetAutoHunt() ? "auto" : "stars" + stars.ToString();

			FirebaseAnalytics.LogEvent("campaign", 
						new Parameter("level", levelString),
						new Parameter("stars", diffString + '_' + starsString));
		}
		else if (PlayerManager.current.health <= 0)
		{
			// Player died
			FirebaseAnalytics.LogEvent("campaign_fail", "failure", levelString + "_died");
		}
		else
		{
			// Player gave up, log was there
			FirebaseAnalytics.LogEvent("campaign_fail", "failure", levelString + "_quit");
		}
	}

	public static void LogTower()
	{
		if (EnemyManager.waveCompleted)
		{
			string namedFloor = "floor_" + GameManager.towerFloor.ToString();
			FirebaseAnalytics.LogEvent("tower", "level", namedFloor);
		}
		else
		{
			// A failed floor reports the active puzzle's type, or "Finished" when no puzzle is
			// active.
			string puzzleName = Puzzle.curr != null ? Puzzle.curr.puzzleType.ToString() : "Finished";
			FirebaseAnalytics.LogEvent("tower_fail", "failure", puzzleName);
		}
	}

	public static void LogRoyalDragon()
	{
		// Nothing is logged if no enemies were killed; the dragon number is hatched + 1.
		if (EnemyManager.totalKills > 0)
		{
			string namedDragon = "dragon_" + (RoyalDragonController.hatched + 1).ToString();
			FirebaseAnalytics.LogEvent("dragon", "level", namedDragon);
		}
	}

	public static void LogMines(string action)
	{
		FirebaseAnalytics.LogEvent("mines", "action", action);
	}
}
