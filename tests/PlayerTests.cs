/*
 * Checks offline player physics and lookup on the pearl, with each player instantiated from the
 * prefab standing toward the centre. One test covers the ground probe, falling, jumping and
 * landing sounds. The other covers lookup by nearest position, by index and by PlayerID.
 */
using Framework;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
	static Player Spawn(Vector3 position)
	{
		GameObject prefab = Scenes.PlayerPrefab();
		return Object.Instantiate(prefab, position, Quaternion.LookRotation(-position) * Quaternion.Euler(90, 0, 0)).GetComponent<Player>();
	}

	[Fact]
	public void APlayerFallsOntoThePearlAndJumpsOffIt()
	{
		OfflinePearl();
		Player player = Spawn(new Vector3(0, 0, -5));
		// A prop where the ground probe starts is not ground.
		var pebble = new GameObject("Pebble") { layer = Layer.Prop };
		pebble.AddComponent<SphereCollider>().radius = 0.2f;
		pebble.transform.position = new Vector3(0, 0, -4.49f);
		Run(1);
		Assert.False(player.Movement.IsGrounded);
		Object.Destroy(pebble);
		// 150 frames give three seconds to fall onto the shell.
		Run(150);
		Assert.True(player.Movement.IsGrounded);
		Assert.Equal(Scenes.Radius, player.Movement.transform.position.magnitude, 1);

		bool jumped = false;
		player.Movement.OnJump += () => jumped = true;
		player.Movement.TryJump();
		Run(10);
		Assert.True(jumped);
		Assert.False(player.Movement.IsGrounded);
		// A jump carries the player inward, more than half a unit off the shell toward the centre.
		Assert.True(player.Movement.transform.position.magnitude < Scenes.Radius - 0.5f);

		// A short fall at the bottom lands faster than the threshold of 2 but slower than its square.
		Player low = Spawn(new Vector3(0, 0.2f - Scenes.Radius, 0));
		Run(20);
		Assert.True(low.Movement.IsGrounded);
		Assert.StartsWith("Landing", Root("SoundManager").GetComponent<AudioSource>().clip.name);
	}

	[Fact]
	public void PlayersAreLookedUpByPlaceIndexAndID()
	{
		OfflinePearl();
		Player near = Spawn(new Vector3(0, 0, -5)), far = Spawn(new Vector3(0, 0, 5));
		Assert.Same(far, PlayerManager.GetNearesPlayer(new Vector3(0, 1, 4)));
		Assert.Same(near, PlayerManager.GetNearesPlayer(new Vector3(0, 1, -4)));
		// Index 1 is the second player spawned. Indices out of range, unknown IDs and the default
		// ID all throw UnityException.
		Assert.Same(far, PlayerManager.GetPlayer(1));
		Assert.Throws<UnityException>(() => PlayerManager.GetPlayer(2));
		Assert.Throws<UnityException>(() => PlayerManager.GetPlayer(-1));
		Assert.Throws<UnityException>(() => PlayerManager.GetPlayer(new PlayerID(7, "nobody")));
		Assert.Throws<UnityException>(() => PlayerManager.GetPlayer(default(PlayerID)));
	}
}
