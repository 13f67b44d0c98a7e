/*
 * Wires UI buttons and sliders under registered views to callbacks. Init records a view with
 * click, press and release handlers and hooks every Button and Slider beneath it, inactive ones
 * included. Refresh repeats the hooking on every update event, so controls added later are picked
 * up. A click goes to the registrations of the nearest registered ancestor, after the shared
 * default handler, and slider changes are broadcast with the slider as data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib.components;

namespace com.draritec.lib {

	public static class Buttons {

		public const string EVENT_SLIDER_VALUE_CHANGED = "EVENT_SLIDER_VALUE_CHANGED";

		class Registration {
			public GameObject view;
			public Action<GameObject> onClick;
			public Action<GameObject> onPress;
			public Action<GameObject> onRelease;
		}

		static List<Registration> registrations = new List<Registration>();
		static HashSet<Component> hooked = new HashSet<Component>();
		static bool initialised = false;

		public static void Init(GameObject view, Action<GameObject> onClick, Action<GameObject> onPress = null, Action<GameObject> onRelease = null) {
			if (view == null) {
				DevPanel.Log("Buttons.Init: Null view");
				return;
			}

			if (!initialised) {
				initialised = true;
				Events.Listen("events_update", Refresh);
			}

			// Registering the same view with the same click handler again replaces the earlier
			// entry instead of adding a second.
			registrations.RemoveAll(r => r.view == view && r.onClick == onClick);
			registrations.Add(new Registration { view = view, onClick = onClick, onPress = onPress, onRelease = onRelease });
			Refresh();
		}

		public static void Refresh() {
			// Destroyed Unity objects compare equal to null, so these lines prune dead views and
			// controls before hooking.
			registrations.RemoveAll(r => r.view == null);
			hooked.RemoveWhere(c => c == null);

			foreach (Registration registration in registrations.ToArray()) {
				foreach (Button button in registration.view.GetComponentsInChildren<Button>(true)) Hook(button);
				foreach (Slider slider in registration.view.GetComponentsInChildren<Slider>(true)) Hook(slider);
			}
		}

		static void Hook(Button button) {
			// The hooked set keeps a control from getting a second listener, since Refresh runs
			// every frame.
			if (!hooked.Add(button)) return;

			GameObject go = button.gameObject;
			button.onClick.AddListener(() => Clicked(go));
			if (go.GetComponent<ButtonComponent>() == null) go.AddComponent<ButtonComponent>();
		}

		static void Hook(Slider slider) {
			if (!hooked.Add(slider)) return;

			slider.onValueChanged.AddListener(value => Events.Send(EVENT_SLIDER_VALUE_CHANGED, slider));
		}

		static List<Registration> RegistrationsOf(GameObject button) {
			List<Registration> found = new List<Registration>();
			// Walks up from the button and stops at the first level holding any registration, so
			// an inner registered view hides the outer ones.
			for (Transform t = button.transform; t != null; t = t.parent) {
				foreach (Registration registration in registrations) {
					if (registration.view == t.gameObject) found.Add(registration);
				}
				if (found.Count > 0) break;
			}
			return found;
		}

		static void Clicked(GameObject button) {
			List<Registration> found = RegistrationsOf(button);
			// A button with no registered ancestor does nothing, not even the default handler.
			if (found.Count == 0) return;

			if (ButtonComponent.DefaultClickHandler != null) ButtonComponent.DefaultClickHandler(button);
			foreach (Registration registration in found) {
				if (registration.onClick != null) registration.onClick(button);
			}
		}

		internal static void PressedOrReleased(GameObject button, bool pressed) {
			foreach (Registration registration in RegistrationsOf(button)) {
				Action<GameObject> handler = pressed ? registration.onPress : registration.onRelease;
				if (handler != null) handler(button);
			}
		}
	}

}
