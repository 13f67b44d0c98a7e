/*
 * Keeps public lists of what touches this object now: collisions from enter and stay events, and
 * overlapping trigger colliders, with exits removing them. Each physics step and each frame drops
 * entries whose collider has been destroyed, and disabling clears both lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib.components {

	public class TrackCollisions : MonoBehaviour {

		public List<Collision> collisions = new List<Collision>();
		public List<Collider> triggers = new List<Collider>();

		void OnCollisionEnter(Collision collision) {
			// Removing this collider's older entries first leaves one Collision per collider, the
			// newest.
			Forget(collision.collider);
			collisions.Add(collision);
		}

		void OnCollisionStay(Collision collision) {
			OnCollisionEnter(collision);
		}

		void OnCollisionExit(Collision collision) {
			Forget(collision.collider);
		}

		void OnTriggerEnter(Collider other) {
			// Stay events repeat every step, so the check keeps each trigger listed once.
			if (!triggers.Contains(other)) triggers.Add(other);
		}

		void OnTriggerStay(Collider other) {
			OnTriggerEnter(other);
		}

		void OnTriggerExit(Collider other) {
			triggers.Remove(other);
		}

		void FixedUpdate() {
			RemoveDestroyed();
		}

		void Update() {
			RemoveDestroyed();
		}

		void OnDisable() {
			collisions.Clear();
			triggers.Clear();
		}

		void Forget(Collider other) {
			for (int i = collisions.Count - 1; i >= 0; i--) {
				if (collisions[i].collider == other) collisions.RemoveAt(i);
			}
		}

		void RemoveDestroyed() {
			for (int i = collisions.Count - 1; i >= 0; i--) {
				if (collisions[i].collider == null) collisions.RemoveAt(i);
			}
			for (int i = triggers.Count - 1; i >= 0; i--) {
				if (triggers[i] == null) triggers.RemoveAt(i);
			}
		}

	}

}
