// Stand-in for the Unity engine (UnityEngine), which cannot run here: the plain objects, components and
// maths that the game's scripts call, on one in-process scene. Engine (at the end) is this stand-in's own
// loop that the host program drives: frames, coroutines, destroys and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object
		{
			// Only a GameObject can be cloned here: passing a component throws
			// InvalidCastException, whereas Unity clones that component's GameObject and returns
			// the copy's component.
			return (T)(Object)Engine.Clone((GameObject)(Object)original, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject copy = Engine.Clone((GameObject)(Object)original, null);
			// The rotation argument is ignored, whereas Unity applies it to the copy.
			copy.transform.position = position;
			return (T)(Object)copy;
		}

		public static void Destroy(Object obj) { Engine.destroys.Add(obj); }

		public static void DontDestroyOnLoad(Object obj)
		{
			Transform t = obj is Component ? ((Component)obj).transform : ((GameObject)obj).transform;
			while (t.parent != null)
				t = t.parent;
			t.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Component
		{
			return Engine.Components<T>().FirstOrDefault();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component { return gameObject.GetComponentInChildren<T>(includeInactive); }
		internal Component CloneTo(GameObject owner)
		{
			Component c = (Component)MemberwiseClone();
			c.gameObject = owner;
			return c;
		}
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Engine.Step(c);
			if (!c.done)
				Engine.coroutines.Add(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}
	}

	public class YieldInstruction { }

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal int steppedFrame;
		internal bool done;
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, keep;
		public bool activeSelf { get { return active; } }
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Engine.all.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only the flag changes; OnEnable and OnDisable are not called, unlike in Unity.
		/// </summary>
		public void SetActive(bool value) { active = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
		{
			if (!includeInactive && !activeInHierarchy)
				return null;
			T c = GetComponent<T>();
			for (int i = 0; c == null && i < transform.childCount; i++)
				c = transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
			return c;
		}

		/// <summary>Finds an active scene object by name, or by a path from a root object ("Canvas/Avatar").</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Split(new[] { '/' }, 2);
			if (parts.Length == 1)
				return Engine.Active().FirstOrDefault(go => go.name == name);
			GameObject root = Engine.Active().FirstOrDefault(go => go.transform.parent == null && go.name == parts[0]);
			Transform t = root == null ? null : root.transform.Find(parts[1]);
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}

		public static GameObject FindWithTag(string tag) { return Engine.Active().FirstOrDefault(go => go.tag == tag); }
	}

	public class Transform : Component
	{
		Vector3 local;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 eulerAngles;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 localPosition { get { return local; } set { local = value; } }

		public Vector3 position
		{
			// World position is the parent's position plus the local offset; unlike in Unity, the
			// parent's rotation and scale are not applied.
			get { return parentTransform == null ? local : parentTransform.position + local; }
			set { local = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		/// <summary>With worldPositionStays the world position and scale are kept, else the local ones.</summary>
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position, scale = WorldScale(this);
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
			if (!worldPositionStays)
				return;
			position = world;
			Vector3 p = WorldScale(newParent);
			localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
		}

		static Vector3 WorldScale(Transform t)
		{
			if (t == null)
				return new Vector3(1, 1, 1);
			Vector3 p = WorldScale(t.parentTransform);
			return new Vector3(p.x * t.localScale.x, p.y * t.localScale.y, p.z * t.localScale.z);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		/// <summary>Finds a child, active or not, by name or by a path of names ("GameOver/Title").</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

		public void Rotate(Vector3 angles) { eulerAngles = eulerAngles + angles; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
	}

	public struct Quaternion
	{
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
	}

	public class Collider : Component { }

	/// <summary>A box of the given size around its transform's position.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 size = new Vector3(1, 1, 1);
	}

	/// <summary>Looks straight down: a screen point (x, y) is the board-plane point (x, z).</summary>
	public class Camera : Behaviour
	{
		public Ray ScreenPointToRay(Vector3 pos) { return new Ray(new Vector3(pos.x, 100, pos.y), new Vector3(0, -1, 0)); }
	}

	public static class Physics
	{
		/// <summary>Hits the first active box collider under the ray's origin.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			// The ray's direction is ignored, and only box colliders are tested in scene order.
			// The first one found is returned, where Unity returns the nearest hit over all
			// collider types.
			foreach (BoxCollider box in Engine.Components<BoxCollider>())
			{
				Vector3 c = box.transform.position;
				if (Math.Abs(ray.origin.x - c.x) <= box.size.x / 2 && Math.Abs(ray.origin.z - c.z) <= box.size.z / 2)
				{
					hit.collider = box;
					hit.point = new Vector3(ray.origin.x, c.y + box.size.y / 2, ray.origin.z);
					return true;
				}
			}
			return false;
		}
	}

	public static class Input
	{
		internal static bool clicked;
		public static Vector3 mousePosition;
		public static bool GetMouseButtonDown(int button) { return button == 0 && clicked; }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		/// <summary>
		/// This is always the fixed step, where Unity gives the measured time of the last frame.
		/// </summary>
		public static float deltaTime { get { return Engine.FrameStep; } }
	}

	/// <summary>Integer preferences kept in PlayerPrefs.txt beside the program, loaded on first use.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, int> prefs;
		static string FilePath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayerPrefs.txt"); } }

		static Dictionary<string, int> Prefs()
		{
			if (prefs == null)
			{
				prefs = new Dictionary<string, int>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] kv = line.Split('=');
						prefs[kv[0]] = int.Parse(kv[1]);
					}
			}
			return prefs;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Prefs().TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { Prefs()[key] = value; }

		public static void Save() { File.WriteAllLines(FilePath, Prefs().Select(kv => kv.Key + "=" + kv.Value)); }
	}

	public static class Application
	{
		public static string streamingAssetsPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); } }
		public static void LoadLevel(string name) { Engine.LoadScene(name); }
		public static void OpenURL(string url) { Engine.Output("open url: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Output("log: " + message); }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Parsing goes through Newtonsoft, which also fills properties and private setters that
		/// Unity's JsonUtility leaves untouched.
		/// </summary>
		public static T FromJson<T>(string json) { return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json); }
	}

	public class Sprite : Object { }

	public class AudioClip : Object { }

	/// <summary>Plays nothing: prints the clip's name.</summary>
	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip audio) { Engine.Output("sound: " + audio.name); }
	}

	public class Canvas : Behaviour
	{
		/// <summary>
		/// The empty body recomputes no layout, unlike Unity.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}

	/// <summary>
	/// The stand-in's own loop, driven by the host program: each Frame gives Awake to the components of
	/// active objects (all before any Start), Start once before their first Update, Update, then resumes
	/// coroutines, carries out destroys, and last loads a requested scene with the builder the host
	/// registered for it. Time advances FrameStep a frame, without sleeping.
	/// </summary>
	public static class Engine
	{
		public const float FrameStep = 0.02f;
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroys = new List<Object>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static string pendingScene;
		static int frame;

		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static string SceneName { get; private set; }
		public static Action<string> Output = Console.WriteLine;
		/// <summary>Called at the start of each frame, before the scripts (the network stand-in's delivery).</summary>
		public static event Action BeforeUpdate;

		public static IEnumerable<GameObject> Active() { return all.Where(go => go.activeInHierarchy).ToList(); }

		/// <summary>Coroutines that are still waiting.</summary>
		public static int Waiting { get { return coroutines.Count(c => !c.done); } }

		/// <summary>Takes a built object out of the scene, to serve as a prefab.</summary>
		public static GameObject Prefab(GameObject go)
		{
			all.Remove(go);
			foreach (Transform child in go.transform.children)
				Prefab(child.gameObject);
			return go;
		}

		/// <summary>Presses the mouse for the next frame at a screen point.</summary>
		public static void Click(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			Input.clicked = true;
		}

		public static void LoadScene(string name) { pendingScene = name; }

		/// <summary>Empties the scene and the clock, as at program start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in all.ToList())
				Remove(go);
			coroutines.Clear();
			destroys.Clear();
			pendingScene = null;
			SceneName = null;
			Time.time = 0;
			Input.clicked = false;
		}

		internal static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
			copy.tag = original.tag;
			copy.active = original.active;
			Transform t = copy.transform, o = original.transform;
			t.SetParent(parent);
			t.localPosition = o.localPosition;
			t.eulerAngles = o.eulerAngles;
			t.localScale = o.localScale;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				Component cc = c.CloneTo(copy);
				if (cc is MonoBehaviour)
					((MonoBehaviour)cc).awoken = ((MonoBehaviour)cc).started = false;
				copy.components.Add(cc);
			}
			foreach (Transform child in o.children)
				Clone(child.gameObject, t);
			return copy;
		}

		static void Call(MonoBehaviour b, string method)
		{
			string key = b.GetType().FullName + "." + method;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type type = b.GetType(); m == null && type != typeof(MonoBehaviour); type = type.BaseType)
					m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			if (m == null)
				return;
			try { m.Invoke(b, null); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}

		internal static void Step(Coroutine c)
		{
			c.steppedFrame = frame;
			if (!c.routine.MoveNext())
			{
				c.done = true;
				return;
			}
			// A yielded Coroutine, like any value other than WaitForSeconds, only waits one frame
			// here, whereas Unity waits for that coroutine to finish.
			WaitForSeconds wait = c.routine.Current as WaitForSeconds;
			c.resumeAt = wait == null ? 0 : Time.time + wait.seconds;
		}

		/// <summary>The components of type T on active objects.</summary>
		internal static List<T> Components<T>() where T : Component
		{
			return Active().SelectMany(go => go.components).OfType<T>().ToList();
		}

		public static void Frame()
		{
			frame++;
			Time.time += FrameStep;
			if (BeforeUpdate != null)
				BeforeUpdate();
			// Awake runs at the next Frame, not during Instantiate or AddComponent as in Unity.
			foreach (MonoBehaviour b in Components<MonoBehaviour>().Where(b => !b.awoken))
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			List<MonoBehaviour> behaviours = Components<MonoBehaviour>();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started && !b.destroyed))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in behaviours.Where(b => !b.destroyed))
				Call(b, "Update");
			Input.clicked = false;
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
					c.done = true;
				if (!c.done && c.steppedFrame < frame && Time.time >= c.resumeAt - 1e-4f)
					Step(c);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (Object obj in destroys.ToList())
			{
				if (obj is GameObject)
					Remove((GameObject)obj);
				else if (obj is Component && !obj.destroyed)
					RemoveComponent((Component)obj);
			}
			destroys.Clear();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				foreach (GameObject go in all.Where(go => go.transform.parent == null && !go.keep).ToList())
					Remove(go);
				coroutines.RemoveAll(c => c.owner.destroyed);
				SceneName = scene;
				Action build;
				if (Scenes.TryGetValue(scene, out build))
					build();
			}
		}

		static void RemoveComponent(Component c)
		{
			c.destroyed = true;
			c.gameObject.components.Remove(c);
			if (c is MonoBehaviour && ((MonoBehaviour)c).awoken)
				Call((MonoBehaviour)c, "OnDestroy");
		}

		static void Remove(GameObject go)
		{
			if (go.destroyed)
				return;
			go.destroyed = true;
			foreach (Transform child in go.transform.children.ToList())
				Remove(child.gameObject);
			foreach (Component c in go.components.ToList())
				RemoveComponent(c);
			if (go.transform.parent != null)
				go.transform.parent.children.Remove(go.transform);
			all.Remove(go);
		}
	}
}
