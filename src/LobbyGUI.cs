/*
 * Draws an immediate-mode lobby on each OnGUI pass, choosing controls from Network.State. When
 * disconnected it offers online or local connection; when offline connected it offers starting or
 * joining a local matchmaking server; when online connected it offers match options, creating,
 * joining and disconnecting; in a match it lists players and can load the game scene or leave.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Framework;

public class LobbyGUI : MonoBehaviour
{
	/// <summary>
	/// Player cap passed to CreateMatch; edited through MatchOptionsGUI.
	/// </summary>
	private int _maxPlayers = 16;

	void Start()
	{

	}

	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(10, 10, 240, Screen.height - 10));

		GUILayout.Label($"{StringUtils.Titelize(Network.State.ToString())} ({Network.Mode})");
		if (Network.State == NetworkState.Offline_Disconnected)
		{
			if (GUILayout.Button("Online"))
			{
				Network.Connect(false);
			}

			if (GUILayout.Button("Local"))
			{
				Network.Connect(true);
			}
		}

		// If we’re Offline_Connected, we can start our matchmaking server
		if (Network.State == NetworkState.Offline_Connected)
		{
			if (GUILayout.Button("Start Matchmaking Server"))
			{
				Network.StartLocalMatchmakingServer();
			}

			// Discovered servers are listed by address, one button each, re-read on every GUI
			// pass.
			Network.LocalMatchmakingServer[] servers = Network.GetDiscoveredLocalMatchmakingServers();
			for (int i = 0; i < servers.Length; i++)
			{
				if (GUILayout.Button(servers[i].Address))
				{
					Network.ConnectToLocalMatchmakingServer(servers[i].Address);
				}
			}
		}

		if (Network.State == NetworkState.Online_Connected)
		{
			MatchOptionsGUI();

			GUI.color = Color.white;
			if (GUILayout.Button("Create Match"))
			{
				Network.CreateMatch("New Match", _maxPlayers);
			}

			Match[] matches = Network.GetDiscoveredMatches();
			if (matches.Length > 0)
			{
				GUILayout.Space(15);
			}

			for (int i = 0; i < matches.Length; i++)
			{
				// Button text is the name plus current and maximum players, e.g. "New Match
				// (3/16)".
				if (GUILayout.Button($"{matches[i].Name} ({matches[i].NumPlayers}/{matches[i].MaxPlayers})"))
				{
					Network.JoinMatch(matches[i]);
				}
			}

			GUILayout.Space(15);
			if (GUILayout.Button("Disconnect"))
			{
				Network.Disconnect();
			}
		}

		if (Network.State == NetworkState.InMatch)
		{
			GUILayout.Label($"{Network.MatchName} - {Network.NumPlayers}/{Network.MaxPlayers} - {Network.GetLatency()}ms");

			for (int i = 0; i < Network.NumPlayers; i++)
			{
				GUILayout.Label($"{i + 1}. {Network.Players[i].Name}");
			}

			if (GUILayout.Button("Start Match"))
			{
				// Loads by scene name, which must be included in the build settings.
				SceneManager.LoadScene("Hole in the Ground");
			}

			if (GUILayout.Button("Leave Match"))
			{
				Network.LeaveMatch();
			}
		}

		GUILayout.EndArea();
	}

	private void MatchOptionsGUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Max players");

		// The field is refilled from _maxPlayers every pass, so text that does not parse, like
		// "1a", reverts to the last valid number; any integer that parses, including 0 or
		// negatives, is kept.
		if (int.TryParse(GUILayout.TextField(_maxPlayers.ToString()), out int maxPlayers))
		{
			_maxPlayers = maxPlayers;
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.EndHorizontal();
	}
}
