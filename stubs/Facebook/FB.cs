// Stand-in for the Facebook SDK (Facebook.Unity): sign-in that starts at once and never logs anyone in.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get { return null; } }

		public string TokenString { get; private set; }
	}

	class CancelledLogin : ILoginResult
	{
		public string Error { get { return null; } }
		public bool Cancelled { get { return true; } }
		public AccessToken AccessToken { get { return null; } }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		// The player always backs out of the Facebook dialog here.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null) callback(new CancelledLogin());
		}

		public static void LogOut()
		{
		}
	}
}
