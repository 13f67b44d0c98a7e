// Stand-in for UnityEngine's 2D physics components: they keep their settings; nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine {

	public enum ForceMode2D { Force = 0, Impulse = 1 }
	public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode2D { None = 0, Discrete = 0, Continuous = 1 }

	public class PhysicsMaterial2D : Object {
		public float friction = 0.4f, bounciness;
	}

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float angularVelocity, mass = 1f, drag, angularDrag = 0.05f, gravityScale = 1f;
		public bool isKinematic, fixedAngle;
		public RigidbodyInterpolation2D interpolation;
		public CollisionDetectionMode2D collisionDetectionMode;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
			// This changes velocity at once, unlike Unity, which applies added forces in the next
			// physics step.
			if (!isKinematic) velocity += force * ((mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime) / mass);
		}
	}

	public class Collider2D : Behaviour {
		public bool isTrigger;
		public PhysicsMaterial2D sharedMaterial;
		public Vector2 offset;
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1f, 1f);
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
	}

	public class PolygonCollider2D : Collider2D {
		List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

		public int pathCount {
			get { return paths.Count; }
			set {
				while (paths.Count < value) paths.Add(new Vector2[0]);
				if (paths.Count > value) paths.RemoveRange(value, paths.Count - value);
			}
		}

		public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }
		public void SetPath(int index, Vector2[] points) { paths[index] = (Vector2[])points.Clone(); }
	}

	public class Collision2D {
		public GameObject gameObject;
		public Collider2D collider;
		public Rigidbody2D rigidbody;
		public Vector2 relativeVelocity;
		public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
	}
}
