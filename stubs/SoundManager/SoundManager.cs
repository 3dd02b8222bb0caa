// Small replacement of the SoundManager sound-bank library: a bank holds clips, and playing it plays
// one of them, picked at random, through a shared 2D AudioSource.
using UnityEngine;

namespace SoundManager
{
	public class EffectSoundBank : ScriptableObject
	{
		public AudioClip[] clips = new AudioClip[0];
	}

	public static class EffectSoundBankExtenstions
	{
		static AudioSource _source;

		public static void Play(this EffectSoundBank bank)
		{
			if (bank == null || bank.clips.Length == 0) return;
			if (_source == null)
			{
				var go = new GameObject("SoundManager");
				Object.DontDestroyOnLoad(go);
				_source = go.AddComponent<AudioSource>();
				_source.spatialBlend = 0f;
			}
			_source.clip = bank.clips[Random.Range(0, bank.clips.Length)];
			_source.Play();
		}
	}
}
