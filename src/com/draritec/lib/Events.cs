/*
 * A string-keyed event bus. Listeners take no argument or one object, and Send calls them in
 * registration order. A persistent EventsRunner, created on first use, turns Unity frame, scene,
 * focus, pause and Escape callbacks into events. Listeners can be single-use or dropped at the
 * next scene change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib {

	public static class Events {

		class Listener {
			public Delegate handler;
			public bool cancelOnSceneChange;
			public bool singleUse;
			/// <summary>
			/// Set when a listener leaves its list, so a Send already walking an older copy skips
			/// it.
			/// </summary>
			public bool removed;
		}

		static Dictionary<string,List<Listener>> listeners = new Dictionary<string,List<Listener>>();
		static EventsRunner runner;

		public static void Listen(string type, Action handler, bool cancelOnSceneChange = false, bool singleUse = false) {
			Add(type, handler, cancelOnSceneChange, singleUse);
		}

		public static void Listen(string type, Action<object> handler, bool cancelOnSceneChange = false, bool singleUse = false) {
			Add(type, handler, cancelOnSceneChange, singleUse);
		}

		public static void Forget(string type, Action handler) { Remove(type, handler); }

		public static void Forget(string type, Action<object> handler) { Remove(type, handler); }

		public static void Send(string type) { Send(type, null); }

		public static void Send(string type, object data) {
			// Starting the runner here means frame events begin as soon as anything is sent.
			StartRunner();

			List<Listener> list;
			if (type == null || !listeners.TryGetValue(type, out list)) return;

			// Walking a copy lets handlers Listen or Forget during dispatch; a listener forgotten
			// earlier in the same Send is skipped through its removed flag.
			foreach (Listener listener in list.ToArray()) {
				if (listener.removed) continue;
				// A single-use listener is dropped before its call, so a nested Send of the same
				// type cannot run it twice.
				if (listener.singleUse) Drop(list, listener);

				// A handler that is not an Action must be an Action<object>, the only other type
				// Add receives.
				Action action = listener.handler as Action;
				if (action != null) action();
				else ((Action<object>)listener.handler)(data);
			}
		}

		static void Add(string type, Delegate handler, bool cancelOnSceneChange, bool singleUse) {
			StartRunner();

			if (type == null || handler == null) {
				DevPanel.Log("Events.Listen: Null type or handler");
				return;
			}

			List<Listener> list;
			if (!listeners.TryGetValue(type, out list)) {
				list = new List<Listener>();
				listeners[type] = list;
			}

			foreach (Listener listener in list) {
				// Delegate equality matches the same method on the same target, so registering
				// again is a no-op and keeps the first entry's flags.
				if (listener.handler.Equals(handler)) return;
			}

			list.Add(new Listener { handler = handler, cancelOnSceneChange = cancelOnSceneChange, singleUse = singleUse });
		}

		static void Remove(string type, Delegate handler) {
			List<Listener> list;
			if (type == null || handler == null || !listeners.TryGetValue(type, out list)) return;

			foreach (Listener listener in list.ToArray()) {
				if (listener.handler.Equals(handler)) Drop(list, listener);
			}
		}

		static void Drop(List<Listener> list, Listener listener) {
			listener.removed = true;
			list.Remove(listener);
		}

		static void StartRunner() {
			if (runner != null) return;

			GameObject holder = new GameObject("Events");
			// Keeps the runner alive across scene loads, so frame events never stop.
			UnityEngine.Object.DontDestroyOnLoad(holder);
			runner = holder.AddComponent<EventsRunner>();
		}

		internal static void SceneChanged() {
			// Scene-bound listeners are collected before the scene-changed event and dropped after
			// it, so they still hear that event; listeners added during it survive.
			List<KeyValuePair<List<Listener>,Listener>> sceneBound = new List<KeyValuePair<List<Listener>,Listener>>();
			foreach (List<Listener> list in listeners.Values) {
				foreach (Listener listener in list) {
					if (listener.cancelOnSceneChange) sceneBound.Add(new KeyValuePair<List<Listener>,Listener>(list, listener));
				}
			}

			Send("events_scene_changed");

			foreach (KeyValuePair<List<Listener>,Listener> pair in sceneBound) Drop(pair.Key, pair.Value);
		}
	}

	public class EventsRunner : MonoBehaviour {

		void FixedUpdate() { Events.Send("events_fixed_update"); }

		void Update() { Events.Send("events_update"); }

		void LateUpdate() {
			Events.Send("events_late_update");
			// Escape presses become a back event, sent after the late-update event.
			if (Input.GetKeyDown(KeyCode.Escape)) Events.Send("events_ui_back");
		}

		void OnLevelWasLoaded(int level) { Events.SceneChanged(); }

		void OnApplicationFocus(bool focused) {
			if (!focused) Events.Send("events_application_defocus");
		}

		void OnApplicationPause(bool paused) {
			Events.Send(paused ? "events_application_pause" : "events_application_resume");
		}
	}

}
