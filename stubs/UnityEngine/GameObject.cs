// Stand-in for UnityEngine's GameObject (headless: placeholders, scene objects and prefab instances add what is asked of them).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class GameObject : Object {

		internal List<Component> comps = new List<Component>();
		internal bool lenient, kept, asset, self = true;
		internal string[] recipe;
		Transform tr;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") {}

		public GameObject(string name) : this(name, null, false, false) {}

		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, Transform parent, bool lenient, bool asset) {
			this.name = name;
			this.lenient = lenient;
			this.asset = asset;
			bool ui = lenient && (parent != null ? parent is RectTransform || parent.name.EndsWith("Canvas") : name.EndsWith("Canvas"));
			tr = ui ? new RectTransform() : new Transform();
			tr.go = this;
			comps.Add(tr);
			if (!asset) Engine.objects.Add(this);
			if (parent != null) tr.SetParent(parent, false);
			else if (ui) {
				tr.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
				((RectTransform)tr).sizeDelta = new Vector2(Screen.width, Screen.height);
			}
		}

		public Transform transform { get { return tr; } }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return self && !asset && !dead && (tr.p == null || tr.p.go.activeInHierarchy); } }

		public void SetActive(bool value) {
			if (self == value) return;
			self = value;
			Engine.Refresh(this);
		}

		public static GameObject Find(string name) { return Engine.Find(name); }

		internal Component Has(Type t) {
			foreach (Component c in comps) if (!c.dead && t.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(Type type) {
			Component c = Has(type);
			// Unity returns null for a missing component. A lenient object instead adds one,
			// turning Collider into BoxCollider, Renderer into MeshRenderer and Graphic into
			// Image, and gives null only for other abstract types or interfaces.
			if (c != null || !lenient) return c;
			if (type == typeof(RectTransform)) return Rect();
			type = type == typeof(Collider) ? typeof(BoxCollider) : type == typeof(Renderer) ? typeof(MeshRenderer) : type == typeof(UI.Graphic) ? typeof(UI.Image) : type;
			return type.IsAbstract || type.IsInterface ? null : AddComponent(type);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>() { return comps.FindAll(c => c is T && !c.dead).ConvertAll(c => (T)(object)c).ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive || lenient);
			// On lenient objects inactive children are searched too, and when nothing matches a
			// component is added through GetComponent, where Unity would give null.
			return all.Length > 0 ? all[0] : lenient ? GetComponent<T>() : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return Collect(typeof(T), includeInactive, new List<Component>()).ConvertAll(c => (T)(object)c).ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			return Collect(type, includeInactive, new List<Component>()).ToArray();
		}

		List<Component> Collect(Type t, bool inactive, List<Component> into) {
			if (!inactive && !activeInHierarchy) return into;
			into.AddRange(comps.FindAll(c => !c.dead && t.IsInstanceOfType(c)));
			foreach (Transform k in tr.kids) k.go.Collect(t, inactive, into);
			return into;
		}

		public T GetComponentInParent<T>() {
			for (Transform t = tr; t != null; t = t.p) {
				Component c = t.go.Has(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// RequireComponent and DisallowMultipleComponent are not honoured here, so no required
		/// components are added and duplicates are allowed, unlike Unity.
		/// </summary>
		public Component AddComponent(Type componentType) {
			if (componentType == typeof(RectTransform)) return Rect();
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			comps.Add(c);
			if (!asset) Engine.Added(c);
			return c;
		}

		internal RectTransform Rect() {
			RectTransform r = tr as RectTransform;
			if (r != null) return r;
			r = new RectTransform();
			r.go = this;
			r.Take(tr);
			comps[0] = r;
			tr = r;
			return r;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool any = false;
			if (activeInHierarchy) foreach (Component c in comps.ToArray()) if (c is MonoBehaviour) any |= Engine.Call(c, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
	}

}
