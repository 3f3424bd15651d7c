// Stand-in for the Unity engine (UnityEngine): Input, Screen, Cursor and Application, driven by EngineHost.
using System;

namespace UnityEngine {
	public static class Input {
		public static Vector3 mousePosition => EngineHost.mousePosition;
		public static bool GetMouseButton(int button) => EngineHost.mouseNow[button];
		public static bool GetMouseButtonDown(int button) => EngineHost.mouseNow[button] && !EngineHost.mouseWas[button];
		public static bool GetMouseButtonUp(int button) => !EngineHost.mouseNow[button] && EngineHost.mouseWas[button];
		internal static bool GetKey(KeyCode key) => EngineHost.keysNow.Contains(key);
		public static bool GetKeyDown(KeyCode key) => EngineHost.keysNow.Contains(key) && !EngineHost.keysWas.Contains(key);
		public static bool anyKeyDown {
			get {
				foreach (KeyCode k in EngineHost.keysNow) if (!EngineHost.keysWas.Contains(k)) return true;
				for (int i = 0; i < 3; i++) if (GetMouseButtonDown(i)) return true;
				return false;
			}
		}
		/// <summary>
		/// Gives the raw value with no smoothing, whereas Unity's GetAxis eases toward the raw
		/// value by the axis settings.
		/// </summary>
		public static float GetAxis(string axisName) => GetAxisRaw(axisName);
		public static float GetAxisRaw(string axisName) {
			switch (axisName) {
				case "Horizontal": return (GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) ? 1f : 0f);
				case "Vertical": return (GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) ? 1f : 0f);
				case "Fire1": return GetMouseButton(0) ? 1f : 0f;
				// An axis name not listed gives 0 here, whereas Unity throws an ArgumentException
				// for an axis that is not set up.
				default: return 0f;
			}
		}
	}

	public enum KeyCode { Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5, Q = 113, UpArrow = 273, DownArrow, RightArrow, LeftArrow }

	public static class Screen {
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get; set; } = 320f;
	}

	public static class Cursor {
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
	public enum CursorMode { Auto, ForceSoftware }

	public static class Application {
		public static bool isEditor => false;
		public static string identifier { get; set; } = "com.game.stand-in";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static ThreadPriority backgroundLoadingPriority { get; set; }
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	}
	public enum SystemLanguage { English = 10 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
