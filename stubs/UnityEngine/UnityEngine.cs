// Stand-in for the Unity engine, which cannot run here: only the members that the game calls, each doing
// its plain work. PlayerLoop and Resources.Add are the host's side: it registers the assets and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal virtual bool Gone { get { return false; } }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.Gone, bNull = ReferenceEquals(b, null) || b.Gone;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		/// <summary>
		/// Unlike Unity, which clones the whole hierarchy, this stub copies no children and no
		/// rotation: only the layer, active flag, position, scale and a shallow copy of each
		/// component other than the Transform.
		/// </summary>
		public static Object Instantiate(Object original) {
			var source = (GameObject)original;
			var copy = new GameObject(source.name + "(Clone)") { layer = source.layer, activeSelf = source.activeSelf };
			copy.transform.position = source.transform.position;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.components)
				if (!(component is Transform)) copy.components.Add(component.CopyTo(copy));
			return copy;
		}

		/// <summary>
		/// The rotation argument is ignored here; Unity applies it to the copy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var copy = (GameObject)Instantiate(original);
			copy.transform.position = position;
			return copy;
		}

		// Takes a GameObject (for a component, its GameObject) and the objects parented under it out of the scene.
		public static void Destroy(Object target) {
			// Unlike Unity, which removes only a destroyed component and destroys at the end of
			// the frame, this stub removes the component's whole GameObject at once.
			var gone = target as GameObject ?? ((Component)target).gameObject;
			gone.destroyed = true;
			GameObject.scene.Remove(gone);
			foreach (var child in GameObject.scene.ToArray())
				if (ReferenceEquals(child.transform.parent, gone.transform)) Destroy(child);
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool destroyed, activeSelf = true;
		internal override bool Gone { get { return destroyed; } }
		public int layer;
		public Transform transform;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}

		public static GameObject Find(string name) { return scene.Find(o => o.name == name && o.activeInHierarchy); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.Find(type.IsInstanceOfType); }
		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
		/// <summary>
		/// No OnEnable or OnDisable is called here, unlike Unity.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		internal override bool Gone { get { return gameObject.destroyed; } }
		public Transform transform { get { return gameObject.transform; } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		internal Component CopyTo(GameObject owner) {
			var copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class Transform : Component {
		public Vector3 position, eulerAngles, localScale = Vector3.one;
		/// <summary>
		/// A child's position here does not follow its parent's, unlike in Unity; parent only
		/// counts in activeInHierarchy and Destroy.
		/// </summary>
		public Transform parent;
	}

	public class MonoBehaviour : Component {
		// Runs the routine at once up to its first yield; the frames resume it.
		public Coroutine StartCoroutine(IEnumerator routine) {
			var coroutine = new Coroutine { owner = this, routine = routine, frame = PlayerLoop.frame };
			coroutine.Step();
			if (!coroutine.done) PlayerLoop.coroutines.Add(coroutine);
			return coroutine;
		}
		public void InvokeRepeating(string method, float delay, float rate) {
			PlayerLoop.invokes.Add(new Repeat { owner = this, method = method, next = Time.time + delay, rate = rate });
		}
		public void CancelInvoke(string method) { PlayerLoop.invokes.RemoveAll(r => r.owner == this && r.method == method); }
		public bool IsInvoking(string method) { return PlayerLoop.invokes.Exists(r => r.owner == this && r.method == method); }
		internal void Call(string method) {
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int frame;
		object waitFor;

		// `yield return null` waits one frame; `yield return StartCoroutine(..)` waits until that routine ends.
		internal void Step() {
			if (waitFor is Coroutine inner && !inner.done) return;
			if (routine.MoveNext()) waitFor = routine.Current; else done = true;
		}
	}

	class Repeat {
		internal MonoBehaviour owner;
		internal string method;
		internal float next, rate;
	}

	// Each frame: Awake once, Start before the first Update, then Update, coroutines, due invokes, LateUpdate.
	public static class PlayerLoop {
		internal static int frame;
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Repeat> invokes = new List<Repeat>();
		static HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();

		public static void Reset() {
			GameObject.scene.Clear();
			Resources.assets.Clear();
			coroutines.Clear();
			invokes.Clear();
			awoken.Clear();
			started.Clear();
			Time.time = frame = 0;
			Input.touches = new Touch[0];
			PlayerPrefs.values = null;
		}

		public static void Frame() {
			frame++;
			Time.time += Time.deltaTime;
			var live = GameObject.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
			// Awake waits here for the next frame in which an object is active; Unity calls it as
			// soon as an active object is created or instantiated.
			foreach (var behaviour in live) if (awoken.Add(behaviour)) behaviour.Call("Awake");
			foreach (var behaviour in live) if (started.Add(behaviour)) behaviour.Call("Start");
			foreach (var behaviour in live) if (behaviour != null) behaviour.Call("Update");
			// A coroutine of an inactive object is only skipped here and resumes later; Unity
			// stops it when the object is deactivated.
			foreach (var coroutine in coroutines.ToArray())
				if (coroutine.frame != frame && coroutine.owner != null && coroutine.owner.gameObject.activeInHierarchy) coroutine.Step();
			coroutines.RemoveAll(c => c.done || c.owner == null);
			foreach (var repeat in invokes.ToArray())
				while (invokes.Contains(repeat) && Time.time >= repeat.next) {
					repeat.next += repeat.rate;
					repeat.owner.Call(repeat.method);
				}
			foreach (var behaviour in live) if (behaviour != null) behaviour.Call("LateUpdate");
		}
	}

	public static class Time {
		/// <summary>
		/// Fixed at 1/30 s here; in Unity deltaTime is measured each frame.
		/// </summary>
		public static float deltaTime = 1f / 30;
		public static float time;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input {
		public static Touch[] touches = new Touch[0];
		public static Vector3 mousePosition;
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp(t, 0, 1);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}
		public static float Distance(Vector3 a, Vector3 b) {
			float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
			return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}
	}

	public struct Quaternion {
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit {
		public Transform transform;
		public float distance;
	}

	// An orthographic view along +z: a fixed number of screen pixels to a world unit.
	public class Camera : Component {
		public const float PixelsPerUnit = 64;
		public float far = 1000;
		public Ray ScreenPointToRay(Vector3 point) {
			Vector3 eye = transform.position;
			// Screen (0, 0) is the camera's centre here, at 64 pixels a unit; in Unity the screen
			// origin is the bottom-left corner, and the camera size and the screen set the scale.
			return new Ray(new Vector3(eye.x + point.x / PixelsPerUnit, eye.y + point.y / PixelsPerUnit, eye.z), new Vector3(0, 0, 1));
		}
		public Vector3 WorldToScreenPoint(Vector3 point) {
			Vector3 eye = transform.position;
			return new Vector3((point.x - eye.x) * PixelsPerUnit, (point.y - eye.y) * PixelsPerUnit, point.z - eye.z);
		}
	}

	public static class Physics {
		// The nearest active object on a layer in the mask whose unit square, scaled by its localScale, the ray passes through.
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) {
			hit = new RaycastHit();
			foreach (var o in GameObject.scene) {
				Vector3 at = o.transform.position, size = o.transform.localScale;
				float along = (at.z - ray.origin.z) / ray.direction.z;
				float dx = ray.origin.x + ray.direction.x * along - at.x, dy = ray.origin.y + ray.direction.y * along - at.y;
				if ((layerMask & (1 << o.layer)) != 0 && o.activeInHierarchy && along >= 0 && along <= distance
					&& Math.Abs(dx) < Math.Abs(size.x) / 2 && Math.Abs(dy) < Math.Abs(size.y) / 2
					&& (hit.transform == null || along < hit.distance)) {
					hit.transform = o.transform;
					hit.distance = along;
				}
			}
			return hit.transform != null;
		}
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
		// A hint for a renderer; there is none here.
		public void MarkDynamic() { }
	}

	public class MeshFilter : Component { public Mesh mesh; }
	public class Renderer : Component { public Material material; }
	public class Material : Object { }
	public class Texture2D : Object { }
	public class TextMesh : Component { public string text = ""; }
	public class AudioClip : Object { }

	// The sound device's stand-in: a sound is the clip's name printed.
	public class AudioSource : Component {
		public void PlayOneShot(AudioClip clip) { Console.WriteLine("sound: " + clip.name); }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}

	// Kept in a file, one "key<TAB>value" a line, so that it lasts from one start to the next.
	public static class PlayerPrefs {
		public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
		internal static Dictionary<string, string> values;

		static Dictionary<string, string> Values() {
			if (values == null) {
				values = new Dictionary<string, string>();
				if (File.Exists(path))
					foreach (var line in File.ReadAllLines(path)) values[line.Split('\t')[0]] = line.Substring(line.IndexOf('\t') + 1);
			}
			return values;
		}
		public static string GetString(string key, string defaultValue) { return Values().TryGetValue(key, out var value) ? value : defaultValue; }
		public static void SetString(string key, string value) { Values()[key] = value; }
		public static void Save() { File.WriteAllLines(path, Values().Select(v => v.Key + "\t" + v.Value)); }
	}

	// The assets that the host registers by path ("Gems/0"), outside the scene.
	public static class Resources {
		internal static List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

		public static void Add(string path, Object asset) {
			GameObject.scene.Remove(asset as GameObject);
			assets.Add(new KeyValuePair<string, Object>(path, asset));
		}
		public static Object Load(string path) { return assets.Find(a => a.Key == path).Value; }
		public static Object[] LoadAll(string folder) { return assets.Where(a => a.Key.StartsWith(folder + "/")).Select(a => a.Value).ToArray(); }
		// What nothing uses any more is freed by the garbage collector.
		public static void UnloadUnusedAssets() { GC.Collect(); }
	}
}
