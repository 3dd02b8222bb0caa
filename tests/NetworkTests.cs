/*
 * Drives the lobby and matchmaking through the GameTest helpers. Clicks and typed text go in
 * through Host, frames advance with Run or RunUntil, and results are read from Network's static
 * state and the drawn GUI text. One test drives a second game in a child process by writing lobby
 * commands to its standard input.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NetworkTests : GameTest
{
	[Fact]
	public void TheLobbyStartsAServerCreatesLeavesAndDisconnects()
	{
		SceneManager.LoadScene(SceneNames.SampleScene);
		Run(2);
		Assert.Contains("[Local]", Host.GuiText);
		Host.Click("Local");
		Run(1);
		Assert.Equal(NetworkState.Offline_Connected, Network.State);
		Host.Click("Start Matchmaking Server");
		Run(1);
		Assert.Equal(NetworkState.Online_Connected, Network.State);
		Assert.Equal(NetworkMode.Local, Network.Mode);

		// The typed 4 appears as the player limit in the "1/4" listing checked below.
		Host.Type("4");
		Run(1);
		Host.Click("Create Match");
		RunUntil(() => Network.IsInMatch);
		// One more frame after the match is joined, before the GUI text is read.
		Run(1);
		Assert.Matches(@"New Match - 1/4 - \d+ms", Host.GuiText);
		Assert.Contains("1. " + Environment.UserName, Host.GuiText);

		Host.Click("Leave Match");
		Run(1);
		Assert.Equal(NetworkState.Online_Connected, Network.State);
		Host.Click("Disconnect");
		Run(1);
		Assert.Equal(NetworkState.Offline_Disconnected, Network.State);
	}

	[Fact]
	public void AutoConnectCreatesAMatchThatSeedsThePearl()
	{
		Player player = StartGame();
		Assert.True(int.TryParse(Network.MatchName, out int seed));
		Assert.Equal(seed, World.Instance.Seed);
		Assert.True(Root("Procedural Generation").transform.childCount > 0);
		Assert.True(player.Owner.IsLocal);
		Assert.Equal(NetworkMode.Online, Network.Mode);
		Assert.Equal("1 Friend in the pearl", Host.GuiText);
	}

	[Fact]
	public void AnUnreachableServerLeavesTheGameOffline()
	{
		StartServer();
		// The server is disposed before connecting, so MATCHMAKING_SERVER names a port with
		// nothing listening.
		Server.Dispose();
		Network.Connect(false);
		Assert.Equal(NetworkState.Offline_Disconnected, Network.State);
	}

	[Fact]
	public void JoiningAFullMatchIsRefused()
	{
		StartServer();
		var lobby = StartChild(SceneNames.SampleScene);
		// The child goes online and creates a match with a limit of 1, which its own player fills.
		// Flush sends the queued commands.
		lobby.StandardInput.WriteLine("click Online");
		lobby.StandardInput.WriteLine("type 1");
		lobby.StandardInput.WriteLine("wait 2");
		lobby.StandardInput.WriteLine("click Create Match");
		lobby.StandardInput.Flush();

		Network.Connect(false);
		// Waits until the child's match is listed with no open slot.
		RunUntil(() => Network.GetDiscoveredMatches().Any(m => !m.HasOpenSlot));
		Network.JoinMatch(Network.GetDiscoveredMatches()[0]);
		// After the half-second pause and two frames, the join has not taken this game out of
		// Online_Connected.
		System.Threading.Thread.Sleep(500);
		Run(2);
		Assert.Equal(NetworkState.Online_Connected, Network.State);
	}
}
