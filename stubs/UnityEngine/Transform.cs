// Stand-in for UnityEngine's Transform and RectTransform (headless; a UI object's world x,y are screen pixels).
using System.Collections.Generic;

namespace UnityEngine {

	public class Transform : Component {

		internal Transform p;
		internal List<Transform> kids = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return p; } set { SetParent(value); } }
		public int childCount { get { return kids.Count; } }

		public Vector3 position {
			get { return p == null ? localPosition : p.TransformPoint(localPosition); }
			set { localPosition = p == null ? value : p.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return p == null ? localRotation : p.rotation * localRotation; }
			set { localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}

		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return p == null ? localScale : Vector3.Scale(p.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		static Vector3 Div(Vector3 a, Vector3 b) {
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}

		public Vector3 TransformPoint(Vector3 position) {
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, position);
			return p == null ? v : p.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 position) {
			Vector3 v = p == null ? position : p.InverseTransformPoint(position);
			return Div(Quaternion.Inverse(localRotation) * (v - localPosition), localScale);
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays) {
			if (parent == p) return;
			if (go.lenient && parent is RectTransform && !(this is RectTransform)) {
				go.Rect().SetParent(parent, worldPositionStays);
				return;
			}
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (p != null) p.kids.Remove(this);
			p = parent;
			if (p != null) p.kids.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				localScale = p == null ? ws : Div(ws, p.lossyScale);
			}
			Engine.Refresh(go);
		}

		public void LookAt(Transform target) { LookAt(target.position); }

		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform GetChild(int index) { return kids[index]; }

		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = t.kids.Find(k => k.name == part);
				// When the GameObject is lenient, a path part that is not found is created as a
				// new child with that name, so the lookup goes on and succeeds; Unity's Find
				// returns null for any missing part.
				if (next == null && t.go.lenient) next = new GameObject(part, t, true, false).transform;
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		internal void Take(Transform o) {
			p = o.p;
			kids = o.kids;
			localPosition = o.localPosition;
			localRotation = o.localRotation;
			localScale = o.localScale;
			foreach (Transform k in kids) k.p = this;
			if (p != null) p.kids[p.kids.IndexOf(o)] = this;
			o.dead = true;
		}
	}

	public sealed class RectTransform : Transform {

		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		/// <summary>
		/// The rect is always centred on the object and sized by sizeDelta alone, as if pivot were
		/// 0.5,0.5 and the anchors met at one point; in Unity both pivot and anchors shape it.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

}
