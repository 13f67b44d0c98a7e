// Stand-in for the Unity player itself: the host's API for frames, scenes, input and contacts, and the world it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {

		public static Action<string> sceneSetup;
		public static Action physics;
		public static Action<string> heard;
		public static Vector3 acceleration;
		public static readonly List<Exception> errors = new List<Exception>();

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Component> comps = new List<Component>();
		internal static int frame, mouseFrame = -1;
		internal static Vector3 mouse;
		internal static bool mouseDown;
		internal static Touch[] touches = new Touch[0];
		internal static Dictionary<KeyCode, int> keyFrames = new Dictionary<KeyCode, int>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static List<Object> doomed = new List<Object>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static Dictionary<string, Type> types = new Dictionary<string, Type>();
		static List<string> levels = new List<string>();
		static bool inFrame, loading;
		static string pending;

		public static void Reset(string persistentDataPath) {
			foreach (GameObject g in objects) {
				g.dead = true;
				foreach (Component c in g.comps) c.dead = true;
			}
			objects.Clear();
			comps.Clear();
			doomed.Clear();
			errors.Clear();
			Resources.cache.Clear();
			pending = null;
			inFrame = loading = false;
			frame = 0;
			mouseFrame = -1;
			mouse = acceleration = Vector3.zero;
			mouseDown = false;
			touches = new Touch[0];
			keys.Clear();
			keyFrames.Clear();
			LayerMask.Reset();
			Application.persistentDataPath = persistentDataPath;
			Application.loadedLevelName = "";
			PlayerPrefs.Load();
		}

		public static GameObject CreateSceneObject(string name, params Type[] components) {
			GameObject g = new GameObject(name, null, true, false);
			foreach (Type t in components) g.AddComponent(t);
			return g;
		}

		/// <summary>
		/// Unity runs FixedUpdate zero or more times per frame at the fixed timestep; here each
		/// Frame calls FixedUpdate exactly once, then the physics hook, then Update and LateUpdate.
		/// Run counts 60 frames per second, so 0.5 seconds is ceil(30 - 0.001) = 30 frames.
		/// </summary>
		public static void Frame() {
			inFrame = true;
			Starts();
			All("FixedUpdate", null);
			if (physics != null) physics();
			Starts();
			All("Update", null);
			All("LateUpdate", null);
			while (doomed.Count > 0) {
				Object o = doomed[0];
				doomed.RemoveAt(0);
				Kill(o);
			}
			inFrame = false;
			if (pending != null) LoadLevel(null);
			touches = touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled).Select(t => { t.phase = TouchPhase.Stationary; return t; }).ToArray();
			frame++;
		}

		public static void Run(float seconds) {
			int end = frame + (int)Math.Ceiling(seconds * 60 - 0.001);
			while (frame < end) Frame();
		}

		public static void Collide(GameObject a, GameObject b, string phase) {
			Collision ab = new Collision(a, b), ba = new Collision(b, a);
			Deliver(a, "OnCollision" + phase, ab);
			Deliver(b, "OnCollision" + phase, ba);
		}

		public static void Trigger(GameObject a, GameObject b, string phase) {
			Collider ca = a.GetComponent<Collider>(), cb = b.GetComponent<Collider>();
			Deliver(a, "OnTrigger" + phase, cb);
			Deliver(b, "OnTrigger" + phase, ca);
		}

		public static void Pause(bool paused) { All("OnApplicationPause", paused, false); }

		public static void Focus(bool focused) { All("OnApplicationFocus", focused, false); }

		public static void SetMouse(Vector3 position, bool down) {
			mouse = position;
			if (down == mouseDown) return;
			mouseDown = down;
			mouseFrame = frame;
		}

		public static void SetTouches(params Touch[] touches) { Engine.touches = touches; }

		public static void SetKey(KeyCode key, bool down) {
			if (down == keys.Contains(key)) return;
			if (down) keys.Add(key);
			else keys.Remove(key);
			keyFrames[key] = frame;
		}

		public static IEnumerable<GameObject> Objects() { return objects.ToArray(); }

		internal static void LoadLevel(string name) {
			if (name != null) pending = name;
			if (inFrame || loading) return;
			loading = true;
			while (pending != null) {
				name = pending;
				pending = null;
				foreach (GameObject g in objects.ToArray()) if (g.transform.p == null && !g.kept) Kill(g);
				Component[] kept = comps.ToArray();
				if (!levels.Contains(name)) levels.Add(name);
				Application.loadedLevelName = name;
				if (sceneSetup != null) sceneSetup(name);
				// The argument is the name's position in the order scenes were first loaded here,
				// not the build index that Unity passes.
				foreach (Component c in kept) if (c.live) Call(c, "OnLevelWasLoaded", levels.IndexOf(name));
			}
			loading = false;
		}

		internal static GameObject Find(string path) {
			string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
			// Unity's GameObject.Find returns null when no active object matches. This falls back
			// to an inactive object of that name, and then creates a new lenient object, so the
			// first path segment never yields null.
			GameObject g = objects.FirstOrDefault(o => o.name == parts[0] && o.activeInHierarchy) ?? objects.FirstOrDefault(o => o.name == parts[0]) ?? new GameObject(parts[0], null, true, false);
			if (parts.Length == 1) return g;
			Transform t = g.transform.Find(parts[1]);
			return t == null ? null : t.go;
		}

		internal static GameObject Prefab(string[] recipe) {
			GameObject g = new GameObject("", null, false, true);
			g.recipe = recipe;
			return g;
		}

		internal static GameObject Copy(GameObject g, Transform parent) {
			GameObject n = new GameObject(g.name + (parent == null ? "(Clone)" : ""), parent, g.lenient || g.asset, false);
			n.self = g.self;
			n.layer = g.layer;
			n.tag = g.tag;
			n.recipe = g.recipe;
			Transform t = n.transform;
			t.localPosition = g.transform.localPosition;
			t.localRotation = g.transform.localRotation;
			t.localScale = g.transform.localScale;
			if (g.recipe != null) {
				foreach (string line in g.recipe) {
					string s = line.Trim();
					string[] w = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					int slash = w.Length > 0 ? w[0].LastIndexOf('/') : -1;
					Type type = s.Length == 0 || s.StartsWith("layer ") ? null : TypeNamed(w[0].Substring(slash + 1));
					if (s.StartsWith("layer ")) n.layer = LayerMask.NameToLayer(s.Substring(6).Trim());
					else if (type != null) {
						Component c = (slash < 0 ? n : n.transform.Find(w[0].Substring(0, slash)).go).AddComponent(type);
						for (int i = 1; i + 1 < w.Length; i += 2) {
							float[] v = w[i + 1].Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
							type.GetField(w[i]).SetValue(c, new Vector3(v[0], v[1], v[2]));
						}
					}
					else if (s.Length > 0) Debug.LogError("Prefab " + g.name + ": no component type " + s);
				}
				return n;
			}
			// Only component types are copied, not their field values, so the clone's components
			// start from their defaults, unlike Unity, which copies serialized fields.
			foreach (Component c in g.comps) if (!(c is Transform)) n.AddComponent(c.GetType());
			foreach (Transform k in g.transform.kids.ToArray()) Copy(k.go, t);
			return n;
		}

		static Type TypeNamed(string name) {
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			try { Assembly.Load("Assembly-CSharp"); } catch (Exception) {}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				try {
					t = t ?? a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
				} catch (ReflectionTypeLoadException) {}
			}
			if (t != null) types[name] = t;
			return t;
		}

		internal static Object Blank(Type t, string name) {
			Object a = t == typeof(GameObject) ? Prefab(new string[0]) : typeof(Texture).IsAssignableFrom(t) && t.IsAssignableFrom(typeof(Texture2D)) ? new Texture2D(1, 1) : t.IsAbstract ? null : (Object)Activator.CreateInstance(t, true);
			if (a != null) a.name = name;
			return a;
		}

		internal static void Added(Component c) {
			comps.Add(c);
			if (c.go.lenient && c is MonoBehaviour && c.GetType().Assembly != typeof(Engine).Assembly) Fill(c);
			Wake(c);
		}

		static void Fill(Component c) {
			GameObject g = c.go;
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				Type t = f.FieldType;
				if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.GetValue(c) != null) continue;
				object v = null;
				// Unity leaves unassigned object references null. On lenient objects this fills
				// them with a matching component from the object or one of its parents, else from
				// the child named after the field.
				if (typeof(Component).IsAssignableFrom(t)) {
					for (Transform p = g.transform; p != null && v == null; p = p.p) v = p.go.Has(t);
					v = v ?? g.transform.Find(f.Name).go.GetComponent(t);
				}
				else if (t == typeof(GameObject)) v = g.transform.Find(f.Name).go;
				else if (typeof(Object).IsAssignableFrom(t)) v = Blank(t, f.Name);
				else if (t == typeof(string)) v = "";
				else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsDefined(typeof(SerializableAttribute), false) && t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null
					&& (t.Assembly != typeof(object).Assembly || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) v = Activator.CreateInstance(t);
				if (v != null) f.SetValue(c, v);
			}
		}

		internal static void Refresh(GameObject g) {
			if (g.asset || g.dead) return;
			foreach (Component c in g.comps.ToArray()) Wake(c);
			foreach (Transform k in g.transform.kids.ToArray()) Refresh(k.go);
		}

		internal static void Wake(Component c) {
			GameObject g = c.go;
			if (c.dead || g.asset) return;
			if (!c.awoken && g.activeInHierarchy) {
				c.awoken = true;
				Call(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			bool on = c.awoken && !c.dead && g.activeInHierarchy && (b == null || b.enabled);
			if (on == c.live) return;
			c.live = on;
			Call(c, on ? "OnEnable" : "OnDisable");
		}

		internal static void Doom(Object o) {
			if (o != null && !doomed.Contains(o)) doomed.Add(o);
		}

		internal static void Kill(Object o) {
			if (o == null) return;
			GameObject g = o as GameObject;
			Component c = o as Component;
			// Destroying a Transform is silently ignored here; Unity logs an error instead.
			if (c is Transform) return;
			List<Component> all = new List<Component>();
			if (g != null) Tree(g, all);
			else if (c != null) all.Add(c);
			foreach (Component k in all) if (k.live) {
				k.live = false;
				Call(k, "OnDisable");
			}
			foreach (Component k in all) if (k.awoken) {
				k.awoken = false;
				Call(k, "OnDestroy");
			}
			foreach (Component k in all) {
				k.dead = true;
				if (g != null) k.go.dead = true;
				else k.go.comps.Remove(k);
			}
			if (g != null && g.transform.p != null) g.transform.p.kids.Remove(g.transform);
			o.dead = true;
			objects.RemoveAll(x => x.dead);
			comps.RemoveAll(x => x.dead);
		}

		static void Tree(GameObject g, List<Component> into) {
			into.AddRange(g.comps);
			foreach (Transform k in g.transform.kids) Tree(k.go, into);
		}

		static void Starts() {
			foreach (Component c in comps.ToArray()) if (c.live && !c.started) {
				c.started = true;
				Call(c, "Start");
			}
		}

		static void All(string message, object arg, bool started = true) {
			foreach (Component c in comps.ToArray()) if (c.live && (c.started || !started)) Call(c, message, arg);
		}

		static void Deliver(GameObject g, string message, object arg) {
			foreach (Component c in g.comps.ToArray()) if (c.live) Call(c, message, arg);
		}

		internal static bool Call(Component c, string name, object arg = null) {
			Type type = c.GetType();
			MethodInfo m;
			if (!methods.TryGetValue((type, name), out m)) {
				for (Type b = type; m == null && b != typeof(Component); b = b.BaseType)
					m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				methods[(type, name)] = m;
			}
			if (m == null) return false;
			try {
				m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
			} catch (Exception e) {
				Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
			}
			return true;
		}
	}

}
