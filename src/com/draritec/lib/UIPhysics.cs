using UnityEngine;
using System.Collections.Generic;
using com.draritec;

using com.draritec.lib.components;

namespace com.draritec.lib {
	/// <summary>
	/// A way of using Unity's 2D physics on UI hierarchies
	/// </summary>
	public static class UIPhysics {
		
		/// <summary>
		/// Guards Init against a second root and listener; Add and GetItem do nothing until Init
		/// has run.
		/// </summary>
		static bool initialised = false;
		
		// Publics
		public static GameObject root { get; private set; }
		public static List<UIPhysicsItem> items;
		
		/// <summary>
		/// UI units are multiplied by this on Add and divided by it each late update, so it must
		/// not be zero and should stay fixed while items are tracked; 0.01 turns 200 into 2.
		/// </summary>
		public static float metersPerUnit = 1f;
		
		
		/// <summary>
		/// Initialises the Physics
		/// </summary>
		public static void Init() {
			if (initialised) return;
			initialised = true;
			
			// Create the root runtime item
			root = new GameObject("UIPhysicsRuntime");
			
			// DestroyItem and DestroyAllItems rely on this list, so Init must run before them.
			items = new List<UIPhysicsItem>();
			
			// Listen to the core toolbox for updates
			Events.Listen("events_late_update", UIPhysicsOnLateUpdate);
		}
		
		
		/// <summary>
		/// Tracks all the child items of a GameObject for physics inclusion
		/// </summary>
		public static void TrackItems (GameObject startFrom) {
			// Only direct children are added; those without a Collider2D are skipped by Add.
			for (int d = 0; d < startFrom.transform.childCount; d++) {
				var child = startFrom.transform.GetChild(d).gameObject;
				Add(child);
			}
		}
		
		/// <summary>
		/// Adds an item to the physics runtime
		/// </summary>
		public static void Add(GameObject uiItem) {
			// Dependency failed?
			if (!initialised) return;
			
			// Settings are copied before the originals are destroyed; Unity defers Destroy to the
			// end of the frame, so they remain readable until then.
			var rig = uiItem.GetComponent<Rigidbody2D>();
			var tracker = uiItem.GetComponent<TrackCollisions>();
			var colliders = uiItem.GetComponents<Collider2D>();
			
			// Must have at least one collider
			if (colliders.Length == 0) return;
			
			var item = new UIPhysicsItem();
			item.uiItem = uiItem;
			
			// Create a physics version...
			var physicsRoot = new GameObject(uiItem.name);
			physicsRoot.transform.parent = root.transform;
			physicsRoot.transform.localPosition = metersPerUnit * uiItem.transform.localPosition;
			physicsRoot.transform.localRotation = uiItem.transform.localRotation;
			item.physicsItem = physicsRoot;
			
			// Physics
			if (rig != null) {
				var rig2 = physicsRoot.AddComponent<Rigidbody2D>();
				rig2.isKinematic = rig.isKinematic;
				rig2.mass = rig.mass;
				rig2.drag = rig.drag;
				rig2.angularDrag = rig.angularDrag;
				rig2.fixedAngle = rig.fixedAngle;
				rig2.interpolation = rig.interpolation;
				rig2.collisionDetectionMode = rig.collisionDetectionMode;
				
				GameObject.Destroy(rig);
			}
			
			// Colliders
			foreach (var collider in colliders) {
				Collider2D newCollider = null;
				
				// Unhandled collider types are logged and skipped by continue, so they stay on the
				// UI item undestroyed.
				switch (collider.GetType().FullName) {
					case "UnityEngine.BoxCollider2D":
						var box1 = physicsRoot.AddComponent<BoxCollider2D>();
						var box2 = collider as BoxCollider2D;
						newCollider = box1;
						box1.offset = metersPerUnit * box2.offset;
						box1.size = metersPerUnit * box2.size;
						break;
						
					case "UnityEngine.CircleCollider2D":
						var circle1 = physicsRoot.AddComponent<CircleCollider2D>();
						var circle2 = collider as CircleCollider2D;
						newCollider = circle1;
						circle1.offset = metersPerUnit * circle2.offset;
						circle1.radius = metersPerUnit * circle2.radius;
						break;
						
					case "UnityEngine.PolygonCollider2D":
						var poly1 = physicsRoot.AddComponent<PolygonCollider2D>();
						var poly2 = collider as PolygonCollider2D;
						newCollider = poly1;
						poly1.pathCount = poly2.pathCount;
						for (int i = 0; i < poly2.pathCount; i++) {
							var points = poly2.GetPath(i);
							for (int p = 0; p < points.Length; p++) points[p] = points[p] * metersPerUnit;
							poly1.SetPath(i, points);
						}
						break;
						
					default:
						DevPanel.Log("UIPhysics.Add: Unhandled collider type " + collider.GetType().FullName);
						continue;
				}
				
				newCollider.isTrigger = collider.isTrigger;
				newCollider.sharedMaterial = collider.sharedMaterial;
				
				GameObject.Destroy(collider);
			}
			
			// Collidison checking
			if (tracker != null) {
				// A fresh TrackCollisions is added; none of the old component's settings are
				// copied.
				var tracker2 = physicsRoot.AddComponent<TrackCollisions>();
				GameObject.Destroy(tracker);
			}
			
			// The item is tracked even when none of its colliders was a handled type.
			items.Add(item);
		}
		
		/// <summary>
		/// Get the physics item for a UI item or its physics item
		/// </summary>
		public static UIPhysicsItem GetItem (GameObject item) {
			if (!initialised) return null;
			
			foreach (var checkItem in items) {
				if (checkItem.uiItem == item) return checkItem;
				if (checkItem.physicsItem == item) return checkItem;
			}
			
			return null;
		}
		
		static void UIPhysicsOnLateUpdate () {
			// Sync UI with physics world
			foreach (var item in items) {
				// Divides out the scale from Add, e.g. physics x of 2 at 0.01 gives UI x of 200.
				item.uiItem.transform.localPosition = item.physicsItem.transform.localPosition / metersPerUnit;
				item.uiItem.transform.localRotation = item.physicsItem.transform.localRotation;
			}
		}
		
		
		/// <summary>
		/// Removes a physics item
		/// </summary>
		public static void DestroyItem (UIPhysicsItem item) {
			// Only the physics copy is destroyed; the UI object stays but is no longer synced.
			GameObject.Destroy(item.physicsItem);
			items.Remove(item);
		}
		
		/// <summary>
		/// Removes all physics items
		/// </summary>
		public static void DestroyAllItems () {
			while (items.Count > 0) DestroyItem(items[0]);
		}
		
	}
}
