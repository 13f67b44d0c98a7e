/*
 * Reports pointer press and release on its GameObject to Buttons.PressedOrReleased, true on down
 * and false on up.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.draritec.lib.components {

	public class ButtonComponent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

		public static Action<GameObject> DefaultClickHandler;

		public void OnPointerDown(PointerEventData eventData) { Buttons.PressedOrReleased(gameObject, true); }

		public void OnPointerUp(PointerEventData eventData) { Buttons.PressedOrReleased(gameObject, false); }
	}

}
