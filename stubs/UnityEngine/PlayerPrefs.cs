// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in memory and saved to one file in $GAME_PREFS_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
		}
		static Store store;

		static string FilePath {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-prefs");
				return Path.Combine(dir, "playerprefs.json");
			}
		}
		static Store Prefs {
			get {
				if (store == null) {
					string file = FilePath;
					store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
				}
				return store;
			}
		}
		// Drops what is in memory; the next use reads the file again.
		internal static void Forget() => store = null;

		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
		public static void SetString(string key, string value) => Prefs.strings[key] = value;
		public static int GetInt(string key, int defaultValue) => Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
		/// <summary>
		/// A key set with both SetString and SetInt keeps both values in this stub, each in its own
		/// dictionary; in Unity a key holds one value, and the later set replaces the other.
		/// </summary>
		public static void SetInt(string key, int value) => Prefs.ints[key] = value;
		public static bool HasKey(string key) => Prefs.strings.ContainsKey(key) || Prefs.ints.ContainsKey(key);
		public static void DeleteKey(string key) { Prefs.strings.Remove(key); Prefs.ints.Remove(key); }
		public static void Save() {
			string file = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonSerializer.Serialize(Prefs));
		}
	}
}
