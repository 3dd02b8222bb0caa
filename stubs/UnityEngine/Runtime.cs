// Stand-in for Unity's runtime services: Time, Input, Cursor, Application, PlayerPrefs, Debug,
// Screen, Random, LayerMask and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Every frame is one fixed step, so deltaTime is the same inside FixedUpdate and Update.</summary>
		public const float deltaTime = 0.02f;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { Space, Escape, A, D, S, U, W }

	public static class Input
	{
		internal static readonly Dictionary<KeyCode, int> pending = new Dictionary<KeyCode, int>();
		internal static Vector2 pendingMouse;
		internal static bool pendingRelease;
		static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static Vector2 mouse;
		static bool release;

		internal static void BeginFrame()
		{
			foreach (var p in pending)
			{
				if (!held.ContainsKey(p.Key)) down.Add(p.Key);
				held[p.Key] = p.Value;
			}
			pending.Clear();
			(mouse, pendingMouse) = (pendingMouse, default);
			(release, pendingRelease) = (pendingRelease, false);
		}

		internal static void EndFrame()
		{
			foreach (KeyCode key in held.Keys.ToList())
				if (--held[key] <= 0) held.Remove(key);
			down.Clear();
			mouse = default;
			release = false;
		}

		public static bool GetKey(KeyCode key) => held.ContainsKey(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		/// <summary>
		/// Only button 0 ever reports a release here, where Unity also reports the other mouse
		/// buttons.
		/// </summary>
		public static bool GetMouseButtonUp(int button) => button == 0 && release;
		/// <summary>
		/// Axes other than the two mouse axes give 0 here, where Unity reads its configured axes
		/// and throws for undefined names.
		/// </summary>
		public static float GetAxisRaw(string axis) => axis == "Mouse X" ? mouse.x : axis == "Mouse Y" ? mouse.y : 0f;
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class Application
	{
		public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
		public static bool isEditor => false;
	}

	/// <summary>
	/// Values live only in memory for the process here, while Unity writes them to persistent
	/// storage.
	/// </summary>
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) ? (int)v : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out object v) ? (float)v : defaultValue;
		public static void SetFloat(string key, float value) => values[key] = value;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 720 here, where Unity gives the actual screen or window height.
		/// </summary>
		public static int height => 720;
	}

	/// <summary>Xorshift128, seeded as Unity seeds it, so one seed always gives one sequence.</summary>
	public static class Random
	{
		public struct State { internal uint s0, s1, s2, s3; }

		public static State state { get; set; }

		static Random() => InitState(Environment.TickCount);

		public static void InitState(int seed)
		{
			State s;
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1;
			s.s2 = s.s1 * 1812433253u + 1;
			s.s3 = s.s2 * 1812433253u + 1;
			state = s;
		}

		static uint Next()
		{
			State s = state;
			uint t = s.s0 ^ (s.s0 << 11);
			s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
			s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
			state = s;
			return s.s3;
		}

		public static float value => (Next() & 0x7FFFFF) / 8388607f;
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max > min ? min + (int)(Next() % (uint)(max - min)) : min;

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI), r = MathF.Sqrt(1f - z * z);
				return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };

		static string[] _layers;

		/// <summary>Reads the layer names from ProjectSettings/TagManager.asset beside the build's output.</summary>
		public static int NameToLayer(string layerName)
		{
			_layers ??= File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
				.SkipWhile(l => l.Trim() != "layers:").Skip(1).TakeWhile(l => l.StartsWith("  - "))
				.Select(l => l.Substring(4).Trim()).ToArray();
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(_layers, layerName);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Loads at the end of the frame, through the builder the host registered in Host.Scenes.</summary>
		public static void LoadScene(string sceneName) => Host.sceneToLoad = sceneName;
	}
}
