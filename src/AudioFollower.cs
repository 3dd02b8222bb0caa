/*
 * Blends music by player proximity and switches to an end song on victory. Start mutes all
 * sources; Update runs NormalMusic until _hasWon is set, then VictoryMusic every frame.
 * NormalMusic sets per-slot volumes and the BiomeVolume mixer parameter from distances to the
 * local player.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;
using UnityEngine.Audio;

public class AudioFollower : MonoBehaviour {
	[SerializeField] private AudioSource[] _playerSources = null;
	[SerializeField] private AudioSource _endSong = null;
	[SerializeField] private AudioMixer _mixer = null;

	private bool _hasWon = false;

	void Start() {
		for (int i = 0; i < _playerSources.Length; i++) {
			_playerSources[i].volume = 0;
		}

		_endSong.volume = 0;
	}

	void VictoryMusic() {
		// Rises 0.33 per second, so the end song goes from 0 to full volume in about 3 seconds.
		_endSong.volume = Mathf.MoveTowards(_endSong.volume, 1f, Time.deltaTime * 0.33f);
		_mixer.SetFloat("BiomeVolume", MathUtils.Map(_endSong.volume, 1f, 0f, -80f, 0f));
	}

	void NormalMusic() {
		//Collect existing players
		List<Player> players = new List<Player>();

		for (int i = 0; i < PlayerManager.NumPlayers; i++) {
			if (PlayerManager.AllPlayers[i] != null) {
				players.Add(PlayerManager.AllPlayers[i]);
			}
		}

		float closestPlayerDist = Mathf.Infinity;
			
		// Starts true only with two or more players, so a lone player never wins by proximity.
		bool allPlayersTogether = players.Count > 1;

		if (PlayerManager.LocalPlayer != null) {
			transform.position = PlayerManager.LocalPlayer.transform.position;

			for (int i = 0; i < 4; i++) {
				if (i >= players.Count) {
					_playerSources[i].volume = 0;
				} else {
					float dist = Vector3.Distance(PlayerManager.LocalPlayer.transform.position, players[i].transform.position);
					// Full volume within 5 units, silent past 20; at 12.5 units the volume is 0.5.
					_playerSources[i].volume = 1 - Mathf.InverseLerp(5, 20, dist);

					if (!players[i].Owner.IsLocal) {
						if (dist < closestPlayerDist) {
							closestPlayerDist = dist;
						}

						// Any remote player more than 5 units away blocks victory for this frame.
						if (dist > 5) {
							allPlayersTogether = false;
						}
					}
				}
			}
			
			_mixer.SetFloat("BiomeVolume", MathUtils.Map(closestPlayerDist, 5, 20, -80f, 0f));

			if (allPlayersTogether || Keyboard.GetCombinationDown(ModifierKey.None, KeyCode.U)) {
				_endSong.Play();
				_hasWon = true;
				Debug.Log("VICTORY");
			}
		}
	}

	void Update() {
		if (_hasWon) {
			VictoryMusic();
		} else {
			NormalMusic();
		}
	}
}
