// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): raises ad events on the next frame, as the SDK does not call back inside LoadAd.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	internal class AdDispatcher : MonoBehaviour
	{
		static AdDispatcher inst;
		static List<Action> pending = new List<Action>();

		internal static void Post(Action action)
		{
			pending.Add(action);
			if (inst == null) {
				GameObject obj = new GameObject("GoogleMobileAds");
				DontDestroyOnLoad(obj);
				inst = obj.AddComponent<AdDispatcher>();
			}
		}

		void Update()
		{
			List<Action> now = new List<Action>(pending);
			pending.Clear();
			foreach (Action action in now)
				action();
		}
	}
}
