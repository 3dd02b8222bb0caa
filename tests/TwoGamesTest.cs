/*
 * Joins this game and a child-process game in one match on the test's server. It checks the remote
 * player's layer and camera, then drives the child's W key through its standard input. The remote
 * copy must follow the walk and stay on the shell.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TwoGamesTest : GameTest
{
	[Fact]
	public void TwoGamesMeetInOneMatch()
	{
		StartGame();
		var other = StartChild();
		RunUntil(() => PlayerManager.NumPlayers == 2 && Network.NumPlayers == 2);
		Player remote = PlayerManager.AllPlayers.Single(p => !p.Owner.IsLocal);
		Assert.Same(remote, PlayerManager.GetPlayer(remote.Owner));
		Run(1);
		Assert.Equal(Layer.OtherPlayer, remote.ModelTransform.gameObject.layer);
		Assert.False(remote.Camera.MainCamera.gameObject.activeSelf);
		Assert.True(PlayerManager.LocalPlayer.Camera.MainCamera.gameObject.activeSelf);

		// Waits for the remote player to land before its start position is taken.
		RunUntil(() => remote.Movement.transform.position.magnitude > Scenes.Radius - 0.1f);
		Vector3 start = remote.Movement.transform.position;
		// The child holds W for 100 frames.
		other.StandardInput.WriteLine("key W 100");
		other.StandardInput.Flush();
		RunUntil(() => Vector3.Distance(start, remote.Movement.transform.position) > 3f);
		Run(5);
		Assert.InRange(remote.Movement.transform.position.magnitude, Scenes.Radius - 0.1f, Scenes.Radius + 0.1f);
	}
}
