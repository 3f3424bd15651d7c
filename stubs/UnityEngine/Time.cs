// Stand-in for the Unity engine (UnityEngine): Time, a simulated clock that EngineHost.Step advances.
namespace UnityEngine {
	public static class Time {
		static float scaledDelta;
		internal static bool inFixed;

		public static float time { get; private set; }
		public static float deltaTime => inFixed ? fixedDeltaTime : scaledDelta;
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;
		internal const float fixedDeltaTime = 0.02f;
		internal static float fixedTime;
		public static int frameCount { get; private set; }

		/// <summary>
		/// Unlike Unity, realtimeSinceStartup follows these simulated steps, and deltaTime has no
		/// maximumDeltaTime cap.
		/// </summary>
		internal static void Advance(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			scaledDelta = dt * timeScale;
			time += scaledDelta;
		}
		internal static void Reset() {
			time = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = scaledDelta = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
