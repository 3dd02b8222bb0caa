/*
 * Checks the pearl's procedural dressing, the spawn points and the layer constants on the offline
 * "Hole in the Ground" scene. Generation is compared by collecting the world position of every
 * transform after a seeded run.
 */
using System.Collections.Generic;
using System.Linq;
using Code.ProcGen;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
	/// <summary>
	/// Empties the host first, so each call starts from a fresh scene and two runs can be compared
	/// position by position.
	/// </summary>
	static List<Vector3> Generate(int seed)
	{
		Host.Empty();
		OfflinePearl();
		Run(1);
		Root("Procedural Generation").GetComponent<ProcGenCoordinator>().Generate(seed);
		return Host.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.position).ToList();
	}

	[Fact]
	public void ThePearlIsDressedTheSameForTheSameSeed()
	{
		List<Vector3> first = Generate(42);
		Transform procGen = Root("Procedural Generation").transform;
		Transform plates = procGen.GetComponentsInChildren<Transform>().First(t => t.name == "Plates");
		Assert.NotEqual(0, plates.childCount);
		foreach (Transform plate in plates)
		{
			Assert.Equal(Layer.BasePlates, plate.gameObject.layer);
			Assert.True(plate.GetComponent<MeshCollider>().convex);
			Assert.InRange(plate.position.magnitude, Scenes.Radius - 0.01f, Scenes.Radius + 0.01f);
		}

		Transform biomes = procGen.GetComponentsInChildren<Transform>().First(t => t.name == "Biomes");
		Assert.NotEqual(0, biomes.childCount);
		foreach (Transform biome in biomes)
		{
			Assert.Matches(@"^(Meadow|Ruins) \d+$", biome.name);
			Assert.True(biome.GetComponent<AudioSource>().isPlaying);
			foreach (Transform prop in biome) Assert.Equal(Layer.Prop, prop.gameObject.layer);
		}
		Assert.Contains(biomes.GetComponentsInChildren<Transform>(), t => t.gameObject.layer == Layer.Prop);

		// Seed 42 must give the same positions again, and seed 43 different ones.
		Assert.Equal(first, Generate(42));
		Assert.NotEqual(first, Generate(43));
	}

	[Fact]
	public void APlayerSpawnsAtTheSamePointEachTime()
	{
		OfflinePearl();
		World world = World.Instance;
		world.GetPlayerSpawnPoint(new PlayerID(3, "a"), out Vector3 first, out Quaternion rotation);
		// The same PlayerID gives the same point, and another ID a different point on the shell.
		world.GetPlayerSpawnPoint(new PlayerID(3, "a"), out Vector3 again, out _);
		world.GetPlayerSpawnPoint(new PlayerID(4, "b"), out Vector3 other, out _);
		Assert.Equal(first, again);
		Assert.NotEqual(first, other);
		Assert.Equal(Scenes.Radius, first.magnitude, 3);
		// The spawn's up points away from the shell, toward the pearl's centre.
		Assert.True(Vector3.Dot(rotation * Vector3.up, first.normalized) < -0.99f);
	}

	[Fact]
	public void TheLayerConstantsMatchTheProjectSettings()
	{
		// Each LayerName value must equal its index among the layer names in TagManager.asset.
		foreach (LayerName layer in System.Enum.GetValues<LayerName>())
			Assert.Equal((int)layer, LayerMask.NameToLayer(layer.ToString()));
		Assert.Equal(-1, LayerMask.NameToLayer("No such layer"));
		// Each mask is one bit shifted left by its layer index.
		Assert.Equal(1 << LayerMask.NameToLayer("OtherPlayer"), (int)LayerMasks.OtherPlayer);
		Assert.Equal(1 << LayerMask.NameToLayer("Prop"), (int)LayerMasks.Prop);
	}
}
