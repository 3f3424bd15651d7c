// Stand-in for the Unity engine (UnityEngine): Resources, answering with placeholders (or what EngineHost.ResourceLoader gives).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Resources {
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static Object Load(string path, Type systemTypeInstance) {
			if (loaded.TryGetValue((path, systemTypeInstance), out Object o) && o) return o;
			o = EngineHost.ResourceLoader?.Invoke(path, systemTypeInstance) ?? Placeholder(path, systemTypeInstance);
			loaded[(path, systemTypeInstance)] = o;
			return o;
		}

		// A blank asset named after the path; a GameObject or component comes as a prefab (see EngineHost.Prefab).
		internal static Object Placeholder(string path, Type type) {
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				GameObject go = EngineHost.Prefab(name);
				return type == typeof(GameObject) ? go : (Object)(go.GetComponent(type) ?? go.AddComponent(type));
			}
			var asset = (Object)Cloner.Create(type);
			asset.name = name;
			return asset;
		}
	}
}
