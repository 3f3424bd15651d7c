// Stand-in for the Unity engine (UnityEngine): the animator, playing the states the host gives its controller; inert animation, audio, mesh, particle, terrain and Android placeholders.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }

		// The controller's part: parameters, the state playing and how far its clip has run.
		readonly Dictionary<int, float> values = new Dictionary<int, float>();
		readonly HashSet<int> triggers = new HashSet<int>(), written = new HashSet<int>();
		AnimatorControllerState[] states;
		AnimatorControllerState current;
		float clipTime;

		public static int StringToHash(string name) {
			unchecked {
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}
		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
		public void SetFloat(int id, float value) => Set(id, value);
		public void SetBool(int id, bool value) => Set(id, value ? 1f : 0f);
		public void SetInteger(int id, int value) => Set(id, value);
		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id) => triggers.Add(id);
		public float GetFloat(string name) => values.TryGetValue(StringToHash(name), out float v) ? v : 0f;
		public bool GetBool(string name) => GetFloat(name) != 0f;
		public int GetInteger(string name) => (int)GetFloat(name);
		void Set(int id, float value) { values[id] = value; written.Add(id); }

		// Stand-in only: the state playing (null: none), and whether the game set a parameter while
		// the state was entered.
		public string state => current?.name;
		public bool WasSet(string name) => written.Contains(StringToHash(name));

		// A state is entered when its trigger is set and its condition holds; its behaviours run, its
		// clip's event reaches this object, and at the clip's end the state's next one follows.
		void Update() {
			states ??= EngineHost.AnimatorController?.Invoke(this) ?? new AnimatorControllerState[0];
			foreach (AnimatorControllerState s in states)
				if ((s.trigger != null ? triggers.Contains(StringToHash(s.trigger)) : s.when != null && s != current) && (s.when == null || s.when(this))) {
					Enter(s, false);
					break;
				}
			if (current == null) return;
			AnimatorControllerState playing = current;
			float at = clipTime, rate = speed * (playing.speedParameter != null ? GetFloat(playing.speedParameter) : 1f);
			clipTime += Time.deltaTime * rate;
			if (playing.clipEvent != null && at < playing.eventTime && clipTime >= playing.eventTime)
				gameObject.SendMessage(playing.clipEvent, SendMessageOptions.DontRequireReceiver);
			if (current == playing && clipTime >= playing.length) {
				string next = playing.next?.Invoke(this);
				current = null;
				AnimatorControllerState s = Array.Find(states, x => x.name == next);
				if (s != null) Enter(s, true);
			}
		}

		void Enter(AnimatorControllerState s, bool following) {
			if (s.trigger != null) triggers.Remove(StringToHash(s.trigger));
			current = s;
			clipTime = 0f;
			written.Clear();
			foreach (StateMachineBehaviour b in s.behaviours) b.OnStateEnter(this, new AnimatorStateInfo(), 0);
			if (following && s.keep != null && !s.keep(this)) current = null;
		}
	}

	// Stand-in only (not part of Unity): a state of an animator controller, as the host describes it.
	public sealed class AnimatorControllerState {
		public string name;
		public string trigger;						// a trigger that the state uses up when entered
		public Func<Animator, bool> when;			// entered from any state when this holds (no trigger nor condition: only as a next state)
		public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
		public float length = 1f;					// the clip's seconds at speed 1
		public string speedParameter;				// a float parameter that scales the clip's speed
		public string clipEvent;					// the clip's animation event, sent eventTime seconds into the clip
		public float eventTime = 0.5f;
		public Func<Animator, string> next;			// at the clip's end: the next state, or none
		public Func<Animator, bool> keep;			// a next state plays on only while this holds once it is entered
	}
	public struct AnimatorStateInfo {
		public float length => 1f;
		public float speedMultiplier => 1f;
	}
	public class Animation : Behaviour, IEnumerable {
		public IEnumerator GetEnumerator() => new AnimationState[0].GetEnumerator();
		public bool Play() => true;
	}
	public sealed class AnimationState {
		public float speed { get; set; } = 1f;
	}
	public class AnimationClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }	// no clip ever ends: set by the plays, cleared by Stop
		public void Play() { isPlaying = true; }
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void PlayOneShot(AudioClip clip) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
	public class AudioClip : Object {
		public float length { get; set; }
	}
	public class AudioListener : Behaviour { }

	public class Renderer : Component {
		public Material material { get; set; }
	}
	public class Mesh : Object {
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount => vertices.Length;
	}
	public class MeshFilter : Component {
		public Mesh mesh { get; set; } = new Mesh();
	}

	public class ParticleSystem : Component {
		internal Color startColor = Color.white;
		public MainModule main => new MainModule { system = this };
		public struct MainModule {
			internal ParticleSystem system;
			public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value.color; }
		}
		public struct MinMaxGradient {
			public Color color;
			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
		}
	}

	public class Terrain : Behaviour {
		public TerrainData terrainData { get; set; } = new TerrainData();
	}
	public class TerrainData : Object {
		public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];
	}
	public sealed class SplatPrototype {
		public Texture2D texture, normalMap;
		public Vector2 tileOffset, tileSize = new Vector2(15, 15);
		public float metallic, smoothness;
	}

	public static class StaticBatchingUtility {
		public static void Combine(GameObject staticBatchRoot) { }
	}

	// The Android device: each Java call answers a blank object, and the app was installed by the Play store.
	public class AndroidJavaObject {
		public static string installerPackage = "com.android.vending";
		public AndroidJavaObject(string className, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) => Answer<T>();
		public T GetStatic<T>(string fieldName) => Answer<T>();
		static T Answer<T>() => typeof(T) == typeof(string) ? (T)(object)installerPackage
				: typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(null) : default;
	}
	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
	}
}
