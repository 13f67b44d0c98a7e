/*
 * Acts as the static hub for the whole app. Initialise runs once and sets up services and the
 * sound bank. It registers every built-in level under its course, refreshes stored pars from each
 * level's JSON resource, then hooks the update, pause and resume events. Scene changes go through
 * LoadScene, which may redirect to the completion screen; a pre-scene-change event then destroys
 * and clears every screen controller, and SceneLoaded builds the controller and music state for
 * the scene that has just loaded. The curLevel and curCourse setters keep the translator
 * placeholders for hole, hole count, par and course title in step with the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using SimpleJSON;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Prime31;
using com.draritec.lib;
using com.draritec.lib.components;

public static class App {

	public enum GameMode { Unknown, PlayingOriginal, PlayingCustom, ProvingCustom };
	/// <summary>
	/// musicState starts as Load, the first member; no scene asks for it and SetMusicState plays
	/// nothing for it, so the first real state always triggers its music.
	/// </summary>
	public enum MusicState { Load, Menu, Game, LevelEdit, GameWin }

	/// <summary>
	/// Each screen controller is non-null only while its scene is up: SceneLoaded creates the one
	/// for the loaded scene and PreSceneChange destroys and nulls all of them.
	/// </summary>
	public static Game game;
	public static Title title;
	public static LevelEdit levelEdit;
	public static CourseSelect courseSelect;
	public static LevelSelect levelSelect;
	public static UserLevelSelect userLevelSelect;
	public static GameComplete gameComplete;

	private static Course _curCourse;
	/// <summary>
	/// Setting a course points the courseTitle placeholder at the translated Course meta of that
	/// course's first level. Assigning null leaves the stored course as it was and shows the
	/// current level's title instead, so curLevel must already be set.
	/// </summary>
	public static Course curCourse {
		get { return _curCourse; }
		set {
			if (value == null) {
				Translator.SetAutoReplacement("courseTitle", curLevel.title);
			}
			else {
				_curCourse = value;
				Translator.SetAutoReplacement("courseTitle", Translator.Str(_curCourse.levels[0].GetMeta<string>("Course")));
			}
		}
	}

	private static Level _curLevel;
	/// <summary>
	/// Setting a level recomputes curHoleNum and the hole, holeCount and par placeholders. For a
	/// course level the hole is its zero-based index in the course plus one, so the third level of
	/// a nine-level course reads hole 3 of 9.
	/// </summary>
	public static Level curLevel {
		get { return _curLevel; }
		set {
			_curLevel = value;
			Course course = Courses.Find(_curLevel.GetMeta<string>("Course"));
			// No course matches the level's Course meta, as with user-built levels, so it is shown
			// as hole 1 of 1.
			if (course == null) {
				// User-built level
				curHoleNum = 1;
				Translator.SetAutoReplacement("hole", "1");
				Translator.SetAutoReplacement("holeCount", "1");
			}
			else {
				// Course level
				curHoleNum = course.levels.IndexOf(_curLevel) + 1;
				Translator.SetAutoReplacement("hole", curHoleNum.ToString());
				Translator.SetAutoReplacement("holeCount", course.levels.Count.ToString());
			}
			// A stored par of 0 means none was saved, and the placeholder shows the translated
			// "unset" text instead.
			int par = _curLevel.GetPersistent("Par", 0);
			string parStr = (par > 0) ? par.ToString() : Translator.Str("unset");
			Translator.SetAutoReplacement("par", parStr);
		}
	}

	/// <summary>
	/// One-based, and written only by the curLevel setter.
	/// </summary>
	public static int curHoleNum;
	public static GameMode gameMode;
	/// <summary>
	/// One-shot flag: AskForRating does nothing unless it is set, and clears it after asking.
	/// </summary>
	public static bool askForRating;

	public static MusicState musicState;


	/////


	private static bool initialised = false;
	/// <summary>
	/// The initialised flag makes repeat calls return at once. Order matters here: levels must be
	/// registered before Courses.Update and the par refresh, and StartApp runs last, once
	/// everything is loaded.
	/// </summary>
	public static void Initialise() {
		if (initialised) return;
		initialised = true;

		DevPanel.Log(Build.bundleID + " " + Build.version);
		DevPanel.Log("Built: " + Build.datetime + " (" + Build.developerID + ")");
		DevPanel.showOnHoldingSettingsButton = false;
		DevPanel.SetWidthFraction(1.0f);

		Analytics.Init();
		PrefabPool.Init();
		Layers.Init();
		Touches.Init();

		InitSounds();

		HOTween.Init();
		ActionReplay.Init();

		// The pre-scene-change event drives PreSceneChange, which tears down the current screen
		// before a new scene loads.
		Events.Listen("transition_pre_scene_change", PreSceneChange);
		Events.Listen("devpanel_god_mode", ActivateGodMode);
		Events.Listen("devpanel_unlock_all", Courses.UnlockAll);

		Levels.Init(5);
		// Levels with no explicit unlockAhead keep this default of 2. Every level of the first
		// course, and the last two of each later course, set it to 1.
		Levels.defaultUnlockAhead = 2;

		// Eight courses of nine levels each are built the same way: each level gets the course
		// name as its Course meta, and Courses.Add runs only after that course's levels are
		// registered.
		string course = "BaaginnersBasics";
		Levels.Register("TutorialStart").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("TutorialTrench").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("TutorialHill").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("MiniFence").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("TripleShot").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("TutorialMud").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("MissingBridge").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("Lumpy").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("TutorialRamps").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);
		
		course = "MossyMoodows";
		Levels.Register("SpiralDescent").SetMeta("Course", course);
		Levels.Register("HopOfFaith").SetMeta("Course", course);
		Levels.Register("LeapOfFaith").SetMeta("Course", course);
		Levels.Register("TutorialHay").SetMeta("Course", course);
		Levels.Register("JumpTheFence").SetMeta("Course", course);
		Levels.Register("BreakingIn").SetMeta("Course", course);
		Levels.Register("WallJump").SetMeta("Course", course);
		Levels.Register("WindyRamp").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("MovingTheGoals").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		course = "MoleInOne";
		Levels.Register("TutorialMole").SetMeta("Course", course);
		Levels.Register("MudCross").SetMeta("Course", course);
		Levels.Register("TwoSides").SetMeta("Course", course);
		Levels.Register("SprinklerEsses").SetMeta("Course", course);
		Levels.Register("MoleIslands").SetMeta("Course", course);
		Levels.Register("LeapingMoles").SetMeta("Course", course);
		Levels.Register("RoundAndRound").SetMeta("Course", course);
		Levels.Register("MuddyWalkway").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("PachinkoOne").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		course = "BaaForTheCourse";
		Levels.Register("LumpyEsses").SetMeta("Course", course);
		Levels.Register("BigLeaps").SetMeta("Course", course);
		Levels.Register("CompleteTheBridge").SetMeta("Course", course);
		Levels.Register("ShirleyStrikesTwo").SetMeta("Course", course);
		Levels.Register("MudFan").SetMeta("Course", course);
		Levels.Register("ShirleyStrikesOne").SetMeta("Course", course);
		Levels.Register("RiskItForABiscuit").SetMeta("Course", course);
		Levels.Register("FigureEight").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("SplitRoutes").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		course = "BendItLikeBitzer";
		Levels.Register("WallSlide").SetMeta("Course", course);
		Levels.Register("Halfpipe").SetMeta("Course", course);
		Levels.Register("PumpkinAlley").SetMeta("Course", course);
		Levels.Register("WindyBridge").SetMeta("Course", course);
		Levels.Register("FanAlley").SetMeta("Course", course);
		Levels.Register("FanField").SetMeta("Course", course);
		Levels.Register("WindyBend").SetMeta("Course", course);
		Levels.Register("LongCurve").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("ClimbingTheWalls").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		course = "Caddysheep";
		Levels.Register("SimpleMaze").SetMeta("Course", course);
		Levels.Register("LongSnake").SetMeta("Course", course);
		Levels.Register("SplitDecision").SetMeta("Course", course);
		Levels.Register("MudClimb").SetMeta("Course", course);
		Levels.Register("Shortfall").SetMeta("Course", course);
		Levels.Register("DoublingBack").SetMeta("Course", course);
		Levels.Register("ThePen").SetMeta("Course", course);
		Levels.Register("ElevatedWalkway").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("HomeSweetHome").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		course = "FairwayToHeaven";
		Levels.Register("HeartFoundation").SetMeta("Course", course);
		Levels.Register("PachinkoTwo").SetMeta("Course", course);
		Levels.Register("OverAndUnder").SetMeta("Course", course);
		Levels.Register("LongShot").SetMeta("Course", course);
		Levels.Register("PiggyCliff").SetMeta("Course", course);
		Levels.Register("Experimentation").SetMeta("Course", course);
		Levels.Register("Puzzling").SetMeta("Course", course);
		Levels.Register("StairClimb").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("Fortress").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		course = "TheLastStraw";
		Levels.Register("MoleMaze").SetMeta("Course", course);
		Levels.Register("ConeDodger").SetMeta("Course", course);
		Levels.Register("TrickyCurves").SetMeta("Course", course);
		Levels.Register("DrainPit").SetMeta("Course", course);
		Levels.Register("LongJump").SetMeta("Course", course);
		Levels.Register("Multistory").SetMeta("Course", course);
		Levels.Register("MoleHunt").SetMeta("Course", course);
		Levels.Register("ChaoticHills").SetMeta("Course", course).unlockAhead = 1;
		Levels.Register("FarIslands").SetMeta("Course", course).unlockAhead = 1;
		Courses.Add(course);

		// Runs once, after every course has been added.
		Courses.Update();

		// The first registered level and course become the defaults and are forced unlocked, so a
		// fresh save always has somewhere to start.
		curLevel = Levels.all[0];
		curCourse = Courses.all[0];
		curLevel.locked = false;
		curCourse.isLocked = false;


		// Every level registered so far is built in, so UserGenerated is cleared here; LoadScene
		// and GetLevelJSON branch on this flag.
		foreach (Level level in Levels.all) {
			level.SetMeta("UserGenerated", false);

			// Par is re-read only when the stored Version is below Levels.version. A version bump
			// therefore refreshes every par once, and later launches skip the parse.
			if (level.GetPersistent("Version", 0) >= Levels.version) continue;

			try {
				TextAsset text = Resources.Load("levels/" + level.id) as TextAsset;
				// A missing file is skipped without writing Version, so the level is retried on
				// the next launch.
				if (text == null) {
					DevPanel.Log("Level " + level.id + " not found in Resources/levels");
					continue;
				}
				JSONClass obj = JSON.Parse(text.text).AsObject;
				// The asset is released as soon as its text has been parsed, since only the par is
				// kept.
				Resources.UnloadAsset(text);

				level.SetPersistent("Par", obj["info"]["par"].AsInt);
				level.SetPersistent("Version", Levels.version);
			}
			catch (Exception e) {
				DevPanel.Log("Error parsing JSON for level " + level.id + " (" + e.Message + ")");
			}
		}
		// Saved once, after the whole loop, rather than once per level.
		Levels.SaveToPlayerPrefs();

		// User levels are set up only after the built-in list is final.
		UserLevels.Init();

		Application.targetFrameRate = 60;
		FacebookAndroid.init(true);

		Analytics.Track("AppLoaded", new Dictionary<string, object> {
			{"version", Build.version}
		});
		// Shot placeholders start at 0 taken and 1 next, before any game screen updates them.
		Translator.SetAutoReplacement("shot", "0");
		Translator.SetAutoReplacement("nextShot", "1");

		StartApp();
	}

	private static void StartApp() {
		OnLanguageChange();

		// From here on, every button without its own handler goes through DefaultClickHandler for
		// feedback.
		ButtonComponent.DefaultClickHandler = DefaultClickHandler;
		Events.Listen("events_update", AppOnUpdate);
		Events.Listen("events_application_pause", OnPause);
		Events.Listen("events_application_resume", OnResume);
	}

	private static void AppOnUpdate() {
	}
	

	////

	private static void SwitchLevel(Level level) {
		if (level == null) return;
		if (LevelEdit.inst == null) return;

		curLevel = level;

		DevPanel.Log("Loading " + curLevel.id);
		LevelEditor.inst.layout.ClearAll();
		LevelEditor.inst.layout.FromJson(JSON.Parse(GetLevelJSON(curLevel)).AsObject, 0, 0);
		// An illegal layout is still loaded; only a warning is logged.
		if (!LevelEdit.inst.layout.IsLegal()) DevPanel.Log("Warning: Level is not legal");
	}

	/// <summary>
	/// Starts from the first registered level and walks every level through the editor on a timed
	/// chain of delayed calls.
	/// </summary>
	private static void SaveAllLevels() {
		if (curLevel == null) return;
		if (LevelEdit.inst == null) return;

		curLevel = Levels.all[0];
		SaveNextLevel();
	}

	/// <summary>
	/// All delays are timed from this call: load now, centre at 4 s, save at 8 s, advance curLevel
	/// at 12 s and recurse at 16 s. For the final level the advance is still scheduled, but no
	/// further step is.
	/// </summary>
	private static void SaveNextLevel() {
		SwitchLevel(curLevel);
		Delays.Invoke(LevelEdit.inst.layout.CentreLayout, 4.0f);
		Delays.Invoke(LevelEdit.inst.SaveToDisk, 8.0f);
		Delays.Invoke(MoveLevelOn, 12.0f);
		if (curLevel.isFinalLevel) return;
		Delays.Invoke(SaveNextLevel, 16.0f);
	}

	private static void MoveLevelOn() {
		curLevel = curLevel.next;
	}


	////

	private static void OnLanguageChange() {
	}


	private static void OnPause() {
		Sounds.PauseAll();
		// Dropping to 1 frame per second keeps the app nearly idle while suspended; OnResume
		// restores the 60 set in Initialise.
		Application.targetFrameRate = 1;
		Analytics.Track("AppSuspended");
	}

	private static void OnResume() {
		Sounds.ResumeAll();
		Application.targetFrameRate = 60;
		Analytics.Track("AppResumed");
	}


	////

	public static void LoadScene(string sceneName) {
		// Until the completion screen has been shown once, every scene request checks progress. If
		// all built-in levels are completed, the pref is saved before the transition and the
		// requested scene is replaced by GameComplete, so that screen appears only once.
		if (PlayerPrefs.GetInt("GameCompleteShown", 0) == 0) {
			bool allLevelsDone = true;
			foreach (Level level in Levels.all) {
				// User-made levels do not count towards finishing the game.
				if (level.GetMeta<bool>("UserGenerated")) continue;
				if (!level.completed) allLevelsDone = false;
			}
			if (allLevelsDone) {
				PlayerPrefs.SetInt("GameCompleteShown", 1);
				PlayerPrefs.Save();
				sceneName = "GameComplete";
			}
		}

		Sounds.Play("transition");
		Transition.To(sceneName);
	}

	private static void PreSceneChange() {
		// Any controller left from the previous scene is destroyed here, whatever scene comes
		// next.
		if (game != null) game.Destroy();
		if (title != null) title.Destroy();
		if (levelEdit != null) levelEdit.Destroy();
		if (courseSelect != null) courseSelect.Destroy();
		if (levelSelect != null) levelSelect.Destroy();
		if (userLevelSelect != null) userLevelSelect.Destroy();
		if (gameComplete != null) gameComplete.Destroy();

		AnimationHelper.RemoveAllAnimations();
		// Runs after the animations are removed, so assets those animations held can be freed too.
		Resources.UnloadUnusedAssets();

		// Clearing the fields keeps the next teardown from destroying the same controllers twice.
		game = null;
		title = null;
		levelEdit = null;
		courseSelect = null;
		levelSelect = null;
		userLevelSelect = null;
		gameComplete = null;
	}

	public static void SceneLoaded() {
		GameObject mainCanvasGO = GameObjects.FindAnywhere("MainCanvas");
		mainCanvasGO.SetActive(true);

		// Each case sets the music state before creating its controller, so a screen starts with
		// the right music already playing.
		switch (Application.loadedLevelName) {
			// Reload is only a pass-through scene, and no controller is built for it.
			case "Reload":
				break;

			case "Blocks":
				// These scenes are not used directly: the teardown event is sent by hand and the
				// matching real scene is loaded with Application.LoadLevel.
				Events.Send("transition_pre_scene_change");
				Application.LoadLevel("Game");
				break;

			case "GUI edit":
				Events.Send("transition_pre_scene_change");
				Application.LoadLevel("Title");
				break;

			case "Title":
				SetMusicState(MusicState.Menu);
				title = new Title();
				break;
			
			case "CourseSelect":
				SetMusicState(MusicState.Menu);
				courseSelect = new CourseSelect();
				break;
			
			case "LevelSelect":
				SetMusicState(MusicState.Menu);
				levelSelect = new LevelSelect();
				break;

			case "Game":
				SetMusicState(MusicState.Game);
				game = new Game();
				break;

			case "LevelEdit":
				SetMusicState(MusicState.LevelEdit);
				levelEdit = new LevelEdit();
				break;

			case "UserLevelSelect":
				SetMusicState(MusicState.Menu);
				userLevelSelect = new UserLevelSelect();
				break;

			case "GameComplete":
				SetMusicState(MusicState.GameWin);
				gameComplete = new GameComplete();
				break;
		}

		// The drag threshold is 0.1 cm in pixels, with a floor of 5. A screen where 0.1 cm is 3.2
		// pixels casts that to 3, which is then raised to 5.
		int minDragThreshold = (int)ScreenSize.centimetersToPixels(0.1f);
		if (minDragThreshold < 5) minDragThreshold = 5;
		GameObject EventSystemGO = GameObjects.FindAnywhere("EventSystem");
		EventSystemGO.GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold = minDragThreshold;

		Analytics.Track("Screen", new Dictionary<string, object> {
			{"id", Application.loadedLevelName}
		});
	}


	////
	
	public static void SetMusicState(MusicState newState) {
		// Music is started only on a change of state. Moving between menu scenes therefore leaves
		// the menu music running without a new Play call.
		if (musicState == newState) return;

		switch (newState) {
			case MusicState.Menu :
				Sounds.Play("menu");
				break;
			
			case MusicState.Game :
				Sounds.Play("level_start");
				break;
			
			case MusicState.LevelEdit :
				Sounds.Play("back_to_edit");
				break;

			case MusicState.GameWin :
				Sounds.Play("gamecomplete");
				break;
		}

		musicState = newState;
	}

	/// <summary>
	/// urlKey is a translator key, not an address: the link comes from the translation table, and
	/// the key, prefixed with Link_, names the analytics event.
	/// </summary>
	public static void OpenURL(string urlKey) {
		Analytics.Track("Link_" + urlKey, new Dictionary<string, object> {
			{"scene", Application.loadedLevelName}
		});

		Application.OpenURL(Translator.Str(urlKey));
	}


	////

	private static void InitSounds() {
		// The pattern throughout is to register numbered variants first, then call
		// AutoRegisterGroup with their shared base name; the GroupSelfCutMode sets how a group
		// acts when it is already playing. The float is the per-sound level, as the ballLandVol
		// and atmosphereVol constants show.
		Sounds.Register("ball/ball_transmit.wav", 0.75f);
		Sounds.Register("ball/ball_fall.wav", 0.1f);
		Sounds.Register("ball/ball_hole1.wav", 0.35f);
		Sounds.Register("ball/ball_hole2.wav", 0.75f);
		Sounds.AutoRegisterGroup("ball_hole", Sounds.GroupSelfCutMode.alwaysPlay);

		const float ballLandVol = 1.0f;
		Sounds.Register("ball/ball_land1.wav", ballLandVol);
		Sounds.Register("ball/ball_land2.wav", ballLandVol);
		Sounds.Register("ball/ball_land3.wav", ballLandVol);
		Sounds.Register("ball/ball_land4.wav", ballLandVol);
		Sounds.Register("ball/ball_land5.wav", ballLandVol);
		Sounds.Register("ball/ball_land6.wav", ballLandVol);
		Sounds.Register("ball/ball_land7.wav", ballLandVol);
		Sounds.Register("ball/ball_land8.wav", ballLandVol);
		Sounds.Register("ball/ball_land9.wav", ballLandVol);
		Sounds.AutoRegisterGroup("ball_land", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("ball/ball_shot1.wav", 0.75f);
		Sounds.Register("ball/ball_shot2.wav", 0.75f);
		Sounds.Register("ball/ball_shot3.wav", 0.75f);
		Sounds.Register("ball/ball_shot4.wav", 0.75f);
		Sounds.AutoRegisterGroup("ball_shot", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("ball/ball_whoosh1.wav", 0.5f);
		Sounds.Register("ball/ball_whoosh2.wav", 0.5f);
		Sounds.AutoRegisterGroup("ball_whoosh", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("characters/hit_shirley1.wav", 0.95f);
		Sounds.Register("characters/hit_shirley2.wav", 0.95f);
		Sounds.AutoRegisterGroup("hit_shirley", Sounds.GroupSelfCutMode.ignoreIfPlaying);

		Sounds.Register("characters/mole_laugh1.wav", 0.75f);
		Sounds.Register("characters/mole_laugh2.wav", 0.75f);
		Sounds.AutoRegisterGroup("mole_laugh", Sounds.GroupSelfCutMode.ignoreIfPlaying);

		Sounds.Register("characters/pig1.wav", 0.75f);
		Sounds.Register("characters/pig2.wav", 0.75f);
		Sounds.AutoRegisterGroup("pig", Sounds.GroupSelfCutMode.ignoreIfPlaying);

		Sounds.Register("characters/shaun1.wav", 0.75f);
		Sounds.Register("characters/shaun2.wav", 0.75f);
		Sounds.Register("characters/shaun3.wav", 0.75f);
		Sounds.AutoRegisterGroup("shaun", Sounds.GroupSelfCutMode.cutIfPlaying);

		Sounds.Register("characters/shaun_annoyed1.wav", 0.55f);
		Sounds.Register("characters/shaun_annoyed2.wav", 0.55f);
		Sounds.AutoRegisterGroup("shaun_annoyed", Sounds.GroupSelfCutMode.cutIfPlaying);

		Sounds.Register("characters/shaun_celebrate1.wav", 0.75f);
		Sounds.Register("characters/shaun_celebrate2.wav", 0.75f);
		Sounds.AutoRegisterGroup("shaun_celebrate", Sounds.GroupSelfCutMode.cutIfPlaying);

		Sounds.Register("characters/shaun_phew.wav", 0.35f);

		Sounds.Register("characters/shaun_quizzical1.wav", 0.75f);
		Sounds.Register("characters/shaun_quizzical2.wav", 0.75f);
		Sounds.AutoRegisterGroup("shaun_quizzical", Sounds.GroupSelfCutMode.cutIfPlaying);

		Sounds.Register("characters/sheep_bigcheer1.wav", 0.85f);
		Sounds.Register("characters/sheep_bigcheer2.wav", 0.85f);
		Sounds.AutoRegisterGroup("sheep_bigcheer", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("characters/sheep_cheer1.wav", 0.55f);
		Sounds.Register("characters/sheep_cheer2.wav", 0.55f);
		Sounds.AutoRegisterGroup("sheep_cheer", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("characters/sheep_chuckle.wav", 0.35f);

		// Builds one group from the four voice groups registered above, so the voice can be
		// addressed as a single name.
		Sounds.RegisterGroupFromGroups("shaun_voice", new List<string> {
			"shaun", "shaun_annoyed", "shaun_celebrate", "shaun_quizzical"
		});

		const float atmosphereVol = 0.15f;
		Sounds.Register("sfx/atmosphere.wav", atmosphereVol, false, true, true);

		Sounds.Register("sfx/clang1.wav", 0.75f);
		Sounds.Register("sfx/clang2.wav", 0.75f);
		Sounds.AutoRegisterGroup("clang", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("sfx/fabricrustle_01.wav");
		Sounds.Register("sfx/fabricrustle_02.wav");
		Sounds.Register("sfx/fabricrustle_03.wav");
		Sounds.AutoRegisterGroup("fabricrustle", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("sfx/fan_loop.wav", 0.75f, false, true, true);
		
		Sounds.Register("sfx/hit_cone.wav", 0.75f);

		Sounds.Register("sfx/hit_pumpkin1.wav", 0.75f);
		Sounds.Register("sfx/hit_pumpkin2.wav", 0.75f);
		Sounds.Register("sfx/hit_pumpkin3.wav", 0.75f);
		Sounds.AutoRegisterGroup("hit_pumpkin", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("sfx/hit_wood.wav", 0.75f);

		Sounds.Register("sfx/mole_in.wav", 0.75f);
		Sounds.Register("sfx/mole_out.wav", 0.75f);

		Sounds.Register("sfx/mud1.wav", 0.75f);
		Sounds.Register("sfx/mud2.wav", 0.75f);
		Sounds.Register("sfx/mud3.wav", 0.75f);
		Sounds.Register("sfx/mud4.wav", 0.75f);
		Sounds.Register("sfx/mud5.wav", 0.75f);
		Sounds.Register("sfx/mud6.wav", 0.75f);
		Sounds.AutoRegisterGroup("mud", Sounds.GroupSelfCutMode.alwaysPlay);


		Sounds.Register("sfx/pop1.wav", 0.75f);
		Sounds.Register("sfx/pop2.wav", 0.75f);
		Sounds.Register("sfx/pop3.wav", 0.75f);
		Sounds.Register("sfx/pop4.wav", 0.75f);
		Sounds.Register("sfx/pop5.wav", 0.75f);
		Sounds.AutoRegisterGroup("pop", Sounds.GroupSelfCutMode.alwaysPlay);



		Sounds.Register("sfx/swoosh1.wav", 0.15f);
		Sounds.Register("sfx/swoosh2.wav", 0.15f);
		Sounds.Register("sfx/swoosh3.wav", 0.15f);
		Sounds.AutoRegisterGroup("swoosh", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("ui/aim_loop.wav", 0.25f, false, true, true);

		Sounds.Register("ui/button.wav", 0.5f);

		Sounds.Register("ui/delete1.wav", 0.75f);
		Sounds.Register("ui/delete2.wav", 0.75f);
		Sounds.Register("ui/delete3.wav", 0.75f);
		Sounds.AutoRegisterGroup("delete", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.Register("ui/par_detent.wav", 0.25f);
		Sounds.Register("ui/popup_out.wav", 0.75f);
		Sounds.Register("ui/popup_in.wav", 0.75f);
		Sounds.Register("ui/star.wav", 0.75f);
		Sounds.Register("ui/success.wav", 0.75f);
		Sounds.Register("ui/ting.wav", 0.3f);
		Sounds.Register("ui/transition.wav", 0.1f);
		Sounds.Register("ui/error.wav", 0.3f);

		// Music entries go through RegisterMusic. SetMusicState plays the back_to_edit,
		// gamecomplete, level_start and menu names from this block.
		Sounds.RegisterMusic("music/back_to_edit1.wav", 0.75f, false);
		Sounds.RegisterMusic("music/back_to_edit2.wav", 0.75f, false);
		Sounds.RegisterMusic("music/back_to_edit3.wav", 0.75f, false);
		Sounds.RegisterMusic("music/back_to_edit4.wav", 0.75f, false);
		Sounds.RegisterMusic("music/back_to_edit5.wav", 0.75f, false);
		Sounds.RegisterMusic("music/back_to_edit6.wav", 0.75f, false);
		Sounds.AutoRegisterGroup("back_to_edit", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.RegisterMusic("music/gamecomplete.wav", 0.75f, false);

		Sounds.RegisterMusic("music/level_start1.wav", 0.75f, false);
		Sounds.RegisterMusic("music/level_start2.wav", 0.75f, false);
		Sounds.AutoRegisterGroup("level_start", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.RegisterMusic("music/level_win1.wav", 0.75f, false);
		Sounds.RegisterMusic("music/level_win2.wav", 0.75f, false);
		Sounds.RegisterMusic("music/level_win3.wav", 0.75f, false);
		Sounds.RegisterMusic("music/level_win4.wav", 0.75f, false);
		Sounds.AutoRegisterGroup("level_win", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.RegisterMusic("music/menu1.wav", 0.75f, false);
		Sounds.RegisterMusic("music/menu2.wav", 0.75f, false);
		Sounds.AutoRegisterGroup("menu", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.RegisterMusic("music/play_again1.wav", 0.75f, false);
		Sounds.RegisterMusic("music/play_again2.wav", 0.75f, false);
		Sounds.AutoRegisterGroup("play_again", Sounds.GroupSelfCutMode.alwaysPlay);

		Sounds.RegisterMusic("music/start_play1.wav", 0.75f, false);
		Sounds.RegisterMusic("music/start_play2.wav", 0.75f, false);
		Sounds.RegisterMusic("music/start_play3.wav", 0.75f, false);
		Sounds.AutoRegisterGroup("start_play", Sounds.GroupSelfCutMode.alwaysPlay);

		// These settings take effect after all music has been registered.
		Sounds.musicCrossFadeIn = 0.1f;
		Sounds.musicCrossFadeOut = 0.5f;
		Sounds.musicVolume = 0.5f;

		// Runs last, so problems with any of the registrations above are reported together.
		Sounds.ReportErrors();
	}

	public static void MoreGamesClicked() {
		// The editor uses the Android link. The checks are separate ifs, so on platforms other
		// than Android and iPhone, outside the editor, nothing opens.
		if (Application.isEditor) {
			OpenURL("MoreGamesAndroidURL");
		}

		if (Application.platform == RuntimePlatform.Android) {
			OpenURL("MoreGamesAndroidURL");
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			OpenURL("MoreGamesIOSURL");
		}
	}

	private static void ActivateGodMode() {
		// Only the tile limit check is lifted; the change is recorded both in the log and in
		// analytics.
		Layout.ignoreLimits = true;
		DevPanel.Log("God mode activated: Tile limits ignored");

		Analytics.Track("CheatActivated", new Dictionary<string, object> {
			{ "cheat", "GodMode" }
		});
	}

	////
	
	private static void DefaultClickHandler(GameObject button) {
		Native.Buzz(10);

		// A button without ButtonProps gets one on its first click, so its defaults decide the
		// sound and the animation.
		ButtonProps buttonProps = button.GetComponent<ButtonProps>();
		if (buttonProps == null) buttonProps = button.AddComponent<ButtonProps>();

		if (buttonProps.animTarget == null) buttonProps.animTarget = button.transform;
		if (buttonProps.defaultSound) Sounds.Play("button");

		// A press animation still running is forced to its end first, so rapid taps restart
		// cleanly instead of stacking scales.
		if (buttonProps.seq != null) HOTween.Complete(buttonProps.seq);
		// The buzz and the click sound still happen when the default animation is turned off.
		if (!buttonProps.defaultAnim) return;

		SequenceParms seqParms = new SequenceParms().AutoKill(true).OnComplete(buttonProps.OnSequenceComplete);
		
		buttonProps.seq = new Sequence(seqParms);
		// The scale pops to 1.3 over 0.05 s, dips to 0.9 over 0.10 s, then settles at 1.0 over
		// 0.15 s, 0.3 s in all; AutoKill drops the sequence when it is done.
		buttonProps.seq.Append(HOTween.To(buttonProps.animTarget, 0.05f, new TweenParms().Prop("localScale", Vector3.one * 1.3f).Ease(EaseType.EaseInQuad)));
		buttonProps.seq.Append(HOTween.To(buttonProps.animTarget, 0.10f, new TweenParms().Prop("localScale", Vector3.one * 0.9f).Ease(EaseType.EaseInOutQuad)));
		buttonProps.seq.Append(HOTween.To(buttonProps.animTarget, 0.15f, new TweenParms().Prop("localScale", Vector3.one * 1.0f).Ease(EaseType.EaseOutQuad)));
		buttonProps.seq.Play();
	}
	
	
	////

	public static string GetLevelJSON(Level level) {
		string jsonStr;

		// User-made levels are read from persistentDataPath as the level id plus ".json". Built-in
		// levels come from the levels resource folder, and the asset is unloaded once its text has
		// been copied out.
		if (level.GetMeta<bool>("UserGenerated")) {
			jsonStr = File.ReadAllText(Path.Combine(Application.persistentDataPath, level.id + ".json"));
		}
		else {
			TextAsset resource = Resources.Load("levels/" + level.id) as TextAsset;
			jsonStr = resource.text;
			Resources.UnloadAsset(resource);
		}

		return jsonStr;
	}

	////
	
	public static void PopupOpened() {
		// Popups share these two cues so every screen sounds the same when one opens or closes.
		Sounds.Play("popup_in");
	}
	public static void PopupClosed() {
		Sounds.Play("popup_out");
	}

	public static void AskForRating() {
		// Runs at most once per time the flag is set, because the flag is cleared right after
		// asking.
		if (!askForRating) return;
		
		DevPanel.Log("Asking user to rate app");
		RateAppManager.AskForRating();
		askForRating = false;
	}
}
