/*
 * Checks what a local player does once StartGame has put it on the pearl: walking, looking, cursor
 * locking, sounds, music, animation, and the light and ground collider that follow it. Keys and
 * mouse moves are queued through Host and take effect over the frames that Run advances. Extra
 * players come from the player prefab. Their own movement is often disabled so the test can place
 * them by hand. The teleport test calls the private state methods by reflection to pass one
 * player's movement state to another.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The jobs of a local player in a match, as the game joins them.</summary>
public class PlayerJobTests : GameTest
{
	/// <summary>
	/// Puts a point on the pearl's surface. (1,0,0) becomes (Radius,0,0).
	/// </summary>
	static Vector3 Shell(Vector3 direction) => direction.normalized * Scenes.Radius;
	/// <summary>
	/// LookRotation(-position) faces the centre, and the 90 degree pitch about x turns local up
	/// onto that forward. The result stands a body with its up toward the pearl's centre.
	/// </summary>
	static Quaternion Standing(Vector3 position) => Quaternion.LookRotation(-position) * Quaternion.Euler(90, 0, 0);

	/// <summary>
	/// Positions match within a thousandth of a unit.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"{actual} is not {expected}");

	static Player Another(Vector3 position) => Object.Instantiate(Scenes.PlayerPrefab(), position, Standing(position)).GetComponent<Player>();

	[Fact]
	public void TheLocalPlayerWalksTurnsLooksAndFreesTheCursor()
	{
		Player player = StartGame();
		Vector3 start = player.Movement.transform.position;
		Host.Press(KeyCode.W, 25);
		// 25 frames of 0.02 s give half a second of walking, which must cover over 2 units and
		// stay on the shell to one decimal place.
		Run(25);
		Vector3 walked = player.Movement.transform.position;
		Assert.True(Vector3.Distance(start, walked) > 2f);
		Assert.Equal(Scenes.Radius, walked.magnitude, 1);

		Vector3 heading = player.transform.forward;
		Host.MoveMouse(20, 0);
		Run(1);
		Assert.True(Vector3.Angle(heading, player.transform.forward) > 10f);

		// Positive when the camera points along the player's up, negative when it points against
		// it.
		float LookingUp() => Vector3.Dot(player.Camera.MainCamera.transform.forward, player.Up);
		Host.MoveMouse(0, 10);
		Run(1);
		Assert.True(LookingUp() > 0.1f);
		GameSettings.InvertMouse = true;
		// With inversion on, an upward move of 20 must outweigh the earlier 10 and leave the
		// camera pointing below level.
		Host.MoveMouse(0, 20);
		Run(1);
		Assert.True(LookingUp() < -0.1f);

		// Escape frees the cursor. Releasing the left mouse button locks it again.
		Host.Press(KeyCode.Escape);
		Run(2);
		Assert.Equal(CursorLockMode.None, Cursor.lockState);
		Host.ReleaseMouse();
		Run(2);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		Assert.True(player.Camera.MainCamera.gameObject.activeSelf);
	}

	[Fact]
	public void WalkingPlaysFootstepsAndJumpingTheJumpSound()
	{
		StartGame();
		Host.Press(KeyCode.W, 60);
		Run(60);
		AudioSource sound = Root("SoundManager").GetComponent<AudioSource>();
		Assert.StartsWith("Footstep", sound.clip.name);
		Host.Press(KeyCode.Space);
		Run(2);
		Assert.StartsWith("Jump", sound.clip.name);
	}

	[Fact]
	public void MusicFollowsDistanceAndVictoryFadesToTheEndSong()
	{
		Player local = StartGame();
		Player other = Another(local.transform.position);
		other.Movement.enabled = false;
		AudioSource[] sources = Root("Music").GetComponentsInChildren<AudioSource>();
		float BiomeVolume() => Scenes.Mixer.GetFloat("BiomeVolume", out float volume) ? volume : float.NaN;

		// At 12.5 units the first source plays at full volume, the second at half, and BiomeVolume
		// sits at -40. At 21 units the second source is silent.
		other.transform.position = local.transform.position + local.transform.forward * 12.5f;
		Run(1);
		Assert.Equal(1f, sources[0].volume, 2);
		Assert.Equal(0.5f, sources[1].volume, 2);
		Assert.Equal(-40f, BiomeVolume(), 0);
		other.transform.position = local.transform.position + local.transform.forward * 21f;
		Run(1);
		Assert.Equal(0f, sources[1].volume);

		AudioSource endSong = sources.Single(s => s.name == "End Song");
		// After U the end song starts. Within 30 frames (0.6 s) its volume reaches 0.15 to 0.25
		// and BiomeVolume rises to between -20 and -12.
		Host.Press(KeyCode.U);
		Run(1);
		Assert.True(endSong.isPlaying);
		Run(30);
		Assert.InRange(endSong.volume, 0.15f, 0.25f);
		Assert.InRange(BiomeVolume(), -20f, -12f);
	}

	[Fact]
	public void TwoPlayersStandingTogetherWin()
	{
		Player local = StartGame();
		Player other = Another(local.transform.position);
		other.Movement.enabled = false;
		// Players 3 units apart set off the end song within one frame.
		other.transform.position = local.transform.position + local.transform.forward * 3f;
		Run(1);
		Assert.True(Root("Music").GetComponentsInChildren<AudioSource>().Single(s => s.name == "End Song").isPlaying);
	}

	[Fact]
	public void TheAnimalBobsAndLeansWithSpeed()
	{
		Player player = StartGame();
		Transform pivot = player.ModelTransform.GetComponentsInChildren<Transform>().Single(t => t.name == "Pivot");
		var heights = new List<float>();
		// 160 frames make 3.2 seconds of standing still. Over that time the pivot bobs between
		// about 0.42 and 0.58 in height and stays upright.
		for (int i = 0; i < 160; i++)
		{
			Run(1);
			heights.Add(pivot.localPosition.y);
		}
		Assert.InRange(heights.Min(), 0.39f, 0.45f);
		Assert.InRange(heights.Max(), 0.55f, 0.61f);
		Assert.True(Vector3.Angle(pivot.localRotation * Vector3.up, Vector3.up) < 1f);

		Host.Press(KeyCode.W, 30);
		Run(30);
		Assert.True(Vector3.Angle(pivot.localRotation * Vector3.up, Vector3.up) > 10f);
	}

	[Fact]
	public void TheLightAndTheGroundColliderFollowTheLocalPlayer()
	{
		Player player = StartGame();
		Host.Press(KeyCode.W, 20);
		// W is held for the first 20 of the 80 frames.
		Run(80);
		Transform light = Root("Directional Light").transform, ground = Root("Ground Collider").transform;
		Vector3 body = player.Rigidbody.transform.position;
		Assert.True(Vector3.Angle(light.forward, body - light.position) < 0.5f);
		Assert.True(Vector3.Distance(ground.position, body) < 0.1f);
		Assert.True(Vector3.Angle(ground.up, player.Up) < 0.5f);
	}

	[Fact]
	public void TeleportMovesAtOnceAndOlderStatesAreIgnored()
	{
		PlayerMovement movement = StartGame().Movement;
		// The copy stands in as a remote player that receives the movement's states.
		Player copy = Another(new Vector3(0, 0, 5));
		DataStream State()
		{
			var stream = new DataStream();
			Call(movement, "SendNetworkState", stream);
			return stream;
		}
		void Receive(DataStream state, double timestamp) => Call(copy.Movement, "RecieveNetworkState", state, timestamp);

		Vector3 first = Shell(new Vector3(1, 0, 0)), second = Shell(new Vector3(0, 1, 1));
		movement.Teleport(first, Standing(first));
		Near(first, movement.transform.position);
		Near(first, movement.GetComponentInParent<Player>().ModelTransform.position);
		Assert.True(Vector3.Distance(first, movement.GetComponentInParent<Player>().Camera.transform.position) < 2f);
		// The state's first byte counts teleports, and it is 1 after the first one.
		Assert.Equal(1, State().Read<byte>());

		double time = Network.SynchronizedTime;
		Receive(State(), time + 1);
		Near(first, copy.Movement.transform.position);
		DataStream beforeSecondTeleport = State();

		movement.Teleport(second, Standing(second));
		// This state carries the second teleport, but its time is older than the one received at
		// time + 1, so the copy stays put.
		Receive(State(), time + 0.5);
		Near(first, copy.Movement.transform.position);
		Receive(State(), time + 2);
		Near(second, copy.Movement.transform.position);
		// This state has the newest time but an older teleport count, so the copy stays at the
		// second place.
		Receive(beforeSecondTeleport, time + 3);
		Near(second, copy.Movement.transform.position);

		// The index wraps after 256 teleports, and later states are still taken.
		for (int i = 1; i <= 254; i++)
		{
			// 2 teleports so far plus 254 here make 256, which wraps the byte to 0. Only the last
			// teleport goes to the second place, so the copy ends there only if the wrapped state
			// is taken.
			Vector3 place = i < 254 ? first : second;
			movement.Teleport(place, Standing(place));
			Receive(State(), time + 3 + i);
		}
		Assert.Equal(0, State().Read<byte>());
		Near(second, copy.Movement.transform.position);
	}
}
