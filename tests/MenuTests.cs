/*
 * Runs the player through menu flows (title, course and level select, pause, the creator list and
 * game completion) and checks screen changes, popups, analytics events and outside calls in the
 * output. Step picks a named command's output, with an index for a later repeat of that command, 0
 * being the first. Count counts literal occurrences of a text. Tests that hand a data directory to
 * PlayerIn run a second session on it to check what persisted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Run;

public class MenuTests
{
	/// <summary>
	/// Starts play, takes one full-strength shot and lets the ball rest in the goal.
	/// </summary>
	static readonly string[] win = { "click BtnPlay", "aim -150 -150", "rest goal" };

	static string[] Holes(int count)
	{
		// Each hole is win plus BtnNextLevel, so Holes(9) is 36 commands.
		return Enumerable.Repeat(Cmds(win, "click BtnNextLevel"), count).SelectMany(h => h).ToArray();
	}

	static int Count(string output, string text)
	{
		// Escaping makes the text literal, so dots and brackets in it match themselves.
		return Regex.Matches(output, Regex.Escape(text)).Count;
	}

	[Fact]
	public void StartRegistersCoursesLogsMissingLevelAndShowsTitle()
	{
		string level = Path.Combine(AppContext.BaseDirectory, "Resources", "levels", "TutorialTrench.json");
		// With the level file moved away, startup logs it as missing; the finally puts it back
		// even if Player throws.
		File.Move(level, level + ".away");
		string output;
		try {
			output = Run.Player("click Sounds/Typo", "hit Goal", "click BtnPlay");
		} finally {
			File.Move(level + ".away", level);
		}
		Assert.Contains("Level TutorialTrench not found in Resources/levels", output);
		Assert.Contains("Sounds/Typo is not found", output);
		Assert.Contains("no hole is being played", Step(output, "hit Goal"));
		Assert.Contains("CustomEvent(Screen: id=Title)", output);
		Assert.Contains("MainCanvas/CreatorLocked", output);
		string courses = Step(output, "click BtnPlay");
		Assert.Contains("Screen: id=CourseSelect", courses);
		// Of eight courses only the first is unlocked; the trailing newline matches the entry
		// lines and not their children.
		Assert.Equal(1, Count(courses, "/Unlocked\n"));
		Assert.Equal(7, Count(courses, "/Locked\n"));
		Assert.Contains("BaaginnersBasics/Unlocked", courses);
	}

	[Fact]
	public void TitleOpensLinksReplaysCreatorAndQuitsOnBack()
	{
		// The first Escape leaves the creator; the second returns from course select to the title,
		// now showing the unlocked creator; the third quits.
		string output = Run.Player("click BtnPrivacyPolicy", "click BtnOfficialWebsite", "click BtnMoreGames", "click BtnWatchReplay",
			"click BtnCreator", "key Escape", "devpanel unlock", "click BtnPlay", "key Escape", "key Escape");
		Assert.Contains("OpenURL: https://www.aardman.com/privacy-policy/", output);
		Assert.Contains("OpenURL: https://www.shaunthesheep.com/", output);
		Assert.Contains("OpenURL: https://play.google.com/store/apps/developer?id=Aardman+Animations", output);
		Assert.Contains("Everyplay.ShowWithPath(/feed/game)", Step(output, "click BtnWatchReplay"));
		Assert.Contains("Screen: id=UserLevelSelect", Step(output, "click BtnCreator"));
		Assert.Contains("+ MainCanvas/CreatorUnlocked", Step(output, "key Escape", 1));
		Assert.Contains("Application.Quit", Step(output, "key Escape", 2));
	}

	[Fact]
	public void CompletingACourseUnlocksTheNextAndAsksForARatingOnce()
	{
		// firstHole and nine holes finish the first course; the first Escape reaches course
		// select, the second the title, and the later Play must not ask for a rating again.
		string output = Run.Player(Cmds(firstHole, Holes(9), "key Escape", "key Escape", "click BtnPlay"));
		string courses = Step(output, "key Escape");
		Assert.Contains("Screen: id=CourseSelect", courses);
		Assert.Contains("MossyMoodows/Unlocked", courses);
		Assert.Contains("MoleInOne/Locked", courses);
		Assert.Contains("EtceteraAndroid.askForReview(0, 0, 48, \"Enjoying Puzzle Putt?\"", courses);
		Assert.Contains("+ MainCanvas/CreatorUnlocked", Step(output, "key Escape", 1));
		Assert.Equal(1, Count(output, "askForReview"));
	}

	[Fact]
	public void LevelSelectShowsStarsAndLocksAndShiftChooseEdits()
	{
		string data = Run.NewData();
		// A 3-star win on the first hole unlocks the next one and leaves the third locked.
		string output = Run.PlayerIn(data, Cmds(firstHole, win, "click BtnLevelSelect", "key Escape"));
		string levels = Step(output, "click BtnLevelSelect");
		Assert.Contains("TutorialStart/Stars/StarOn3", levels);
		Assert.Contains("TutorialTrench/Unlocked", levels);
		Assert.Contains("TutorialHill/Locked", levels);
		Assert.Contains("Screen: id=CourseSelect", Step(output, "key Escape"));
		// A new session on the same data still shows the stars; adding shift to a level's play
		// click opens it in the editor.
		output = Run.PlayerIn(data, "click BtnPlay", "click BaaginnersBasics/Unlocked/BtnPlayCourse", "click TutorialTrench/Unlocked/BtnPlay shift");
		Assert.Contains("TutorialStart/Stars/StarOn3", output);
		Assert.Contains("Screen: id=LevelEdit", Step(output, "click TutorialTrench/Unlocked/BtnPlay shift"));
	}

	[Fact]
	public void PauseStopsPlayMutesPersistAndBackClosesPopupsFirst()
	{
		string data = Run.NewData();
		// Resting in the goal while paused doesn't complete the hole, but the next rest, after
		// Escape has closed the pause popup, does. The sound and music switches turned off here
		// must still be off in the second session.
		string output = Run.PlayerIn(data, Cmds(firstHole, "click BtnPlay", "aim -150 -150", "click BtnPause", "rest goal",
			"click BtnSFX", "click BtnMusic", "key Escape", "rest goal", "click BtnRetry", "click BtnPause", "click BtnHelp",
			"key Escape", "key Escape", "key Escape"));
		Assert.Contains("Shots: 1  Par: 2", Step(output, "click BtnPause"));
		Assert.DoesNotContain("Completed", Step(output, "rest goal"));
		Assert.Contains("+ MainCanvas/PopupPause/BtnSFX/IconOff", Step(output, "click BtnSFX"));
		Assert.Contains("- MainCanvas/PopupPause\n", Step(output, "key Escape"));
		Assert.Contains("Completed TutorialStart in 1 shots", Step(output, "rest goal", 1));
		Assert.Contains("PlayLevelAgain", Step(output, "click BtnRetry"));
		Assert.Contains("+ MainCanvas/PopupHelp", Step(output, "click BtnHelp"));
		Assert.Contains("- MainCanvas/PopupHelp", Step(output, "key Escape", 1));
		Assert.Contains("+ MainCanvas/EditMode", Step(output, "key Escape", 2));
		Assert.Contains("Screen: id=LevelSelect", Step(output, "key Escape", 3));
		output = Run.PlayerIn(data, Cmds(firstHole, "click BtnPause", "click BtnPauseClose", "click BtnPause", "click BtnLevelSelect"));
		Assert.Contains("BtnSFX/IconOff", output);
		Assert.Contains("BtnMusic/IconOff", output);
		Assert.Contains("- MainCanvas/PopupPause\n", Step(output, "click BtnPauseClose"));
		Assert.Contains("Screen: id=LevelSelect", Step(output, "click BtnLevelSelect"));
	}

	[Fact]
	public void CreatorListsLevelsNineAPageAndMakesPlaysAndEditsThem()
	{
		string data = Run.NewData();
		// Nine levels L1 to L9, each left with Escape, then a tenth, My Hole, whose editor opens
		// at the tenth RenameOK (index 9).
		var make = Enumerable.Range(1, 9).SelectMany(i => new[] { "click BtnNewLevel", "type PopupRenameLevel/NameBox/Name L" + i, "click BtnRenameOK", "key Escape" });
		string output = Run.PlayerIn(data, Cmds("click BtnCreator", make.ToArray(), "click BtnNewLevel", "type PopupRenameLevel/NameBox/Name My Hole", "click BtnRenameOK"));
		Assert.Contains("+ MainCanvas/NoLevelsCreated", Step(output, "click BtnCreator"));
		Assert.Contains("Screen: id=LevelEdit", Step(output, "click BtnRenameOK", 9));
		string id = Regex.Match(output, "Creating new level \"My Hole\", ID: (\\S+)").Groups[1].Value;
		// A new level's file starts as an exact copy of the New.json template.
		Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "levels", "New.json")), File.ReadAllText(Path.Combine(data, id + ".json")));
		string btn = "click " + id + "/Unlocked/BtnPlay";
		// Clicking the level's entry opens a popup with share, play and edit choices; Escape comes
		// back from each.
		output = Run.PlayerIn(data, "click BtnCreator", btn, "click BtnShareLevel", "key Escape", btn, "click BtnStartPlay", "key Escape", btn, "click BtnStartEdit", "key Escape", "key Escape");
		Assert.Equal(2, Regex.Matches(Step(output, "click BtnCreator"), "Container0/user_[^/\\n]+\\n").Count);
		Assert.Contains("LevelTitle \"MY HOLE\"", Step(output, btn));
		Assert.Contains("Level sharing not implemented", Step(output, "click BtnShareLevel"));
		Assert.Contains("- MainCanvas/PopupEditLevel\n", Step(output, "key Escape"));
		Assert.Contains("Screen: id=Game", Step(output, "click BtnStartPlay"));
		Assert.Contains("Screen: id=UserLevelSelect", Step(output, "key Escape", 1));
		Assert.Contains("Screen: id=LevelEdit", Step(output, "click BtnStartEdit"));
		// The fourth Escape (index 3) goes from the list back to the title.
		Assert.Contains("Screen: id=Title", Step(output, "key Escape", 3));
	}

	[Fact]
	public void GameCompleteShowsOnceAfterEveryHole()
	{
		string[] courses = { "BaaginnersBasics/TutorialStart", "MossyMoodows/SpiralDescent", "MoleInOne/TutorialMole", "BaaForTheCourse/LumpyEsses",
			"BendItLikeBitzer/WallSlide", "Caddysheep/SimpleMaze", "FairwayToHeaven/HeartFoundation", "TheLastStraw/MoleMaze" };
		// For each course: back to course select, open the course, start its first hole and play
		// nine holes.
		var all = courses.SelectMany(c => Cmds("key Escape", "click " + c.Split('/')[0] + "/Unlocked/BtnPlayCourse", "click " + c.Split('/')[1] + "/Unlocked/BtnPlay", Holes(9)));
		string data = Run.NewData(), copy = Run.NewData();
		// Skip(1) drops the first Escape because BtnPlay already shows course select, and
		// SkipLast(1) drops the final BtnNextLevel, so the run ends on the last completion.
		string output = Run.PlayerIn(data, Cmds("click BtnPlay", all.Skip(1).SkipLast(1).ToArray()));
		Assert.Contains("Completed FarIslands", output);
		Assert.DoesNotContain("GameComplete", output);
		// A copy of the progress made before the completion screen has shown lets a second session
		// check that it appears just once, even with the creator visited first.
		File.Copy(Path.Combine(data, "PlayerPrefs.txt"), Path.Combine(copy, "PlayerPrefs.txt"));
		output = Run.PlayerIn(data, "click BtnPlay", "click BtnMoreGames", "key Escape");
		Assert.Contains("Screen: id=GameComplete", Step(output, "click BtnPlay"));
		Assert.Contains("Link_MoreGamesAndroidURL: scene=GameComplete", Step(output, "click BtnMoreGames"));
		Assert.Contains("Screen: id=LevelSelect", Step(output, "key Escape"));
		output = Run.PlayerIn(copy, "click BtnPlay", "click BtnCreator", "key Escape", "click BtnPlay");
		Assert.Contains("Screen: id=UserLevelSelect", Step(output, "click BtnCreator"));
		Assert.Equal(1, Count(output, "Screen: id=GameComplete"));
		Assert.Contains("Screen: id=CourseSelect", Step(output, "click BtnPlay", 1));
	}

	[Fact]
	public void DevPanelGodModeIgnoresLimitsAndUnlockAllOpensCourses()
	{
		// Dev god and unlock open every course and show a plus in each slot instead of an amount.
		string output = Run.Player("devpanel god", "devpanel unlock", "click BtnPlay", "click BaaginnersBasics/Unlocked/BtnPlayCourse", "click TutorialStart/Unlocked/BtnPlay",
			"click BtnSlot0", "key Escape");
		Assert.Contains("Everyplay whitelist ignored", output);
		Assert.Contains("God mode activated: Tile limits ignored", output);
		Assert.Equal(8, Count(Step(output, "click BtnPlay"), "/Unlocked\n"));
		string game = Step(output, "click TutorialStart/Unlocked/BtnPlay");
		Assert.Contains("BtnSlot0/Plus", game);
		Assert.DoesNotContain("Amount", game);
		Assert.Contains("Tray/Contents/BtnPig", Step(output, "click BtnSlot0"));
		Assert.Contains("- MainCanvas/LevelEditor/Inventory/Panel/Slots4/Slot0/Selected", Step(output, "key Escape"));
	}

	[Fact]
	public void AppPauseAndResumeTellSoundsFrameRateAndAnalytics()
	{
		string output = Run.Player(Cmds(firstHole, "pause", "resume"));
		// Suspending drops the frame rate to 1 and stops sounds; resuming restores 60 and one
		// playing sound.
		Assert.Contains("CustomEvent(AppSuspended: )\nframe rate 1, sounds playing 0", Step(output, "pause"));
		Assert.Contains("CustomEvent(AppResumed: )\nframe rate 60, sounds playing 1", Step(output, "resume"));
	}

	[Fact]
	public void TrackedEventsReachAnalyticsWithTheirData()
	{
		string output = Run.Player(Cmds("click BtnPrivacyPolicy", firstHole, win));
		Assert.Contains("CustomEvent(AppLoaded: version=1.0.0)", output);
		Assert.Contains("CustomEvent(Link_PrivacyURL: scene=Title)", output);
		Assert.Contains("CustomEvent(Screen: id=Game)", output);
		// Seconds vary between runs, so only that field is matched as any number.
		Assert.Matches("CustomEvent\\(LevelComplete: course=BaaginnersBasics, level=TutorialStart, hole=1, tilesUsed=0, seconds=[\\d.]+, par=2, shots=1, stars=3\\)", output);
	}
}
