using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game through the host with empty saves, as a new player would, on a new server
// unless sameServer (another player's device).
public static class Play {
	public static void Boot(bool sameServer = false) {
		string prefs = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_PREFS_DIR", prefs);
		if (!sameServer) Environment.SetEnvironmentVariable("GAME_SERVER_DIR", Path.Combine(prefs, "server"));
		// a fresh run, as in a new process: no scene load left in progress by a stopped test, no
		// chests counted by the last run's stage, and the advert SDK holds no handlers of the last
		// run's AdManager
		TreasureManager.ResetCounts();
		Fresh(typeof(GameManager), "loadingScene", false);
		Fresh(typeof(AdManager), "adMobRewardHandlersSet", false);
		Fresh(typeof(GoogleMobileAds.Api.RewardBasedVideoAd), "instance", Activator.CreateInstance(typeof(GoogleMobileAds.Api.RewardBasedVideoAd), true));
		UnityEngine.Random.InitState(1);	// repeatable runs
		Host.Boot();
	}

	static void Fresh(Type type, string field, object value) =>
		type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);

	// Boots and opens slot 1 as a new game, which lands in the town.
	public static void NewGameInTown(bool sameServer = false) {
		Boot(sameServer);
		Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn LoadGame");
		Do("wait 1");
	}

	public static string Do(string line) {
		string r = Host.Do(line);
		Assert.False(r.StartsWith("no object") || r.StartsWith("failed") || r.StartsWith("unknown"), r);
		return r;
	}
}
