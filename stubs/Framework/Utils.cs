// Small replacement of the maker's Framework library (namespace Framework): the helpers that the
// game's scripts call, written from those calls. Randomness goes through UnityEngine.Random so that
// a seed holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Framework
{
	public static class MathUtils
	{
		/// <summary>Linear, clamped to the out range.</summary>
		public static float Map(float value, float inMin, float inMax, float outMin, float outMax) =>
			Mathf.Lerp(outMin, outMax, (value - inMin) / (inMax - inMin));

		/// <summary>Moves toward target at the same pace whatever the frame rate.</summary>
		public static float Approach(float current, float target, float rate) =>
			current + (target - current) * (1f - Mathf.Exp(-rate * Time.deltaTime));

		/// <summary>Wraps value into min..max, both included.</summary>
		public static int Wrap(int value, int min, int max)
		{
			int range = max - min + 1, offset = (value - min) % range;
			return min + (offset < 0 ? offset + range : offset);
		}
	}

	public static class RandomUtils
	{
		public static T Choose<T>(T[] items, List<float> weights)
		{
			float pick = Random.value * weights.Sum();
			for (int i = 0; i < items.Length; i++)
			{
				pick -= weights[i];
				if (pick <= 0f) return items[i];
			}
			return items[items.Length - 1];
		}

		public static Vector3 GetRandomVector3() => new Vector3(Random.value, Random.value, Random.value);

		/// <summary>A direction uniformly spread over the cap within angleInDegrees of direction.</summary>
		public static Vector3 OnUnitSphereCap(Vector3 direction, float angleInDegrees)
		{
			float z = Random.Range(Mathf.Cos(angleInDegrees * Mathf.Deg2Rad), 1f), angle = Random.Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
			return Quaternion.LookRotation(direction) * new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
		}

		public static bool Chance(float probability) => Random.value < probability;
	}

	public static class Extensions
	{
		public static List<TResult> SelectList<T, TResult>(this T[] items, Func<T, TResult> selector) => items.Select(selector).ToList();
		public static Vector3 To(this Vector3 from, Vector3 to) => to - from;
		public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
		public static Vector2 ToVector2XZ(this Vector3 v) => new Vector2(v.x, v.z);

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform) child.gameObject.SetLayerRecursively(layer);
		}

		/// <summary>With keepChildren, the children keep their world pose while the transform moves.</summary>
		public static void SetPositionAndRotation(this Transform transform, Vector3 position, Quaternion rotation, bool keepChildren)
		{
			var poses = new List<(Transform child, Vector3 position, Quaternion rotation)>();
			if (keepChildren)
				foreach (Transform child in transform) poses.Add((child, child.position, child.rotation));
			transform.SetPositionAndRotation(position, rotation);
			foreach (var pose in poses) pose.child.SetPositionAndRotation(pose.position, pose.rotation);
		}
	}

	public static class StringUtils
	{
		/// <summary>"Offline_Connected" gives "Offline Connected", "InMatch" "In Match".</summary>
		public static string Titelize(string text) => Regex.Replace(text.Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");

		public static string Pluralise(string word, int count) => count == 1 ? word : word + "s";
	}

	public static class FontStyles
	{
		public static readonly GUIStyle LeftAligned = new GUIStyle();
		public static GUIStyle WithFontSize(GUIStyle style, int size) => new GUIStyle(style) { fontSize = size };
	}

	public static class Runtime
	{
		public static bool IsEditor => Application.isEditor;
	}

	public enum ModifierKey { None }

	public static class Keyboard
	{
		public static bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
		public static bool GetCombinationDown(ModifierKey modifier, KeyCode key) => GetKeyDown(key);
	}

	public static class Mouse
	{
		public enum Button { Left }
		public static bool GetButtonUp(Button button) => Input.GetMouseButtonUp((int)button);
	}

	[Serializable]
	public struct FloatRange
	{
		public float Min, Max;
		public float ChooseRandom() => Random.Range(Min, Max);
	}

	/// <summary>Seeds UnityEngine.Random and puts the previous state back on Dispose.</summary>
	public sealed class TemporaryRandomSeed : IDisposable
	{
		readonly Random.State _previous = Random.state;
		public TemporaryRandomSeed(int seed) => Random.InitState(seed);
		public void Dispose() => Random.state = _previous;
	}
}
