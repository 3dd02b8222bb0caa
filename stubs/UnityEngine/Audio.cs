// Stand-in for Unity's audio: clips are blank named placeholders, sources keep their settings and
// whether they play, and a mixer keeps its exposed parameters. Nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
	}

	public enum AudioRolloffMode { Logarithmic, Linear }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		public float volume = 1f, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, spread, spatialBlend;
		public bool loop, spatialize;
		public AudioRolloffMode rolloffMode;
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = clip != null;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { _parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
	}
}
