// Stand-in for the Unity engine (UnityEngine.Audio): an AudioMixer that only keeps the values set on it.
namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly System.Collections.Generic.Dictionary<string, float> values = new System.Collections.Generic.Dictionary<string, float>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}
}
