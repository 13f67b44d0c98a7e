// Stand-in for UnityEngine's Object, Component, Behaviour and MonoBehaviour (headless, with Unity's fake null).
using System;
using System.Linq;

namespace UnityEngine {

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object {

		string n = "";
		internal bool dead;

		public string name {
			get { Component c = this as Component; return c != null && c.go != null ? c.go.name : n; }
			set { Component c = this as Component; if (c != null && c.go != null) c.go.name = value; else n = value; }
		}

		public static bool operator ==(Object a, Object b) {
			bool an = (object)a == null || a.dead, bn = (object)b == null || b.dead;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && dead; }

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return dead ? "null" : name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Engine.Doom(obj); }

		public static void DontDestroyOnLoad(Object target) {
			GameObject g = target as GameObject ?? ((Component)target).go;
			Transform t = g.transform;
			while (t.p != null) t = t.p;
			t.go.kept = true;
		}

		/// <summary>
		/// Unlike Unity, which clones a component's GameObject and returns the copied component,
		/// this casts the original to GameObject, so passing a component throws
		/// InvalidCastException.
		/// </summary>
		public static Object Instantiate(Object original) { return Engine.Copy((GameObject)original, null); }

		public static T Instantiate<T>(T original) where T : Object { return (T)(Object)Engine.Copy((GameObject)(Object)original, null); }

		/// <summary>
		/// Only components are searched, so FindObjectsOfType&lt;GameObject&gt;() is always empty
		/// here, while Unity returns the active GameObjects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			return Engine.comps.Where(c => c is T && c.go.activeInHierarchy).Cast<T>().ToArray();
		}
	}

	public class Component : Object {

		internal GameObject go;
		internal bool awoken, started, live;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component {

		bool on = true;

		public bool enabled {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				Engine.Wake(this);
			}
		}

		public bool isActiveAndEnabled { get { return live; } }
	}

	public class MonoBehaviour : Behaviour {}

}
