// Stand-in for the Unity engine (UnityEngine): objects, components and services for the game's
// scripts, headless. Not Unity's code: a plain replacement written from what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		/// <summary>As in Unity, a destroyed object reads as null.</summary>
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			Engine.Clone(original as GameObject, position, rotation, null) as T;

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy(Object obj) { Engine.Destroy(obj); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;

		public string tag = "Untagged";
		public Transform transform { get; }

		/// <summary>A new object in the scene; a RectTransform among the types replaces its Transform.</summary>
		public GameObject(string name, params Type[] types)
			: this(name, types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform())
		{
			foreach (Type t in types.Where(t => t != typeof(RectTransform)))
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, Transform t)
		{
			this.name = name;
			transform = (Transform)Attach(t);
			Engine.live.Add(this);
		}

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
		/// scripts.
		/// </summary>
		public void SetActive(bool value) { active = value; }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t) => Attach((Component)Activator.CreateInstance(t, true));

		public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		/// <summary>
		/// Inactive children are searched too here, while Unity by default skips components on
		/// inactive objects.
		/// </summary>
		public T GetComponentInChildren<T>() =>
			GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

		/// <summary>An active object by its path from a root, "/a/b".</summary>
		public static GameObject Find(string path)
		{
			// A name with no slash matches only a root object here; Unity's Find searches the
			// whole scene for such a name.
			string[] parts = path.TrimStart('/').Split('/', 2);
			foreach (GameObject root in Engine.live.Where(g => g.transform.parent == null && g.name == parts[0]))
			{
				Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Engine.live.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public Component GetComponent(Type t) => gameObject.GetComponent(t);
		public T GetComponent<T>() => gameObject.GetComponent<T>();

		/// <summary>An engine component copies its state into a clone.</summary>
		internal virtual Component Copy() => (Component)MemberwiseClone();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName, object value = null) =>
			StartCoroutine((IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, value == null ? null : new[] { value }));
		public void StopCoroutine(Coroutine routine) { routine.stopped = true; }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal double resumeAt;
		internal bool stopped;
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public enum Space { World }

	/// <summary>World position is the parent's world position plus the parent's scale times the local one;
	/// rotation is kept but moves nothing.</summary>
	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion rotation { get; set; }

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
			set
			{
				Vector3 d = parent == null ? value : value - parent.position, s = parent == null ? Vector3.one : parent.lossyScale;
				localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			}
		}

		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 world = position;
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = world;
			}
		}

		/// <summary>A child by its path "a/b", active or not.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public void Translate(Vector3 translation, Space relativeTo) { position += translation; }
		public void Rotate(Vector3 eulers) { rotation = Quaternion.Euler(rotation.eulerAngles.x + eulers.x, rotation.eulerAngles.y + eulers.y, rotation.eulerAngles.z + eulers.z); }

		internal override Component Copy()
		{
			Transform t = (Transform)base.Copy();
			t.children = new List<Transform>();
			t.parent = null;
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		/// <summary>
		/// Here rect is only sizeDelta; in Unity it depends on the anchors as well and equals
		/// sizeDelta only when they meet.
		/// </summary>
		public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
	}

	public class Texture : Object
	{
	}

	public class Material : Object
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();

		public void SetTexture(string property, Texture texture) { properties[property] = texture; }
		public void SetTextureScale(string property, Vector2 scale) { properties[property + "_ST"] = scale; }
		public Texture GetTexture(string property) => properties.GetValueOrDefault(property) as Texture;
		public Vector2 GetTextureScale(string property) => (Vector2)properties.GetValueOrDefault(property + "_ST", new Vector2(1, 1));

		internal Material Copy()
		{
			Material m = (Material)MemberwiseClone();
			m.properties = new Dictionary<string, object>(properties);
			return m;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName;
		public Material[] materials = { new Material() };
		/// <summary>Stand-in only: the size of the mesh drawn, which gives the bounds.</summary>
		public Vector3 meshSize;

		public Bounds bounds => new Bounds(transform.position, Vector3.Scale(meshSize, transform.lossyScale));

		internal override Component Copy()
		{
			Renderer r = (Renderer)base.Copy();
			r.materials = materials.Select(m => m.Copy()).ToArray();
			return r;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	/// <summary>Every collider is a trigger; overlapping bounds make the trigger events.</summary>
	public class Collider : Component
	{
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.position + Vector3.Scale(center, transform.lossyScale), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	/// <summary>Looks straight down: world x and z map onto the screen around the camera.</summary>
	public class Camera : Behaviour
	{
		const float PixelsPerUnit = 10f, ScreenWidth = 1280f, ScreenHeight = 720f;

		/// <summary>
		/// The Camera's enabled flag is not checked here; Unity returns only an enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 eye = transform.position;
			return new Vector3((p.x - eye.x) * PixelsPerUnit + ScreenWidth / 2, (p.z - eye.z) * PixelsPerUnit + ScreenHeight / 2, eye.y - p.y);
		}
	}

	public class AudioClip : Object
	{
	}

	/// <summary>There is no sound device: what is played is written down for the host's screen.</summary>
	public class AudioSource : Behaviour
	{
		public static readonly List<string> played = new List<string>();

		/// <summary>
		/// volumeScale is ignored here; Unity scales the clip's volume by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { played.Add(clip.name); }
	}

	/// <summary>Nothing is drawn: the modules are the system's settings as plain values.</summary>
	public class ParticleSystem : Component
	{
		float startSpeed, rateOverTime, radius;
		MinMaxCurve startSize;
		int maxParticles;
		bool emitting = true;

		public bool isPlaying { get; private set; }
		/// <summary>
		/// Only this system's flag is set here, and nothing clears it; Unity's Play also starts
		/// child systems, and isPlaying ends when a non-looping system finishes.
		/// </summary>
		public void Play() { isPlaying = true; }

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		public struct MinMaxCurve
		{
			public float constantMin, constantMax;
		}

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public float startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
			public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
			public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get => ps.emitting; set => ps.emitting = value; }
			public float rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem ps;
			internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
			public float radius { get => ps.radius; set => ps.radius = value; }
		}
	}

	/// <summary>The assets the host registers by name: prefabs and textures.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		/// <summary>Stand-in only: registers an asset; a prefab leaves the scene and never runs itself.</summary>
		public static void Add(string path, Object asset)
		{
			assets[path] = asset;
			if (asset is GameObject prefab)
			{
				Engine.Detach(prefab);
			}
		}

		public static Object Load(string path) => assets.GetValueOrDefault(path);
		public static T Load<T>(string path) where T : Object => Load(path) as T;
	}

	/// <summary>Kept in a text file, one "key TAB value" a line, written on every change.</summary>
	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, string> values = new Dictionary<string, string>();

		/// <summary>Stand-in only: the file the host names.</summary>
		public static string path
		{
			get => file;
			set
			{
				file = value;
				values = File.Exists(file) ? File.ReadLines(file).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
			}
		}

		/// <summary>
		/// A key stored by SetString with text that is not a number makes int.Parse throw here;
		/// Unity keeps ints and strings apart and gives the default.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static string GetString(string key, string defaultValue = "") => values.GetValueOrDefault(key, defaultValue);
		public static void SetString(string key, string value)
		{
			values[key] = value;
			if (file != null)
			{
				File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value));
			}
		}
	}

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>The Photon stand-in's server runs in this process, so it is always reachable.</summary>
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	/// <summary>Stand-in for the leaderboard service: it writes the score down and answers success.</summary>
	public static class Social
	{
		public static readonly List<string> reported = new List<string>();

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			reported.Add(board + " " + score);
			callback(true);
		}
	}
}
