// Stand-in for UnityEngine.EventSystems: pointer events are plain data; a pointer is over the UI inside an active Graphic's screen rect.
namespace UnityEngine.EventSystems {

	public interface IEventSystemHandler {}
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
	}

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) {}
		public bool used { get; private set; }
		public void Use() { used = true; }
		public GameObject selectedObject { get; set; }
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		public int clickCount { get; set; }
		public float clickTime { get; set; }
		public bool dragging { get; set; }
		public bool eligibleForClick { get; set; }
		public bool useDragThreshold { get; set; } = true;
		public InputButton button { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
	}

	public class EventSystem : UIBehaviour {
		static EventSystem cur;
		public int pixelDragThreshold { get; set; } = 10;
		public bool sendNavigationEvents { get; set; } = true;
		public GameObject currentSelectedGameObject { get; private set; }

		public static EventSystem current {
			get {
				// Unity leaves current null when no EventSystem exists. Here Engine.Find creates a
				// lenient object named EventSystem if none exists, and GetComponent on a lenient
				// object adds the EventSystem.
				if (cur == null) cur = GameObject.Find("EventSystem").GetComponent<EventSystem>();
				return cur;
			}
			set { cur = value; }
		}

		void Awake() { cur = this; }

		/// <summary>
		/// Only the field is set; unlike Unity, no OnDeselect or OnSelect is sent to the old or new
		/// selection.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null) { currentSelectedGameObject = selected; }

		/// <summary>
		/// Unity raycasts through the scene's raycasters, honouring sort order and blocking. Here
		/// any enabled raycastTarget Graphic on an active object whose rect contains the point
		/// counts. A pointerId of -1 or below uses the mouse.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId = -1) {
			Vector2 p = (Vector2)Input.mousePosition;
			if (pointerId >= 0) {
				bool found = false;
				foreach (var t in Input.touches) if (t.fingerId == pointerId) { p = t.position; found = true; }
				if (!found) return false;
			}
			foreach (var go in Engine.Objects()) {
				if (!go.activeInHierarchy) continue;
				foreach (var g in go.GetComponents<UnityEngine.UI.Graphic>()) {
					if (g.enabled && g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.transform as RectTransform, p, null)) return true;
				}
			}
			return false;
		}
	}
}
