// The two scenes, built in code as the scene files would hold them; art and sounds are blank
// placeholders. Serialized private fields are set by reflection, as Unity's loader sets them.
using System.Reflection;
using Code;
using Code.ProcGen;
using Framework;
using SoundManager;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Register maps each scene name to a builder that creates that scene's objects once it is loaded.
/// HoleInTheGround builds the world, the pearl and its generation data with two biomes, and the
/// music set-up. It then adds the player manager, lighting, ground collider and auto-connect. The
/// player manager gets the prefab from PlayerPrefab, which builds the player's body, camera rig and
/// two models. Set returns its target, so several private fields are filled in one nested call.
/// </summary>
public static class Scenes
{
	/// <summary>The pearl's radius.</summary>
	public const float Radius = 25f;

	/// <summary>The music mixer of the last "Hole in the Ground" built.</summary>
	public static AudioMixer Mixer { get; private set; }

	public static void Register()
	{
		// The sample scene holds only a lobby object that shows the LobbyGUI.
		Host.Scenes[SceneNames.SampleScene] = () => new GameObject("Lobby").AddComponent<LobbyGUI>();
		Host.Scenes["Hole in the Ground"] = HoleInTheGround;
	}

	public static T Set<T>(T target, string field, object value)
	{
		// The lookup uses the target's runtime type and finds no private field declared in a base
		// class. A missing name makes GetField return null and SetValue throw, and a value of the
		// wrong type throws as well.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		return target;
	}

	static GameObject Child(GameObject parent, string name, int layer = Layer.Default)
	{
		var go = new GameObject(name) { layer = layer };
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>
	/// Each clip is one second of mono at 44100 Hz and is not streamed.
	/// </summary>
	static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

	static EffectSoundBank Bank(string name)
	{
		var bank = ScriptableObject.CreateInstance<EffectSoundBank>();
		// Every bank holds two clips named after the bank, as "Jump 1" and "Jump 2".
		bank.clips = new[] { Clip(name + " 1"), Clip(name + " 2") };
		return bank;
	}

	static ProcPrefab Prop(string name, bool plate, float minScale, float maxScale)
	{
		GameObject prefab = Host.Prefab(name);
		// The renderer sits on a "Mesh" child. Plates get a MeshCollider and every other prop a
		// SphereCollider.
		Child(prefab, "Mesh").AddComponent<Renderer>();
		if (plate) prefab.AddComponent<MeshCollider>();
		else prefab.AddComponent<SphereCollider>();
		return new ProcPrefab { Prefab = prefab, Weight = 1, MinScale = minScale, MaxScale = maxScale };
	}

	public static void HoleInTheGround()
	{
		// The world, the pearl and the generation data all take the same Radius, so they describe
		// one sphere.
		Set(new GameObject("World").AddComponent<World>(), "_radius", Radius);

		var pearl = new GameObject("Pearl") { layer = Layer.World };
		// A scale of 50 on each axis, twice the radius of 25.
		pearl.transform.localScale = Vector3.one * Radius * 2f;
		pearl.AddComponent<MeshCollider>();

		var data = ScriptableObject.CreateInstance<ProceduralGenerationData>();
		data.raycastMask = LayerMasks.World | LayerMasks.BasePlates | LayerMasks.Prop;
		data.sphereRadius = Radius;
		data.minPlateElements = 20;
		data.maxPlateElements = 40;
		data.biomeSlotCount = 8;
		data.biomeDensity = 0.75f;
		data.biomeRadius = 25f;
		data.groundPlates = new[] { Prop("Plate", true, 2f, 4f) };
		// The two biomes have equal weight. Meadow scatters bushes evenly, while Ruins pairs tower
		// landmarks with scattered stones.
		data.biomes = new[]
		{
			new Biome { Name = "Meadow", Weight = 1, Ambiance = Clip("Meadow Ambience"), Strategy = new UniformDensityStrategy
				{ minElements = 5, maxElements = 15, items = new[] { Prop("Bush", false, 0.5f, 1f) } } },
			new Biome { Name = "Ruins", Weight = 1, Ambiance = Clip("Ruins Ambience"), Strategy = new LandMarkStrategy
				{ minScatterElements = 3, maxScatterElements = 8, landmarks = new[] { Prop("Tower", false, 2f, 3f) }, scatters = new[] { Prop("Stone", false, 0.3f, 0.6f) } } },
		};
		var procGen = new GameObject("Procedural Generation").AddComponent<ProcGenCoordinator>();
		Set(Set(procGen, "data", data), "_biomeAudioGroup", new AudioMixerGroup { name = "Biomes" });

		var music = new GameObject("Music");
		// All four player themes loop and play from the start. They are handed to the
		// AudioFollower together with the end song, which is not started here.
		var sources = new AudioSource[4];
		for (int i = 0; i < sources.Length; i++)
		{
			sources[i] = Child(music, "Player Source " + (i + 1)).AddComponent<AudioSource>();
			sources[i].clip = Clip("Player Theme " + (i + 1));
			sources[i].loop = true;
			sources[i].Play();
		}
		AudioSource endSong = Child(music, "End Song").AddComponent<AudioSource>();
		endSong.clip = Clip("End Song");
		// The mixer is kept in a static so that Look can read BiomeVolume. Each build of this
		// scene replaces it.
		Mixer = new AudioMixer { name = "Music" };
		AudioFollower follower = music.AddComponent<AudioFollower>();
		Set(Set(Set(follower, "_playerSources", sources), "_endSong", endSong), "_mixer", Mixer);

		Set(new GameObject("Players").AddComponent<PlayerManager>(), "_playerPrefab", PlayerPrefab());
		new GameObject("Directional Light").AddComponent<DirectionalLightingLooker>();
		new GameObject("Ground Collider").AddComponent<FollowPlayerCollider>();
		Set(new GameObject("AutoConnect").AddComponent<AutoConnect>(), "_local", false);
	}

	public static GameObject PlayerPrefab()
	{
		GameObject root = Host.Prefab("Player");
		Player player = root.AddComponent<Player>();
		root.AddComponent<PlayerInput>();
		PlayerSounds sounds = root.AddComponent<PlayerSounds>();
		Set(sounds, "_footStepCooldown", new FloatRange { Min = 0.3f, Max = 0.4f });
		Set(sounds, "_footstepVelocityThreshold", 1f);
		Set(sounds, "_landingVelocityThreshold", 2f);
		Set(Set(Set(sounds, "_footstepSound", Bank("Footstep")), "_landingSound", Bank("Landing")), "_jumpSound", Bank("Jump"));

		GameObject body = Child(root, "Body", Layer.Player);
		body.AddComponent<Rigidbody>();
		Set(body.AddComponent<PlayerMovement>(), "_collisionMask",
			(LayerMask)(LayerMasks.World | LayerMasks.BasePlates | LayerMasks.Prop | LayerMasks.OtherPlayer));
		SphereCollider collider = body.AddComponent<SphereCollider>();
		// The centre is raised by half the player height, so the sphere sits at mid-height above
		// the body's origin.
		collider.center = new Vector3(0f, PlayerMovement.PLAYER_HEIGHT / 2f, 0f);
		collider.radius = PlayerMovement.PLAYER_RADIUS;

		GameObject rig = Child(root, "Camera Rig");
		Set(rig.AddComponent<PlayerCamera>(), "_mainCamera", Child(rig, "Main Camera").AddComponent<Camera>());

		GameObject model = Child(root, "Model");
		// Both models hang under "Model", and both are passed to the player as possible
		// characters.
		var characters = new[] { Child(model, "Fox"), Child(model, "Owl") };
		foreach (GameObject character in characters)
		{
			GameObject pivot = Child(character, "Pivot");
			pivot.AddComponent<Renderer>();
			AnimalHoverAnims hover = character.AddComponent<AnimalHoverAnims>();
			// The player and pivot fields go through Set, while the two hover timings are assigned
			// directly.
			Set(Set(hover, "player", player), "pivot", pivot.transform);
			hover.idleHoverOffset = 0.1f;
			hover.idleHoverCycleTime = 2f;
		}
		Set(Set(player, "_modelTransform", model.transform), "_possibleCharacters", characters);
		return root;
	}
}
