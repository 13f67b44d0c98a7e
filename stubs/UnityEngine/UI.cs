// Stand-in for UnityEngine's UI (uGUI) as a screen overlay: a RectTransform's world x,y are screen pixels; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {

	public static class RectTransformUtility {
		/// <summary>
		/// The camera argument is ignored: every rectangle is treated as lying on an overlay
		/// canvas, so the screen point is taken as a world x,y at the rectangle's depth, whereas
		/// Unity uses the camera for canvases that are not overlays.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
			localPoint = Vector2.zero;
			if (rect == null) return false;
			var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
			worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect != null ? rect.position.z : 0f);
			return rect != null;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null) {
			Vector2 p;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out p)) return false;
			var r = rect.rect;
			return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
		}

		/// <summary>
		/// Returns the world x,y unchanged and drops z, whatever the camera; Unity projects the
		/// point through the camera.
		/// </summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }
	}

	public class Canvas : Behaviour {
		public Camera worldCamera;
		public int sortingOrder;
		public float scaleFactor = 1f;
		public bool overrideSorting;
		public static void ForceUpdateCanvases() {}
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1f;
		public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
	}

	public class Sprite : Object {}
}

namespace UnityEngine.UI {

	public abstract class Graphic : UIBehaviour {
		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		/// <summary>
		/// Sets color at once and ignores duration, time scale and useAlpha, and CrossFadeAlpha
		/// below does nothing; Unity tweens the renderer's color over the duration without changing
		/// the color property.
		/// </summary>
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = targetColor; }
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {}
	}

	public class Text : Graphic {
		string value = "";
		public string text { get { return value; } set { this.value = value ?? ""; } }
		public int fontSize { get; set; } = 14;
		public float lineSpacing { get; set; } = 1f;
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
	}

	public class Image : Graphic {
		public enum Type { Simple, Sliced, Tiled, Filled }
		float fill = 1f;
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp(value, 0f, 1f); } }
	}

	public class RawImage : Graphic {
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;
		public Graphic targetGraphic { get; set; }
		public virtual bool IsInteractable() { return interactable; }
		public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
	}

	public class Button : Selectable, IPointerClickHandler {
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent {}
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		/// <summary>
		/// Any pointer button triggers the click here, and the same holds for Toggle below; Unity's
		/// Button and Toggle react only to the left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler {
		public class ToggleEvent : UnityEvent<bool> {}
		bool on;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
	}

	public class Slider : Selectable {
		public class SliderEvent : UnityEvent<float> {}
		float min, max = 1f, val;
		bool whole;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get { return min; } set { min = value; Set(val, true); } }
		public float maxValue { get { return max; } set { max = value; Set(val, true); } }
		public bool wholeNumbers { get { return whole; } set { whole = value; Set(val, true); } }
		public float value { get { return val; } set { Set(value, true); } }
		public float normalizedValue { get { return min == max ? 0f : Mathf.InverseLerp(min, max, val); } set { Set(Mathf.Lerp(min, max, value), true); } }
		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool send) {
			float v = Mathf.Clamp(input, min, max);
			if (whole) v = (float)System.Math.Round(v);
			if (v == val) return;
			val = v;
			if (send) onValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable {
		public class SubmitEvent : UnityEvent<string> {}
		public class OnChangeEvent : UnityEvent<string> {}
		string value = "";
		Text shown;
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public int characterLimit { get; set; }
		public bool isFocused { get; private set; }

		public Text textComponent {
			get {
				if (shown == null) shown = GetComponent<Text>();
				if (shown == null) {
					var t = transform.Find("Text");
					if (t != null) shown = t.GetComponent<Text>();
				}
				return shown;
			}
			set { shown = value; }
		}

		public string text {
			get { return value; }
			set {
				var v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				bool changed = v != this.value;
				this.value = v;
				if (textComponent != null) textComponent.text = v;
				if (changed) onValueChanged.Invoke(v);
			}
		}

		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; }
	}

	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
		public class ScrollRectEvent : UnityEvent<Vector2> {}
		RectTransform box;
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float elasticity { get; set; } = 0.1f;
		public float scrollSensitivity { get; set; } = 1f;
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public RectTransform content {
			get {
				if (box == null) {
					var t = transform.Find("Content");
					if (t != null) box = t as RectTransform;
				}
				return box;
			}
			set { box = value; }
		}

		public float horizontalNormalizedPosition { get { return Get(true); } set { Put(true, value); } }
		public float verticalNormalizedPosition { get { return Get(false); } set { Put(false, value); } }
		public Vector2 normalizedPosition { get { return new Vector2(Get(true), Get(false)); } set { Put(true, value.x); Put(false, value.y); } }

		RectTransform view { get { return viewport != null ? viewport : transform as RectTransform; } }

		static void Span(RectTransform t, bool x, out float lo, out float size) {
			var r = t.rect;
			var a = t.TransformPoint(new Vector3(r.x, r.y, 0f));
			var b = t.TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			lo = x ? a.x : a.y;
			size = x ? b.x - a.x : b.y - a.y;
		}

		float Get(bool x) {
			if (content == null || view == null) return 0f;
			float cLo, cSize, vLo, vSize;
			Span(content, x, out cLo, out cSize);
			Span(view, x, out vLo, out vSize);
			float hidden = cSize - vSize;
			if (hidden <= 0f) return vLo > cLo ? 1f : 0f;
			return (vLo - cLo) / hidden;
		}

		void Put(bool x, float n) {
			if (content == null || view == null) return;
			float cLo, cSize, vLo, vSize;
			Span(content, x, out cLo, out cSize);
			Span(view, x, out vLo, out vSize);
			float d = vLo - n * (cSize - vSize) - cLo;
			content.position += new Vector3(x ? d : 0f, x ? 0f : d, 0f);
			onValueChanged.Invoke(normalizedPosition);
		}

		/// <summary>
		/// Content moves by the full delta with no bounds, clamping or elastic pull-back, and
		/// elasticity and scrollSensitivity are not read here; Unity limits the content according
		/// to the ScrollRect's movement type.
		/// </summary>
		void Move(Vector2 d) {
			if (content == null) return;
			content.position += new Vector3(horizontal ? d.x : 0f, vertical ? d.y : 0f, 0f);
			onValueChanged.Invoke(normalizedPosition);
		}

		public void StopMovement() { velocity = Vector2.zero; }
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
		public virtual void OnBeginDrag(PointerEventData eventData) {}
		public virtual void OnDrag(PointerEventData eventData) { if (IsActive()) Move(eventData.delta); }
		public virtual void OnEndDrag(PointerEventData eventData) { if (inertia && Time.deltaTime > 0f) velocity = eventData.delta * (1f / Time.deltaTime); }

		void LateUpdate() {
			if (!inertia || velocity.magnitude < 1f) {
				velocity = Vector2.zero;
				return;
			}
			float dt = Time.deltaTime;
			Move(velocity * dt);
			velocity = velocity * Mathf.Pow(decelerationRate, dt);
		}
	}
}
