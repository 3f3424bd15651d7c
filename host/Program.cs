// The host: starts the game at the scene LoadGame, runs frames, and plays the player's actions
// read from standard input (click, drag, send, wait, show).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Host {
	public const float FrameTime = 1f / 30f;
	public const int FramesPerAction = 5;

	// Starts a fresh run at the scene LoadGame (a test may boot again in the same process).
	public static void Boot() {
		EngineHost.Reset();
		PlayFab.PlayFabClientAPI.ForgetAllCredentials();	// a new run has not signed in yet
		EngineHost.SceneBuilder = Scenes.Build;
		EngineHost.ResourceLoader = Scenes.Load;
		EngineHost.AnimatorController = Scenes.Controller;
		SceneManager.LoadSceneAsync("LoadGame");	// the first scene: the load screen (GameManager.IsLoadScene)
		Frames(60);
	}

	public static void Frames(int n) {
		for (int i = 0; i < n; i++) EngineHost.Step(FrameTime);
	}

	// One player action; returns what it printed (show), or an error message. An exception in the
	// game is logged and play goes on, as in Unity.
	public static string Do(string line) {
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#")) return "";
		try {
			return Act(line);
		} catch (Exception e) {
			Console.Error.WriteLine("Exception: " + (e is TargetInvocationException ? e.InnerException : e));
			return "failed: " + line;
		}
	}

	static string Act(string line) {
		string cmd = line.Split(' ')[0], rest = line.Substring(cmd.Length).Trim();
		string result = "";
		switch (cmd) {
			case "show": return Show();
			case "wait":
				Frames((int)Math.Ceiling(float.Parse(rest, CultureInfo.InvariantCulture) / FrameTime));
				return "";
			case "click":
			case "drag":
			case "send": {
				string path = Path(ref rest);
				GameObject go = Find(path);
				if (go == null) return "no object " + path;
				string[] a = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (cmd == "click") result = Click(go, rest.StartsWith("@") ? Scenes.Vec(rest.Substring(1)) : (Vector3?)null);
				else if (cmd == "drag") {
					string to = Path(ref rest);
					GameObject target = Find(to);
					if (target == null) return "no object " + to;
					result = Drag(go, target);
				} else if (a.Length == 0) return "send needs a method";
				else result = Send(go, a[0], a.Length > 1 ? a[1] : null);
				break;
			}
			default: return "unknown action " + cmd;
		}
		Frames(FramesPerAction);
		return result;
	}

	// Plays the actions read from the input, printing what they print. When the input ends the
	// player has left the app, which the phone pauses.
	public static void Run(System.IO.TextReader input) {
		string line;
		while ((line = input.ReadLine()) != null) {
			string r = Do(line);
			if (r.Length > 0) Console.Write(r.EndsWith("\n") ? r : r + "\n");
		}
		EngineHost.ApplicationPause(true);
	}

	// The first word, or a "quoted path" with spaces.
	static string Path(ref string rest) {
		string p;
		if (rest.StartsWith("\"")) {
			int end = rest.IndexOf('"', 1);
			if (end < 0) end = rest.Length;
			p = rest.Substring(1, end - 1);
			rest = end + 1 < rest.Length ? rest.Substring(end + 1).Trim() : "";
		} else {
			int sp = rest.IndexOf(' ');
			p = sp < 0 ? rest : rest.Substring(0, sp);
			rest = sp < 0 ? "" : rest.Substring(sp + 1).Trim();
		}
		return p;
	}

	// Root objects of the loaded scenes, then the scenes' roots kept with DontDestroyOnLoad.
	public static List<GameObject> Roots() {
		var roots = new List<GameObject>();
		for (int i = 0; i < SceneManager.sceneCount; i++) roots.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
		roots.AddRange(Scenes.Built().Where(g => g.transform.parent == null && !roots.Contains(g)));
		return roots;
	}

	// The components on the object itself.
	public static T[] Own<T>(GameObject g) => g.GetComponentsInChildren<T>(true).Where(c => ((Component)(object)c).gameObject == g).ToArray();

	// Path "root/child/...". A name may end in #k for the k-th object of that name.
	public static GameObject Find(string path) {
		GameObject found = null;
		foreach (GameObject root in Roots()) {
			GameObject go = Walk(new[] { root }, path.Split('/'), 0);
			if (go != null && (found == null || go.activeInHierarchy && !found.activeInHierarchy)) found = go;
		}
		return found;
	}

	static GameObject Walk(IEnumerable<GameObject> level, string[] parts, int i) {
		string name = parts[i];
		int k = -1, hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out k)) name = name.Substring(0, hash);
		var matches = level.Where(g => g.name == name).ToList();
		if (k >= 0) matches = k < matches.Count ? new List<GameObject> { matches[k] } : new List<GameObject>();
		GameObject best = null;
		foreach (GameObject g in matches) {
			GameObject r = i == parts.Length - 1 ? g : Walk(Children(g), parts, i + 1);
			if (r != null && (best == null || r.activeInHierarchy && !best.activeInHierarchy)) best = r;
		}
		return best;
	}

	static IEnumerable<GameObject> Children(GameObject g) {
		for (int i = 0; i < g.transform.childCount; i++) yield return g.transform.GetChild(i).gameObject;
	}

	public static string PathOf(GameObject g) {
		var parts = new List<string>();
		for (Transform t = g.transform; t != null; t = t.parent) {
			IEnumerable<GameObject> sibs = t.parent != null ? Children(t.parent.gameObject) : Roots();
			var same = sibs.Where(s => s.name == t.name).ToList();
			parts.Insert(0, same.Count > 1 ? t.name + "#" + same.IndexOf(t.gameObject) : t.name);
		}
		return string.Join("/", parts);
	}

	// The nearest object from g up its parents that has a handler of type T, or null.
	static GameObject Handler<T>(GameObject g) {
		for (Transform t = g.transform; t != null; t = t.parent)
			if (Own<T>(t.gameObject).Any(h => !(h is Behaviour b) || b.enabled)) return t.gameObject;
		return null;
	}

	static void Execute<T>(GameObject g, GameObject over, Action<T> call) {
		if (g == null) return;
		if (EventSystem.current != null) EventSystem.current.pointerOverObject = over;
		foreach (T h in Own<T>(g))
			if (!(h is Behaviour b) || b.enabled && b.gameObject.activeInHierarchy) call(h);
		if (EventSystem.current != null) EventSystem.current.pointerOverObject = null;
	}

	// A tap, as Unity's input module plays it: pointer down on the nearest handler of it, then a
	// click on the nearest click handler when that is the pressed object (or nothing took the
	// press); with no UI handler, a physics hit. A point given lands the tap there on the object
	// (the ground), else at the object's own position.
	static string Click(GameObject go, Vector3? at = null) {
		if (!go.activeInHierarchy) return "inactive " + PathOf(go);
		Vector3 point = at ?? go.transform.position;
		var data = new PointerEventData(EventSystem.current) { position = point };
		GameObject press = Handler<IPointerDownHandler>(go), clicked = Handler<IPointerClickHandler>(go);
		if (press != null || clicked != null) {
			Execute<IPointerDownHandler>(press, go, h => h.OnPointerDown(data));
			if (press == null || press == clicked) Execute<IPointerClickHandler>(clicked, go, h => h.OnPointerClick(data));
			return "";
		}
		// No handler: a press and release with the pointer on it, for the code's Physics.Raycast.
		EngineHost.pointerObject = go;
		EngineHost.mousePosition = point;
		EngineHost.mouseButtons[0] = true;
		Frames(1);
		EngineHost.mouseButtons[0] = false;
		Frames(1);
		EngineHost.pointerObject = null;
		return "";
	}

	// A drag from one object to another: begin drag, drag over the target, the drop on the target's
	// nearest drop handler, and end drag.
	static string Drag(GameObject from, GameObject to) {
		if (!from.activeInHierarchy) return "inactive " + PathOf(from);
		var data = new PointerEventData(EventSystem.current) { position = from.transform.position };
		GameObject dragged = Handler<IBeginDragHandler>(from);
		if (dragged == null) return "nothing to drag at " + PathOf(from);
		Execute<IBeginDragHandler>(dragged, from, h => h.OnBeginDrag(data));
		data.position = to.transform.position;
		Execute<IDragHandler>(dragged, to, h => h.OnDrag(data));
		Execute<IDropHandler>(Handler<IDropHandler>(to), to, h => h.OnDrop(data));
		Execute<IEndDragHandler>(dragged, to, h => h.OnEndDrag(data));
		return "";
	}

	// The call a button's inspector wiring makes: the method on the object's components, with the
	// argument converted to its parameter type (optional parameters keep their defaults).
	static string Send(GameObject go, string method, string arg) {
		int given = arg == null ? 0 : 1;
		foreach (MonoBehaviour mb in Own<MonoBehaviour>(go))
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					ParameterInfo[] ps = m.GetParameters();
					if (m.Name != method || ps.Length < given || ps.Skip(given).Any(p => !p.IsOptional)) continue;
					m.Invoke(mb, ps.Select((p, i) => i < given ? Convert(arg, p.ParameterType) : p.DefaultValue).ToArray());
					return "";
				}
		return "no method " + method + " on " + PathOf(go);
	}

	static object Convert(string s, Type t) {
		if (t.IsEnum) return Enum.Parse(t, s, true);
		if (t == typeof(string)) return s;
		return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
	}

	// The screen: each active Text and TMP text in the loaded scenes, with its object path.
	public static string Show() {
		var sb = new StringBuilder();
		foreach (GameObject root in Roots()) Texts(root, sb);
		return sb.ToString();
	}

	static void Texts(GameObject g, StringBuilder sb) {
		if (!g.activeInHierarchy) return;
		foreach (Component c in Own<Component>(g)) {
			string text = c is UnityEngine.UI.Text t && t.enabled ? t.text : c is TMPro.TMP_Text tm && tm.enabled ? tm.text : null;
			if (!string.IsNullOrEmpty(text)) sb.Append(PathOf(g)).Append(": ").Append(text.Replace("\n", " | ")).Append('\n');
		}
		foreach (GameObject c in Children(g)) Texts(c, sb);
	}
}

public static class Program {
	// An argument names a scene to open once the game has started, as the editor opens the
	// developer scene ("Cheat") that no game scene loads.
	public static int Main(string[] args) {
		Host.Boot();
		if (args.Length > 0) {
			SceneManager.LoadScene(args[0]);
			Host.Frames(Host.FramesPerAction);
		}
		Host.Run(Console.In);
		return 0;
	}
}
