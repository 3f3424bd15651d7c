// Stand-in for the Unity engine (UnityEngine): inert animation, audio, mesh, particle, terrain and Android placeholders.
using System;
using System.Collections;

namespace UnityEngine {
	public class Animator : Behaviour {
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }

		public static int StringToHash(string name) {
			unchecked {
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}
		public void SetFloat(string name, float value) { }
		public void SetFloat(int id, float value) { }
		public void SetBool(int id, bool value) { }
		public void SetInteger(int id, int value) { }
		public void SetTrigger(string name) { }
		public void SetTrigger(int id) { }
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
