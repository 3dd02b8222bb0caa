using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class AutoConnect : MonoBehaviour
{
	[SerializeField] private bool _local = true;

	/// <summary>
	/// Only true in the editor when the project folder path contains "(Clone)".
	/// </summary>
	public bool IsCloneCopy => Runtime.IsEditor && Application.dataPath.Contains("(Clone)");

	void Start()
	{
		StartCoroutine(AutoConnectRoutine());
	}

	private IEnumerator AutoConnectRoutine()
	{
		// Connect, either locally or online
		Network.Connect(_local);

		// Wait until we’re actually connected
		yield return new WaitUntil(() => Network.State == NetworkState.Online_Connected);

		// If this is a clone copy (running with ParrelSync),
		// keep trying to join a match until there’s one available.
		if (IsCloneCopy)
		{
			// Clones poll every frame until a match with an open slot shows up, so they never
			// create a match themselves.
			while (!TryJoin(Network.GetDiscoveredMatches()))
			{
				yield return null;
			}
		}
		else
		{

			// If we can join a match, join it. If not, create one.
			if (!TryJoin(Network.GetDiscoveredMatches()))
			{
				// A random number as the name keeps match names from colliding; 16 is the player
				// cap.
				Network.CreateMatch(new System.Random().Next().ToString(), 16);
			}
		}
	}

	private bool TryJoin(Match[] matches)
	{
		// Joins the first match with an open slot, in discovery order.
		for (int i = 0; i < matches.Length; i++)
		{
			if (matches[i].HasOpenSlot)
			{
				Network.JoinMatch(matches[i]);
				return true;
			}
		}

		return false;
	}

	private void OnGUI()
	{
		GUIStyle style = FontStyles.WithFontSize(FontStyles.LeftAligned, 28);

		GUILayout.BeginArea(new Rect(10, 10, 400, Screen.height - 10));
		if (Network.IsInMatch)
		{
			GUILayout.Label($"{Network.NumPlayers} {StringUtils.Pluralise("Friend", Network.NumPlayers)} in the pearl", style);
		}
		else
		{
			GUILayout.Label($"{StringUtils.Titelize(Network.State.ToString())} ({Network.Mode})", style);
		}
		GUILayout.EndArea();
	}
}
