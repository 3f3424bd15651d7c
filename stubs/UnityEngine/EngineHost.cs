// Stand-in only (not part of Unity): the hooks through which a host drives the engine stand-in: frames, scenes, pointer.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class EngineHost {
		// Builds the named scene's root objects; called by SceneManager while the new scene is the active one.
		// Components added while it runs get Awake/OnEnable only after it returns, as with a loaded scene.
		public static Func<string, GameObject[]> SceneBuilder;
		// Answers Resources.Load(path, type) when set and not returning null; otherwise a blank placeholder.
		public static Func<string, Type, Object> ResourceLoader;
		// The states of an animator's controller (the controller asset's part), asked once for each Animator.
		public static Func<Animator, AnimatorControllerState[]> AnimatorController;
		// Pointer: what Input and Physics.Raycast see. The host sets them before a Step.
		public static Vector3 mousePosition;
		public static readonly bool[] mouseButtons = new bool[3];
		public static GameObject pointerObject;
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
		internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
		// What Input reports during a frame: the host's state taken at the frame's start, and the one before.
		internal static readonly bool[] mouseNow = new bool[3], mouseWas = new bool[3];
		internal static readonly HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysWas = new HashSet<KeyCode>();
		internal static int building;

		internal class Invocation {
			public MonoBehaviour owner;
			public string method;
			public float due, repeat;
		}

		// Runs one frame in Unity's order.
		public static void Step(float dt) {
			Time.Advance(dt);
			Array.Copy(mouseNow, mouseWas, 3);
			Array.Copy(mouseButtons, mouseNow, 3);
			keysWas.Clear();
			keysWas.UnionWith(keysNow);
			keysNow.Clear();
			keysNow.UnionWith(keys);
			RunStarts();
			if (Time.time - Time.fixedTime > 0.3333333f) Time.fixedTime = Time.time - 0.3333333f;
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixed = true;
				CallAll("FixedUpdate");
				Time.inFixed = false;
				Physics.Triggers();
			}
			CallAll("Update");
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && c.Ready()) c.Advance();
			foreach (Invocation i in invokes.ToArray()) {
				if (Time.time < i.due || !invokes.Contains(i)) continue;
				if (i.repeat > 0f) i.due += i.repeat; else invokes.Remove(i);
				if (i.owner) Messages.Invoke(i.owner, i.method, null, false, out _);
				else invokes.Remove(i);
			}
			CallAll("LateUpdate");
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && c.wait is WaitForEndOfFrame) c.Advance();
			foreach (var d in destroyQueue.ToArray())
				if (d.due <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			foreach (var p in pendingLoads.ToArray()) {
				p.op.progress = Mathf.Min(0.9f, p.op.progress + 2f * Time.unscaledDeltaTime);
				if (!p.op.activation || p.op.progress < 0.9f) continue;
				pendingLoads.Remove(p);
				LoadNow(p.name, p.mode, p.op);
			}
		}

		// Forgets every object, scene, coroutine and timer (for a fresh run in the same process).
		public static void Reset() {
			foreach (GameObject g in objects.ToArray()) g.destroyed = true;
			foreach (Behaviour b in behaviours) b.destroyed = true;
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); pendingLoads.Clear();
			Array.Clear(mouseButtons); Array.Clear(mouseNow); Array.Clear(mouseWas); keys.Clear(); keysNow.Clear(); keysWas.Clear();
			pointerObject = null;
			SceneManager.Reset();
			Time.Reset();
			PlayerPrefs.Forget();
		}

		// The app is paused or resumed (a phone sends this when the player leaves the app or comes back).
		public static void ApplicationPause(bool paused) {
			foreach (Behaviour b in behaviours.ToArray())
				if (b is MonoBehaviour && b.enableCalled && !b.destroyed) Messages.Invoke(b, "OnApplicationPause", paused, true, out _);
		}

		// A new prefab: an active object kept under an inactive holder that survives scene loads, so it gets
		// no life cycle calls and no Find finds it, while Instantiate gives a live, active copy.
		public static GameObject Prefab(string name) {
			if (!prefabHolder) {
				prefabHolder = new GameObject("Prefabs");
				prefabHolder.SetActive(false);
				Object.DontDestroyOnLoad(prefabHolder);
			}
			var g = new GameObject(name);
			g.transform.SetParent(prefabHolder.transform, false);
			return g;
		}
		static GameObject prefabHolder;

		static void RunStarts() {
			for (int pass = 0; pass < 10; pass++) {
				var todo = behaviours.FindAll(b => b.enableCalled && !b.started);
				if (todo.Count == 0) return;
				foreach (Behaviour b in todo) {
					if (b.started || !b.enableCalled || b.destroyed) continue;
					b.started = true;
					Messages.Invoke(b, "Start", null, false, out _);
				}
			}
		}

		static void CallAll(string method) {
			foreach (Behaviour b in behaviours.ToArray())
				if (b.started && b.enableCalled && !b.destroyed && Messages.Has(b.GetType(), method))
					Messages.Invoke(b, method, null, false, out _);
		}

		internal static void StopCoroutines(Predicate<Coroutine> match) {
			foreach (Coroutine c in coroutines) if (match(c)) c.done = true;
			coroutines.RemoveAll(match);
		}

		// Life cycle: a component was added to a live object.
		internal static void Added(Component c) {
			if (c is Behaviour b) behaviours.Add(b);
			Sync(c.gameObject, false);
		}
		internal static void Activate(GameObject g) => Sync(g, true);
		internal static void RefreshActive(GameObject g) => Sync(g, true);
		internal static void RefreshEnabled(Behaviour b) {
			if (!b.go.activeInHierarchy || !b.awoken) return;
			if (b.enabledField) Enable(b); else Disable(b);
		}

		// Brings the subtree's behaviours in line with their active state: Awake, OnEnable, OnDisable.
		static void Sync(GameObject g, bool deep) {
			bool active = g.activeInHierarchy;
			foreach (Component c in g.components.ToArray()) {
				if (!(c is Behaviour b) || b.destroyed) continue;
				if (!active) {
					Disable(b);
					if (b is MonoBehaviour mb) StopCoroutines(co => co.owner == mb);
				} else if (building == 0) {
					if (!b.awoken) { b.awoken = true; Messages.Invoke(b, "Awake", null, false, out _); }
					if (b.enabledField && !b.destroyed && g.activeInHierarchy) Enable(b);
				}
			}
			if (deep) foreach (Transform t in g.transform.children.ToArray()) Sync(t.gameObject, true);
		}
		static void Enable(Behaviour b) {
			if (b.enableCalled) return;
			b.enableCalled = true;
			Messages.Invoke(b, "OnEnable", null, false, out _);
		}
		static void Disable(Behaviour b) {
			if (!b.enableCalled) return;
			b.enableCalled = false;
			Messages.Invoke(b, "OnDisable", null, false, out _);
		}

		internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

		internal static void DestroyNow(Object obj) {
			if (!obj) return;
			if (obj is GameObject g) {
				foreach (Component c in g.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
				foreach (Transform t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
				g.transform.parentField?.children.Remove(g.transform);
				g.transform.parentField = null;
				g.transform.destroyed = true;
				objects.Remove(g);
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not permitted.");
				return;
			} else if (obj is Component c) {
				DestroyComponent(c);
			}
			obj.destroyed = true;
		}
		static void DestroyComponent(Component c) {
			if (c is Behaviour b) {
				Disable(b);
				if (b.awoken) Messages.Invoke(b, "OnDestroy", null, false, out _);
				behaviours.Remove(b);
				if (b is MonoBehaviour mb) {
					StopCoroutines(co => co.owner == mb);
					invokes.RemoveAll(i => i.owner == mb);
				}
			}
			c.gameObject.components.Remove(c);
			c.destroyed = true;
		}

		static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op) {
			if (mode == LoadSceneMode.Single) {
				foreach (SceneData s in SceneManager.loaded.ToArray())
					foreach (GameObject root in s.Roots()) DestroyNow(root);
				SceneManager.loaded.Clear();
			}
			var scene = new SceneData(name);
			SceneData previous = SceneManager.activeData;
			SceneManager.loaded.Add(scene);
			SceneManager.activeData = scene;
			building++;
			GameObject[] built;
			try { built = SceneBuilder != null ? SceneBuilder(name) : new GameObject[0]; } finally { building--; }
			if (built == null) Debug.LogError("Scene '" + name + "' couldn't be loaded.");
			else foreach (GameObject r in built) if (r.transform.parentField == null) r.sceneData = scene;
			if (mode == LoadSceneMode.Additive) SceneManager.activeData = previous;
			foreach (GameObject root in scene.Roots()) Sync(root, true);
			op.Finish();
		}
	}

	// Calls methods by name, private ones included, as Unity's messages do.
	static class Messages {
		static readonly Dictionary<(Type, string), System.Reflection.MethodInfo[]> cache = new Dictionary<(Type, string), System.Reflection.MethodInfo[]>();

		static System.Reflection.MethodInfo[] Find(Type type, string name) {
			if (cache.TryGetValue((type, name), out var found)) return found;
			var list = new List<System.Reflection.MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract) list.Add(m);
			return cache[(type, name)] = list.ToArray();
		}

		internal static bool Has(Type type, string name) => Array.Exists(Find(type, name), m => m.GetParameters().Length == 0);

		// A life cycle call (message false) takes a method without parameters; a message prefers the
		// one-parameter form when it carries a value, and takes either.
		internal static object Invoke(object target, string name, object arg, bool message, out bool found, bool runRoutine = true) {
			System.Reflection.MethodInfo pick = null, other = null;
			foreach (var m in Find(target.GetType(), name)) {
				if ((m.GetParameters().Length == 1) == (message && arg != null)) { pick = m; break; }
				other ??= m;
			}
			if (message) pick ??= other;
			found = pick != null;
			if (!found) return null;
			var pars = pick.GetParameters();
			object[] args = new object[pars.Length];
			if (pars.Length == 1) args[0] = Convert(arg, pars[0].ParameterType);
			object result = null;
			try {
				result = pick.Invoke(target, args);
			} catch (System.Reflection.TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (ArgumentException e) {
				Debug.LogException(e);
			}
			if (runRoutine && result is IEnumerator routine && target is MonoBehaviour mb) return mb.StartCoroutine(routine);
			return result;
		}
		static object Convert(object arg, Type to) {
			if (arg == null || to.IsInstanceOfType(arg)) return arg;
			try { return to.IsEnum ? Enum.ToObject(to, arg) : System.Convert.ChangeType(arg, to); } catch { return arg; }
		}

		internal static void Send(IEnumerable<GameObject> targets, string name, object arg, SendMessageOptions options) {
			bool any = false;
			foreach (GameObject g in targets)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) {
						Invoke(mb, name, arg, true, out bool found);
						any |= found;
					}
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
