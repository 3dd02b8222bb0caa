/*
 * Singleton registry of Player components: players add themselves in Awake and remove themselves
 * on destroy, and Update spawns the local player's character when in a match without one. Static
 * accessors read through Instance, and lookups search the list by position, index or owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : NetworkSingleton<PlayerManager>
{
	public static Player LocalPlayer => Instance._localCharacter;
	/// <summary>
	/// Each access copies the list into a new array.
	/// </summary>
	public static Player[] AllPlayers => Instance._players.ToArray();
	public static int NumPlayers => Instance._players.Count;

	[SerializeField] private GameObject _playerPrefab = null;

	private Player _localCharacter;
	private List<Player> _players = new List<Player>();

	#region Player Registration

	public void RegisterPlayer(Player player) {
		_players.Add(player);
	}

	public void DeregisterPlayer(Player player) {
		_players.Remove(player);
	}

	#endregion

	#region Unity

	void Update()
	{
		// A destroyed character compares equal to null in Unity, so a new one is spawned on the
		// next frame.
		if (_localCharacter == null && Network.IsInMatch)
		{
			World.Instance.GetPlayerSpawnPoint(Network.LocalPlayer, out Vector3 position, out Quaternion rotation);
			GameObject character = Network.Instantiate(_playerPrefab, position, rotation);
			_localCharacter = character.GetComponent<Player>();
		}
	}

	#endregion

	#region Public Functions
	public static Player GetNearesPlayer(Vector3 point)
	{
		Player player = null;
		// Squared distances avoid square roots; the method returns null when there are no players,
		// and the first of equally near players wins.
		float sqrDist = Mathf.Infinity;

		for (int i = 0; i < Instance._players.Count; i++)
		{
			float dist = (_instance._players[i].transform.position - point).sqrMagnitude;
			if (dist < sqrDist)
			{
				sqrDist = dist;
				player = _instance._players[i];
			}
		}

		return player;
	}

	public static Player GetPlayer(int playerIndex) {
		if (playerIndex < 0 || playerIndex >= Instance._players.Count) {
			throw new UnityException("No Player for index: " + playerIndex);
		}

		return Instance._players[playerIndex];
	}

	public static Player GetPlayer(PlayerID playerID) {
		if (!playerID.IsPlayer) {
			throw new UnityException("No Player for Player ID: " + playerID);
		}

		for (int i = 0; i < Instance._players.Count; i++) {
			if (_instance._players[i].Owner == playerID) {
				return _instance._players[i];
			}
		}

		// Reached when no registered player has this owner.
		throw new UnityException("No Player for Player ID: " + playerID);
	}
	#endregion
}
