/*
 * Drives the game through scripted commands and checks the level editor by the lines each command
 * adds to the output: "+" lines for objects that appear and "-" lines for ones that go. One test
 * builds the first hole from its limited inventory, tries god mode's open tray, and takes the goal
 * out of a new level. The other edits a creator level, clears each problem popup its test button
 * raises, saves, and reopens it. Step indices count commands from 1, with firstHole filling steps
 * 1 to 3.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Run;

public class EditorTests
{
	// Screen points: slots at their RectTransforms (y 65), the bin at 1210,650; cells by the main camera's projection
	// (game: (1,0) 640,368, (2,0) 640,437, (3,0) 640,490; creator: view centre (2,0) 640,360, (2,1) 530,360).
	static readonly string[] newLevel = { "devpanel unlock", "click BtnCreator", "click BtnNewLevel", "type PopupRenameLevel/NameBox/Name My Hole", "click BtnRenameOK", "wait 1" };

	// The output of each command in turn: [0] is the start, [n] the nth command's.
	static string[] Steps(string output)
	{
		// Splitting on the newline-and-prompt separator strips the newline that ended each piece's
		// last line; adding it back lets Shows match that line like any other.
		return output.Split("\n> ").Select(s => s + "\n").ToArray();
	}

	/// <summary>
	/// Each expected text must be followed by a newline, so it has to end a line: Count "1" is not
	/// met by a line ending Count "10".
	/// </summary>
	static void Shows(string step, params string[] lines)
	{
		foreach (string line in lines) Assert.Contains(line + "\n", step);
	}

	[Fact]
	public void BuildAHoleFromTheInventoryWithinItsLimits()
	{
		// {0} is the slot and {1} the amount left; in this hole slot 0 holds Blocks and slot 1
		// Ramps, so Format(count, 0, 3) is three Blocks in stock.
		string count = "MainCanvas/LevelEditor/Inventory/Panel/Slots3/Slot{0}/BtnSlot{0}/Amount/Count \"{1}\"";
		// Slot 0 (x 510) goes onto cells 1, 2, 3 and then 2 again, which its three tiles can't
		// cover; slot 1 (640) puts a Ramp over cell 2 and slot 2 (770) a Curve. A tap then turns
		// the ramp, a drag moves a block, the ramp goes to the bin, a block goes back to its slot,
		// and play, edit and wipe follow.
		string[] s = Steps(Run.Player(firstHole.Concat(new[] {
			"drag 510 65 640 368", "drag 510 65 640 437", "drag 510 65 640 490", "drag 510 65 640 437",
			"drag 640 65 640 437", "drag 770 65 516 368", "tap 640 485", "drag 640 393 735 490",
			"drag 640 485 1210 650", "drag 735 490 640 65", "click BtnPlay", "click BtnEdit", "click BtnWipe", "click BtnConfirmOK" }).ToArray()));
		// Step 3 is the hole loading: the tee at the origin, 3 Blocks and 1 Ramp in stock.
		Shows(s[3], "+ Level/Blocks/Tee at 0,0.25,0 facing 90", "+ " + string.Format(count, 0, 3), "+ " + string.Format(count, 1, 1));
		Shows(s[4], "+ Level/Blocks/Block at 1,0.25,0 facing 0", "+ " + string.Format(count, 0, 2));
		// The third block empties slot 0 (3, 2, 1, 0) and marks it unavailable.
		Shows(s[6], "+ Level/Blocks/Block at 3,0.25,0 facing 0", "+ " + string.Format(count, 0, 0), "+ MainCanvas/LevelEditor/Inventory/Panel/Slots3/Slot0/BtnSlot0/BG_Unavailable");
		Shows(s[7], "No more Block tiles left");
		Assert.DoesNotContain("Level/Blocks", s[7]);
		Shows(s[8], "+ Level/Blocks/Ramp at 2,0.5,0 facing 0", "+ " + string.Format(count, 1, 0));
		Shows(s[9], "+ Level/Blocks/Curve at 1,0,1 facing 0");
		// Tapping a placed ramp replaces it with the same piece turned 90 degrees.
		Shows(s[10], "+ Level/Blocks/Ramp at 2,0.5,0 facing 90", "- Level/Blocks/Ramp at 2,0.5,0 facing 0");
		// Dragging from the block on cell 1 to 735,490 moves it to 3,0,-1 rather than copying it.
		Shows(s[11], "+ Level/Blocks/Block at 3,0,-1 facing 0", "- Level/Blocks/Block at 1,0.25,0 facing 0");
		Shows(s[12], "- Level/Blocks/Ramp at 2,0.5,0 facing 90", "+ " + string.Format(count, 1, 1));
		// Dropping a piece on the bin or back on its slot both refund one tile to that slot.
		Shows(s[13], "- Level/Blocks/Block at 3,0,-1 facing 0", "+ " + string.Format(count, 0, 1));
		Shows(s[14], "- Level/Blocks/Curve at 1,0,1 facing 0", "+ MainCanvas/PlayMode");
		// Wiping after confirmation clears the two blocks left and restores slot 0 to all 3.
		Shows(s[17], "- Level/Blocks/Block at 2,0.25,0 facing 0", "- Level/Blocks/Block at 3,0.25,0 facing 0", "+ " + string.Format(count, 0, 3));

		// In god mode the inventory has four slots showing a plus instead of an amount; choosing
		// Block from the tray for slot 1 places nothing until it is dragged from slot 1 at x 575.
		s = Steps(Run.Player(new[] { "devpanel god" }.Concat(firstHole).Concat(new[] { "click BtnSlot1", "click BtnBlock", "drag 575 65 640 437" }).ToArray()));
		Shows(s[4], "+ MainCanvas/LevelEditor/Inventory/Panel/Slots4/Slot3/BtnSlot3/Plus");
		Shows(s[5], "+ MainCanvas/LevelEditor/Inventory/Tray/Contents/BtnBlock");
		Shows(s[6], "- MainCanvas/LevelEditor/Inventory/Panel/Slots4/Slot1/BtnSlot1/Plus");
		Assert.DoesNotContain("Level/Blocks", s[6]);
		Shows(s[7], "+ Level/Blocks/Block at 2,0.25,0 facing 0");

		// Once the new level's goal is dragged back to the inventory, starting play fails to load
		// the layout and play mode never opens.
		s = Steps(Run.Player(newLevel.Concat(new[] { "drag 640 480 640 65", "key Escape", "click BtnStartPlay", "click BtnPlay" }).ToArray()));
		Shows(s[7], "- Level/Blocks/Goal at 4,0.25,0 facing 90");
		Shows(s[9], "Layout.FromJson: No goals found");
		Assert.DoesNotContain("PlayMode", s[10]);
	}

	[Fact]
	public void CreatorEditsTestsAndSavesALevel()
	{
		// The same data directory is reused by the second session below, so it reopens the saved
		// level.
		string data = Run.NewData();
		string output = Run.PlayerIn(data, newLevel.Concat(new[] {
			"click LevelEditor/BtnBlock", "drag 640 378 530 360", "tap 530 358", "key Delete", "drag 640 168 640 65", "click BtnTest", "click BtnProblemClose",
			"click LevelEditor/BtnTee", "key C", "key RightArrow", "click BtnSettings", "click BtnRename", "type PopupRenameLevel/NameBox/Name Renamed Hole", "click BtnRenameOK",
			"click LevelEditor/BtnRamp", "click LevelEditor/BtnBlock", "click BtnTest", "click BtnDeleteIllegalBlocks",
			"click BtnSetTiles", "click BtnRemoveBlock", "click BtnRemoveBlock", "click BtnRemoveBlock", "click BtnRemoveRamp", "click BtnRemoveCurve", "click BtnEditBlocksDone",
			"click BtnTest", "click BtnSetBlocks", "click BtnAddBlock", "click BtnRemoveBlock", "click BtnEditBlocksDone", "click BtnTest", "click BtnProblemContinue",
			"click BtnPlay", "aim -150 -150", "rest goal", "slide PopupTestComplete/SetParSlider/Slider 5", "click BtnDone" }).ToArray());
		string[] s = Steps(output);
		// The level's id, taken from the first "ID:" in the output, names its json and png files.
		string id = Regex.Match(output, "ID: (\\S+)").Groups[1].Value;
		Shows(s[7], "+ Level/Blocks/Block at 2,0.25,0 facing 0");
		// Dragging from the view centre to 530,360 moves the block from x 2, z 0 to x 2, z 1; the
		// tap then turns it and Delete removes it.
		Shows(s[8], "+ Level/Blocks/Block at 2,0,1 facing 0");
		Shows(s[9], "+ Level/Blocks/Block at 2,0,1 facing 90");
		Shows(s[10], "- Level/Blocks/Block at 2,0,1 facing 90");
		Shows(s[11], "- Level/Blocks/Tee at 0,0.25,0 facing 90");
		Shows(s[12], "+ MainCanvas/PopupProblem/NoTee");
		Shows(s[14], "+ Level/Blocks/Tee at 2,0.25,0 facing 90");
		// Key C moves the new tee to 0 and adds a goal at 2; RightArrow then shifts both by one.
		Shows(s[15], "+ Level/Blocks/Tee at 0,0.25,0 facing 90", "+ Level/Blocks/Goal at 2,0.25,0 facing 90");
		Shows(s[16], "+ Level/Blocks/Tee at 1,0.25,0 facing 90", "+ Level/Blocks/Goal at 3,0.25,0 facing 90");
		Shows(s[17], "+ MainCanvas/PopupEditSettings/LevelTitle \"MY HOLE\"");
		Shows(s[21], "+ Level/Blocks/Ramp at 2,0.25,0 facing 90");
		Shows(s[22], "+ Level/Blocks/Block at 2,0.5,0 facing 90");
		// A block stacked on the ramp (y 0.5) makes the test report illegal blocks, and the
		// popup's delete button removes it.
		Shows(s[23], "+ MainCanvas/PopupProblem/IllegalBlocks");
		Shows(s[24], "- Level/Blocks/Block at 2,0.5,0 facing 90");
		// The third remove takes away the Block's remove button; adding one later brings it back,
		// and removing that one takes it away again.
		Shows(s[28], "- MainCanvas/ScrollerRemove/Contents/BtnRemoveBlock");
		// Each test after the tile edits stops at the no-limits popup, and continuing past it
		// saves both the json and the thumbnail.
		Shows(s[32], "+ MainCanvas/PopupProblem/NoLimits");
		Shows(s[34], "+ MainCanvas/ScrollerRemove/Contents/BtnRemoveBlock");
		Shows(s[35], "- MainCanvas/ScrollerRemove/Contents/BtnRemoveBlock");
		Shows(s[37], "+ MainCanvas/PopupProblem/NoLimits");
		Shows(s[38], "Saved to " + Path.Combine(data, id + ".json"), "Saved thumbnail to " + Path.Combine(data, id + ".png"));
		Shows(s[41], "Tested " + id + " in 1 shots with 0 tiles", "+ MainCanvas/PopupTestComplete/LevelTitle \"RENAMED HOLE\"");
		Shows(s[42], "+ MainCanvas/PopupTestComplete/SetParSlider/Slider/ParValue \"5\"");
		// Par 5 from the slider is stored in PlayerPrefs under a key built from the level id.
		Assert.Contains("\"levels_" + id + "_persistent_Par\":5", File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
		string json = File.ReadAllText(Path.Combine(data, id + ".json"));
		// Only the tee and the ramp are saved, both fixed: the tee at x 1 after the arrow shift,
		// the ramp at 2,0 facing East.
		Assert.Matches("\"style\": \"Tee\",\\s*\"isFixed\": \"True\",\\s*\"x\": \"1\"", json);
		Assert.Matches("\"style\": \"Ramp\",\\s*\"isFixed\": \"True\",\\s*\"x\": \"2\",\\s*\"z\": \"0\",\\s*\"facing\": \"East\"", json);
		Assert.DoesNotContain("\"Block\"", json);
		// The thumbnail must begin with the PNG file signature.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(data, id + ".png")).Take(4));

		// Losing focus, leaving settings with Escape and quitting the editor each save the level;
		// RightArrow moves the tee from x 1 to 2, which the last assertion reads back.
		s = Steps(Run.PlayerIn(data, "devpanel unlock", "click BtnCreator", "click " + id + "/Unlocked/BtnPlay", "click BtnStartEdit", "key RightArrow", "defocus",
			"click BtnSettings", "click BtnRename", "type PopupRenameLevel/NameBox/Name Final Hole", "click BtnRenameOK", "key Escape",
			"click " + id + "/Unlocked/BtnPlay", "click BtnStartEdit", "click BtnQuit"));
		Shows(s[3], "+ MainCanvas/PopupEditLevel/LevelTitle \"RENAMED HOLE\"");
		Shows(s[6], "Saved to " + Path.Combine(data, id + ".json"));
		Shows(s[11], "Saved to " + Path.Combine(data, id + ".json"));
		Shows(s[12], "+ MainCanvas/PopupEditLevel/LevelTitle \"FINAL HOLE\"");
		Shows(s[14], "Saved to " + Path.Combine(data, id + ".json"));
		Assert.Matches("\"style\": \"Tee\",\\s*\"isFixed\": \"True\",\\s*\"x\": \"2\"", File.ReadAllText(Path.Combine(data, id + ".json")));
	}
}
