using GoogleMobileAds.Api;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AdManager : MonoBehaviour
{
	/// <summary>
	/// Both test devices are added to every request, for interstitial and reward ads alike.
	/// </summary>
	private static string TEST_DEVICE_1 = "YOUR_TEST_DEVICE_ID_1";
	private static string TEST_DEVICE_2 = "YOUR_TEST_DEVICE_ID_2";

	private static string googleRewardId = "YOUR_GOOGLE_REWARD_AD_UNIT_ID";
	private static string amazonIntersId = "YOUR_AMAZON_INTERSTITIAL_AD_UNIT_ID";
	private static string altStoreIntersId = "YOUR_ALT_STORE_INTERSTITIAL_AD_UNIT_ID";

	private static string adMobIntersId, adMobRewardId;

	private static AdManager inst;
	private static GameObject notifyGameObj;
	/// <summary>
	/// Ad callbacks cannot send messages directly, so results wait here and are delivered on the
	/// next Update.
	/// </summary>
	private Result pendingResult = Result.None;	// Can only send messages in Update()

	private static bool adMobRewardHandlersSet;
	private static bool autoShowAdMobReward, adMobRewardWatched;
	private static RewardBasedVideoAd adMobReward;

	private static InterstitialAd adMobInters;
	private static float adMobIntersTime = -1;

	public enum Result { None, Failed, Skipped, Finished }

	private static Coroutine showAdMobCoroutine;

	public RectTransform loadIconPrefab;
	private static RectTransform loadIcon;

	private void Start()
	{
		inst = this;

		// Only the Google platform gets a reward ad unit and only other platforms get an
		// interstitial unit. The unused id stays null, which turns that ad type off.
		switch (SocialAPI.CheckPlatform())
		{
			case SocialAPI.Platform.Google:
				adMobRewardId = googleRewardId;
				break;
			case SocialAPI.Platform.Amazon:
				adMobIntersId = amazonIntersId;
				break;
			default:
				adMobIntersId = altStoreIntersId;
				break;
		}
	}

	private void Update()
	{
		if (pendingResult != Result.None)
		{
			if (notifyGameObj != null)
				notifyGameObj.SendMessage("RewardAdResult", pendingResult, SendMessageOptions.DontRequireReceiver);

			pendingResult = Result.None;
		}
	}

#region INTERS_ADS
	public static void PrepIntersAd()
	{
		if (adMobIntersId == null)
			return;

		if (adMobInters != null && adMobInters.IsLoaded())
			return;

		float nowTime = Time.time;

		// Only load interstitial if it's been at least 5 mins since he last one loaded to save network bandwidth
		if (adMobIntersTime >= 0 && nowTime < adMobIntersTime + 300)
			return;

		adMobIntersTime = Time.time;

		// The old ad is released before a new one replaces it, because an unloaded one would
		// otherwise stay alive.
		if (adMobInters != null)
			adMobInters.Destroy();

		adMobInters = new InterstitialAd(adMobIntersId);

		// Called when the ad is closed.
		adMobInters.OnAdClosed += inst.HandleAdMobIntersClose;

		AdRequest.Builder builder = new AdRequest.Builder();
		builder.AddTestDevice(TEST_DEVICE_1);
		builder.AddTestDevice(TEST_DEVICE_2);

		// With "npa" set to "1", the request asks for non-personalized ads when the player has not
		// allowed personal ads.
		if (!PrivacyController.allowPersonalAds)
			builder.AddExtra("npa", "1");

		adMobInters.LoadAd(builder.Build());
	}

	public static void ShowIntersAd()
	{
		if (adMobInters != null && adMobInters.IsLoaded())
		{
			adMobInters.Show();
			adMobIntersTime = Time.time;	// To implement prep cool-down, set preptime to show-time
		}
	}
#endregion // INTERS_ADS
#region REWARD_ADS
	public static bool AllowRewardAd()
	{
		return adMobRewardId != null;
	}

	public static void ShowRewardAd(string location, GameObject notifyObj)
	{
		Analytics.LogAdvert(location);

		notifyGameObj = notifyObj;	// This is the object we need to notify when advert is done

		// If advert systems for current device are inaccessible then don't show
		if (adMobRewardId == null)
		{
			inst.ReportFailed();
			return;
		}

		// If AdMob reward ad is ready to show then do so
		if (adMobReward != null && adMobReward.IsLoaded())
		{
			adMobReward.Show();

			return;
		}

		// Any earlier wait is stopped so that only one loading loop and one spinner run at a time.
		if (showAdMobCoroutine != null)
			inst.StopCoroutine(showAdMobCoroutine);
		if (loadIcon != null)
			Destroy(loadIcon.gameObject);

		showAdMobCoroutine = inst.StartCoroutine(inst.ShowAdMobRewardAd());
	}

	// This is called if we watch reward ad in dummy mode in blacksmith
	private void DummyWatched()
	{
		Time.timeScale = 1.0f;
		notifyGameObj.SendMessage("RewardAdResult", Result.Finished, SendMessageOptions.DontRequireReceiver);
	}

	// This is called if we cancel watching a reward in dummy mode in blacksmith
	private void DummySkipped()
	{
		Time.timeScale = 1.0f;
		notifyGameObj.SendMessage("RewardAdResult", Result.Skipped, SendMessageOptions.DontRequireReceiver);
	}

	// This is called if advert failed but user is not in a position to handle result themselves
	public void ReportFailed()
	{
		MessageBoxController mbox = GameManager.ShowMessage("Advert", "No advert is currently available");
		mbox.SetMsgObj(gameObject);
		mbox.SetClose("OK", "NotifyFailed");
	}

	public void NotifyFailed()
	{
		if (notifyGameObj != null)
			notifyGameObj.SendMessage("RewardAdResult", Result.Failed, SendMessageOptions.DontRequireReceiver);
	}

	// AdMob reward ads
	private IEnumerator ShowAdMobRewardAd()
	{
		adMobReward = RewardBasedVideoAd.Instance;
		if (!adMobRewardHandlersSet)
		{
			adMobReward.OnAdLoaded += HandleAdMobRewardLoaded;
			adMobReward.OnAdFailedToLoad += HandleAdMobRewardFailedToLoad;
			adMobReward.OnAdRewarded += HandleAdMobRewardWatched;
			adMobReward.OnAdClosed += HandleAdMobRewardClose;
			adMobRewardHandlersSet = true;
		}

		autoShowAdMobReward = true;
		adMobRewardWatched = false;

		AdRequest.Builder reqBuilder = new AdRequest.Builder();
		reqBuilder.AddTestDevice(TEST_DEVICE_1);
		reqBuilder.AddTestDevice(TEST_DEVICE_2);

		if (!PrivacyController.allowPersonalAds)
			reqBuilder.AddExtra("npa", "1");

		adMobReward.LoadAd(reqBuilder.Build(), adMobRewardId);

		// Show a spinning loading icon while the ad tries to load
		Canvas canvas = UIUtils.FindCanvas();
		loadIcon = Instantiate<RectTransform>(loadIconPrefab, canvas.transform, false);

		// Wait up to 10 seconds then give up
		float startTime = Time.time;
		while (Time.time < startTime + 10.0f)
		{
			// At 180 degrees per second, the icon makes a half turn each second.
			float angle = (Time.time - startTime) * 180.0f % 360.0f;
			loadIcon.localRotation = Quaternion.AngleAxis(angle, Vector3.back);
			yield return new WaitForSeconds(0.1f);
		}

		autoShowAdMobReward = false;

		if (loadIcon != null)
			Destroy(loadIcon.gameObject);

		ReportFailed();
	}

	void HandleAdMobIntersClose(object sender, System.EventArgs args)
	{
		if (adMobInters != null)
			adMobInters.Destroy();

		adMobInters = null;
	}

	void HandleAdMobRewardLoaded(object sender, System.EventArgs args)
	{
		// Only display as autoShow if recently used, as it can work itself out later
		if (autoShowAdMobReward)
		{
			if (loadIcon != null)
				Destroy(loadIcon.gameObject);

			if (showAdMobCoroutine != null)
				StopCoroutine(showAdMobCoroutine);

			adMobReward.Show();
		}
	}

	void HandleAdMobRewardFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		if (loadIcon != null)
			Destroy(loadIcon.gameObject);

		if (showAdMobCoroutine != null)
			StopCoroutine(showAdMobCoroutine);

		ReportFailed();
	}

	void HandleAdMobRewardWatched(object sender, System.EventArgs args)
	{
		// The watched flag is set only while an ad is active. The close handler then reads it to
		// choose between Finished and Skipped.
		if (adMobReward != null)
			adMobRewardWatched = true;
	}

	void HandleAdMobRewardClose(object sender, System.EventArgs args)
	{
		if (adMobReward != null && notifyGameObj != null)
		{
			Result result = Result.Skipped;
			if (adMobRewardWatched)
				result = Result.Finished;

			// Can't send messages, so save result for next First Update()
			pendingResult = result;
		}

		// Clearing the reference forces the next ShowRewardAd call through a fresh load.
		adMobReward = null;
	}
#endregion // REWARD_ADS
}
