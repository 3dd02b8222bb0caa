// Stand-in for Unity's immediate-mode GUI, drawn as text: each frame's OnGUI calls give lines, a
// button as [Label] and a text field as <text>; Host clicks buttons and types into fields.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public static Color color = Color.white;
	}

	public class GUIStyle
	{
		public int fontSize;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
	}

	public static class GUILayout
	{
		internal static List<string> lines = new List<string>();
		internal static string click, typed;
		static bool _horizontal, _lineOpen;

		static void Add(string text)
		{
			if (_horizontal && _lineOpen) lines[lines.Count - 1] += " " + text;
			else lines.Add(text);
			_lineOpen = true;
		}

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal() { _horizontal = true; _lineOpen = false; }
		public static void EndHorizontal() => _horizontal = false;
		public static void Space(float pixels) { }
		public static void Label(string text) => Add(text);
		public static void Label(string text, GUIStyle style) => Add(text);

		public static bool Button(string text)
		{
			Add($"[{text}]");
			if (click != text) return false;
			click = null;
			return true;
		}

		public static string TextField(string text)
		{
			if (typed != null) (text, typed) = (typed, null);
			Add($"<{text}>");
			return text;
		}
	}
}
