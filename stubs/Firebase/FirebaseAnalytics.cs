// Stand-in for Firebase Analytics (Firebase.Analytics): logs each event to the console.
using System.Text;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		internal string name, value;

		public Parameter(string parameterName, string parameterValue)
		{
			name = parameterName;
			value = parameterValue;
		}
	}

	public static class FirebaseAnalytics
	{
		static bool collectionEnabled = true;

		public static void SetAnalyticsCollectionEnabled(bool enabled)
		{
			collectionEnabled = enabled;
		}

		public static void LogEvent(string name, string parameterName, string parameterValue)
		{
			LogEvent(name, new Parameter(parameterName, parameterValue));
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			if (!collectionEnabled) return;
			// Any event name is printed here, whereas Firebase drops names that break its length
			// and character rules.
			StringBuilder sb = new StringBuilder("Analytics event: ").Append(name);
			foreach (Parameter p in parameters)
				sb.Append(' ').Append(p.name).Append('=').Append(p.value);
			Debug.Log(sb.ToString());
		}
	}
}
