// Stand-in for UnityEngine's 3D physics: bodies and colliders keep their state, raycasts test collider bounds; nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine {

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[System.Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126 }

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag, angularDrag = 0.05f;
		public bool isKinematic, useGravity = true, detectCollisions = true;
		public RigidbodyConstraints constraints;
		bool sleeping;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		/// <summary>
		/// The transform moves at once here; Unity applies MovePosition and MoveRotation at the
		/// next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }

		public void Sleep() { sleeping = true; velocity = angularVelocity = Vector3.zero; }
		public void WakeUp() { sleeping = false; }
		public bool IsSleeping() { return sleeping; }

		Vector3 Change(Vector3 f, ForceMode mode) {
			switch (mode) {
				case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
				case ForceMode.Impulse: return f * (1f / mass);
				default: return f;
			}
		}

		/// <summary>
		/// The velocity changes at once, constraints are not applied, and nothing ever moves the
		/// body by that velocity; Unity accumulates forces and applies them in its physics step.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			velocity += Change(force, mode);
			sleeping = false;
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			angularVelocity += Change(torque, mode);
			sleeping = false;
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) {
			var d = position - (explosionPosition - Vector3.up * upwardsModifier);
			float dist = d.magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			AddForce(d.normalized * (explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce), mode);
		}
	}

	public class PhysicMaterial : Object {
		public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
		public PhysicMaterial() {}
		public PhysicMaterial(string name) { this.name = name; }
	}

	public class Collider : Component {
		public bool enabled = true, isTrigger;
		public PhysicMaterial material, sharedMaterial;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal static Bounds Box(Transform t, Vector3 centre, Vector3 e) {
			Vector3 lo = Vector3.zero, hi = Vector3.zero;
			for (int i = 0; i < 8; i++) {
				var p = t.TransformPoint(centre + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
				lo = i == 0 ? p : new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
				hi = i == 0 ? p : new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
			}
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds { get { return Box(transform, center, size * 0.5f); } }
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds { get { return Box(transform, center, Vector3.one * radius); } }
	}

	/// <summary>
	/// Without an override, its bounds are a point at the transform position, unlike Unity, which
	/// uses the mesh's bounds; RaycastAll also skips this collider type.
	/// </summary>
	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		public bool convex;
	}

	public struct ContactPoint {
		public Vector3 point, normal;
		public Collider thisCollider, otherCollider;
		public float separation;
	}

	public class Collision {
		public GameObject gameObject;
		public Collider collider;
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];
		public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }

		public Collision() {}

		/// <summary>
		/// The single contact lies midway between the two objects' positions, not where their
		/// colliders touch as in Unity.
		/// </summary>
		internal Collision(GameObject self, GameObject other) {
			gameObject = other;
			collider = other.GetComponent<Collider>();
			rigidbody = other.GetComponentInParent<Rigidbody>();
			var mine = self.GetComponentInParent<Rigidbody>();
			relativeVelocity = (rigidbody != null ? rigidbody.velocity : Vector3.zero) - (mine != null ? mine.velocity : Vector3.zero);
			var p = other.transform.position;
			var n = (self.transform.position - p).normalized;
			contacts = new[] { new ContactPoint { point = (p + self.transform.position) * 0.5f, normal = n, thisCollider = self.GetComponent<Collider>(), otherCollider = collider } };
		}
	}

	public struct RaycastHit {
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics {
		public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>
		/// Each box or sphere is tested as the world axis-aligned box of its bounds, so rotated
		/// boxes and spheres are hit at their bounding box, not at their exact shape as in Unity.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			var hits = new List<RaycastHit>();
			foreach (var go in Engine.Objects()) {
				if (!go.activeInHierarchy || ((layerMask >> go.layer) & 1) == 0) continue;
				foreach (var c in go.GetComponents<Collider>()) {
					if (!c.enabled || !(c is BoxCollider || c is SphereCollider)) continue;
					float d;
					Vector3 n;
					if (Hit(c.bounds, ray, out d, out n) && d <= maxDistance) hits.Add(new RaycastHit { collider = c, point = ray.origin + ray.direction * d, normal = n, distance = d });
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			var hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(ray, maxDistance, layerMask).Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), maxDistance, layerMask);
		}

		static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		static bool Hit(Bounds b, Ray ray, out float near, out Vector3 normal) {
			near = float.NegativeInfinity;
			normal = Vector3.zero;
			float far = float.PositiveInfinity;
			int axis = 0;
			for (int i = 0; i < 3; i++) {
				float o = Axis(ray.origin, i), d = Axis(ray.direction, i), lo = Axis(b.min, i), hi = Axis(b.max, i);
				if (d == 0f) {
					if (o < lo || o > hi) return false;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > near) { near = t1; axis = i; }
				if (t2 < far) far = t2;
			}
			if (near > far || near < 0f) return false;
			float s = Axis(ray.direction, axis) > 0f ? -1f : 1f;
			normal = new Vector3(axis == 0 ? s : 0f, axis == 1 ? s : 0f, axis == 2 ? s : 0f);
			return true;
		}
	}
}
