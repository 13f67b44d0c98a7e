/*
 * Snaps a ScrollRect to whole pages: Init places the content's active children one view width
 * apart and records the content's starting x, from which pages are counted. When a drag ends, the
 * page nearest the content becomes the target, or the next page in the drag direction if a drag of
 * over a tenth of a page left the nearest page unchanged. Update then eases the content there and
 * stops within half a unit. Until Init finds content, SetScreen only stores the index and drags
 * are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.draritec.lib.components {

	public class HorizontalScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler {

		public float transitionSpeed = 10f;

		ScrollRect scrollRect;
		Transform content;
		float baseX;
		float pageWidth = 1f;
		float dragStartX;
		int screens = 1;
		int screen = 0;
		bool lerping = false;

		public void Init() {
			scrollRect = GetComponent<ScrollRect>();
			content = scrollRect.content;
			if (content == null) {
				DevPanel.Log("HorizontalScrollSnap: " + name + " has no content");
				return;
			}

			var rect = transform as RectTransform;
			pageWidth = rect != null && rect.rect.width > 0f ? rect.rect.width : Screen.width;
			baseX = content.localPosition.x;

			screens = 0;
			for (int i = 0; i < content.childCount; i++) {
				var page = content.GetChild(i);
				if (!page.gameObject.activeSelf) continue;
				page.localPosition = new Vector3(screens * pageWidth, page.localPosition.y, page.localPosition.z);
				screens++;
			}
			screens = Mathf.Max(1, screens);
		}

		public void SetScreen(int index) {
			screen = Mathf.Clamp(index, 0, screens - 1);
			lerping = false;
			if (content != null) content.localPosition = Target();
		}

		public int CurrentScreen() {
			if (content == null) return screen;
			return Mathf.Clamp(Mathf.RoundToInt((baseX - content.localPosition.x) / pageWidth), 0, screens - 1);
		}

		Vector3 Target() {
			return new Vector3(baseX - screen * pageWidth, content.localPosition.y, content.localPosition.z);
		}

		public void OnBeginDrag(PointerEventData eventData) {
			if (content == null || !isActiveAndEnabled) return;
			lerping = false;
			dragStartX = content.localPosition.x;
		}

		public void OnEndDrag(PointerEventData eventData) {
			if (content == null || !isActiveAndEnabled) return;
			float moved = content.localPosition.x - dragStartX;
			int target = CurrentScreen();
			// Example: width 800 on screen 1, a drag from x -800 to -900 still rounds to screen 1,
			// but 100 exceeds 80, so screen 2 becomes the target.
			if (target == screen && Mathf.Abs(moved) > 0.1f * pageWidth) target += moved < 0f ? 1 : -1;
			screen = Mathf.Clamp(target, 0, screens - 1);
			lerping = true;
		}

		void Update() {
			if (!lerping || content == null) return;
			scrollRect.StopMovement();
			var target = Target();
			content.localPosition = Vector3.Lerp(content.localPosition, target, Mathf.Clamp01(transitionSpeed * Time.deltaTime));
			if (Vector3.Distance(content.localPosition, target) > 0.5f) return;
			content.localPosition = target;
			lerping = false;
		}

	}

}
