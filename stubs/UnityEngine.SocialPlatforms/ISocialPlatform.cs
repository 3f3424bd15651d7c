// Stand-in for the Unity engine (UnityEngine.SocialPlatforms): only named by a using directive in src.
namespace UnityEngine.SocialPlatforms {
	public interface ISocialPlatform { }
}
