// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes, built through EngineHost.SceneBuilder.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	internal class SceneData {
		public readonly string name;
		public SceneData(string name) { this.name = name; }
		public List<GameObject> Roots() => EngineHost.objects.FindAll(g => g.transform.parentField == null && g.sceneData == this);
	}

	public struct Scene {
		internal SceneData data;
		internal Scene(SceneData data) { this.data = data; }

		public string name => data.name;
		public GameObject[] GetRootGameObjects() => data.Roots().ToArray();
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager {
		internal static readonly SceneData dontDestroyScene = new SceneData("DontDestroyOnLoad");
		internal static SceneData activeData = new SceneData("");
		internal static readonly List<SceneData> loaded = new List<SceneData> { activeData };

		internal static void Reset() {
			activeData = new SceneData("");
			loaded.Clear();
			loaded.Add(activeData);
		}

		public static int sceneCount => loaded.Count;
		public static Scene GetActiveScene() => new Scene(activeData);
		public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

		// LoadScene happens at the end of the current (or next) frame, as in Unity; an async load takes
		// about half a second of frames to reach 0.9.
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode).progress = 0.9f;
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			var op = new AsyncOperation();
			EngineHost.pendingLoads.Add((sceneName, mode, op));
			return op;
		}
	}
}
