// Stand-in for the Unity engine (UnityEngine.Audio): an inert AudioMixer.
namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		public bool SetFloat(string name, float value) => true;
	}
}
