/*
 * Builds the course selection screen by placing one card per course from Courses.all, two cards to
 * a scroll page, with one page bullet per page. Each card asynchronously gets the thumbnail of its
 * course's first level. Button clicks go through OnClick to either a course, the title scene or
 * more games. Destroy unsubscribes, frees the loaded thumbnails and stores the scroll page in the
 * static curPage, so the next instance reopens on that page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using com.draritec.lib;
using com.draritec.lib.components;

public class CourseSelect {
	public static CourseSelect inst = null;
	public GameObject view;
	private GameObject contents;
	private GameObject bullets;
	private List<RawImage> allRawImages = new List<RawImage>();
	/// <summary>
	/// Static so it outlives each screen instance: Destroy writes it and the next constructor
	/// restores it, starting at page 0.
	/// </summary>
	private static int curPage;

	public CourseSelect() {
		inst = this;
		view = GameObjects.FindAnywhere("MainCanvas");
		contents = view.FindChild("Scroller/Content");
		bullets = view.FindChild("Bullets");
		
		GameObject row = null;
		// Toggles per course, so the 1st, 3rd, 5th… course opens a new page and bullet and fills
		// Course1, and the next one fills Course2 of that page; for example 5 courses give 3
		// pages, and the last page's Course2 stays empty.
		bool oddEven = false;
		foreach (var course in Courses.all) {
			oddEven = !oddEven;
			if (oddEven) {
				row = PrefabPool.Create("UI/ScrollPage", contents);
				row.SetActive(true);
				PrefabPool.Create("UI/PageBullet", bullets).SetActive(true);
			}
			
			var parent = row.FindChild(oddEven ? "Course1" : "Course2");
			var courseView = PrefabPool.Create("UI/CourseView", parent);
			// CourseClicked turns this name back into a course, reading it from the play button's
			// grandparent.
			courseView.name = course.id;
			courseView.FindChild("Title").GetComponent<Text>().text = Translator.Str(course.id, course.id).ToUpper();
			courseView.SetActive(true);

			courseView.FindChild("Locked").SetActive(course.isLocked);
			courseView.FindChild("Unlocked").SetActive(!course.isLocked);
			// Needs at least one level per course. Only thumbnails that actually load are recorded
			// in allRawImages, so Destroy frees just those.
			Textures.LoadFromStreamingAssets("LevelThumbs/" + course.levels[0].id + ".png", delegate(Texture thumb) {
				if (thumb == null) return;
				var img = courseView.FindChild("LevelMask/LevelGraphic").GetComponent<RawImage>();
				img.texture = thumb;
				allRawImages.Add(img);
			});
		}
		
		Buttons.Init(view, OnClick);

		view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().Init();
		view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().SetScreen(curPage);
		
		// Destroy removes this handler with the same OnBack delegate.
		Events.Listen("events_ui_back", OnBack, true);
		if (App.askForRating) Delays.Invoke(App.AskForRating, 0.5f);
	}
	
	private void OnBack() {
		App.LoadScene("Title");
	}
	
	private void OnClick(GameObject button) {
		switch (button.name) {
		case "BtnPlayCourse":
			CourseClicked(button);
			break;
		case "BtnBack":
			App.LoadScene("Title");
			break;
		case "BtnMoreGames":
			App.MoreGamesClicked();
			break;
		}
	}
	
	private void CourseClicked(GameObject button) {
		// An unknown id yields null and leaves the scene unchanged.
		App.curCourse = Courses.Find(button.transform.parent.parent.name);
		if (App.curCourse == null) return;
		App.LoadScene("LevelSelect");
	}

	public void Destroy() {
		Events.Forget("events_ui_back", OnBack);
		Delays.Forget(App.AskForRating);
		foreach (var img in allRawImages) {
			var tmp = img.texture;
			img.texture = null;
			GameObject.Destroy(tmp);
		}
		// Read before inst is cleared, so the same page is restored when the screen is next built.
		curPage = view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().CurrentScreen();
		inst = null;
	}
}
