// Not a Unity API: the stand-in's own door through which the host program (example/) and the tests
// run frames, give input, read the GUI text, register scene builders and empty the scene. It also
// keeps the scene and runs the lifecycle (Awake, Start, FixedUpdate, Update, coroutines, LateUpdate,
// OnGUI, OnDestroy) in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> doomed = new List<Object>();
		static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame)> routines = new List<(MonoBehaviour, IEnumerator, int)>();
		static readonly Dictionary<(System.Type, string), MethodInfo> methods = new Dictionary<(System.Type, string), MethodInfo>();
		internal static string sceneToLoad;

		/// <summary>Scene builders by scene name, as the build settings would list the scenes.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

		/// <summary>What the last frame's OnGUI calls drew, a line each.</summary>
		public static string GuiText { get; private set; } = "";

		/// <summary>Raised after Empty, so that other stand-ins can drop what they keep.</summary>
		public static event Action Emptied;

		public static List<GameObject> Roots => objects.Where(o => o.transform.parent == null && !o.asset).ToList();

		/// <summary>An asset that Instantiate can copy: it is in no scene, so nothing on it runs.</summary>
		public static GameObject Prefab(string name) => new GameObject(name) { asset = true };

		public static void Press(KeyCode key, int frames = 1) => Input.pending[key] = frames;
		public static void MoveMouse(float dx, float dy) { Input.pendingMouse.x += dx; Input.pendingMouse.y += dy; }
		public static void ReleaseMouse() => Input.pendingRelease = true;
		public static void Click(string label) => GUILayout.click = label;
		public static void Type(string text) => GUILayout.typed = text;

		public static void Empty()
		{
			foreach (GameObject go in objects.ToList()) Kill(go);
			objects.Clear();
			routines.Clear();
			doomed.Clear();
			sceneToLoad = null;
			PlayerPrefs.values.Clear();
			Emptied?.Invoke();
		}

		public static void Frame()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			Input.BeginFrame();

			List<MonoBehaviour> live = Behaviours();
			foreach (MonoBehaviour b in live)
				if (!b.started && Runs(b)) { b.started = true; Call(b, "Start"); }
			Each(live, "FixedUpdate");
			Each(live, "Update");
			foreach (var r in routines.ToList())
				if (r.frame < Time.frameCount && Runs(r.owner)) Step(r);
			Each(live, "LateUpdate");

			GUILayout.lines = new List<string>();
			Each(live, "OnGUI");
			GuiText = string.Join("\n", GUILayout.lines);
			GUILayout.click = GUILayout.typed = null;
			Input.EndFrame();

			foreach (Object obj in doomed.ToList()) Kill(obj);
			doomed.Clear();
			if (sceneToLoad != null) LoadNow();
		}

		static void LoadNow()
		{
			string name = sceneToLoad;
			sceneToLoad = null;
			if (!Scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (GameObject root in Roots)
				if (!root.keep) Kill(root);
			build();
		}

		static List<MonoBehaviour> Behaviours() => objects.Where(o => o.activeInHierarchy)
			.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

		static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

		static void Each(List<MonoBehaviour> live, string message)
		{
			foreach (MonoBehaviour b in live)
				if (b.started && Runs(b)) Call(b, message);
		}

		// Lifecycle methods are found whatever their access, in the class or its bases, as Unity finds them.
		static void Call(MonoBehaviour b, string message)
		{
			System.Type type = b.GetType();
			if (!methods.TryGetValue((type, message), out MethodInfo method))
			{
				for (System.Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
				methods[(type, message)] = method;
			}
			try { method?.Invoke(b, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}

		internal static void Wake(GameObject go)
		{
			foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
				if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
		}

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator routine) =>
			Step((owner, routine, Time.frameCount), first: true);

		static void Step((MonoBehaviour owner, IEnumerator routine, int frame) r, bool first = false)
		{
			if (r.routine.Current is WaitUntil wait && !wait.predicate()) return;
			bool more;
			try { more = r.routine.MoveNext(); }
			catch (Exception e) { Debug.LogError(e); more = false; }
			if (first && more) routines.Add(r);
			else if (!first && !more) routines.Remove(r);
		}

		internal static void Doom(Object obj) => doomed.Add(obj);

		static void Kill(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform) Kill(child.gameObject);
				foreach (Component c in go.components) Kill(c);
				go.destroyed = true;
				go.transform.SetParentKeepLocal(null);
				objects.Remove(go);
				return;
			}
			if (obj is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
			obj.destroyed = true;
			routines.RemoveAll(r => r.owner == obj);
		}

		/// <summary>
		/// Copies a whole hierarchy with its components and their serialized fields, pointing references
		/// into the original at their copies, as Unity's Instantiate does. beforeAwake runs on the copy
		/// before any of its Awake calls.
		/// </summary>
		internal static Object Clone(Object original, Vector3 position, Quaternion rotation, Transform parent, Action<GameObject> beforeAwake)
		{
			GameObject source = (original as GameObject) ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
			copy.transform.SetParentKeepLocal(parent);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			beforeAwake?.Invoke(copy);
			if (copy.activeInHierarchy) Wake(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { layer = source.layer, isStatic = source.isStatic, active = source.active };
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components.Skip(1))
			{
				var component = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(component);
				map[c] = component;
			}
			foreach (Transform child in source.transform)
				CopyTree(child.gameObject, map).transform.SetParentKeepLocal(copy.transform);
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (System.Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
						f.SetValue(to, MapValue(f.GetValue(from), map));
		}

		static object MapValue(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o && map.TryGetValue(o, out Object mapped)) return mapped;
			if (value is Array array && !array.GetType().GetElementType().IsValueType)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), map), i);
				return copy;
			}
			return value;
		}
	}
}
