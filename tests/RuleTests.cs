/*
 * Exercises the game's rules in-process and, through Run.Player, the built player as a separate
 * process driven by scripted commands. The in-process tests cover tile stacking legality, layout
 * problem checks, tile limits, layout JSON round trips, and level and course progress. NewLayout
 * resets the engine into a fresh temp data folder and builds an empty layout whose tiles Put
 * parents to the shared static holder. WithOwnLevels swaps the global level and course lists for
 * empty ones during a test and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.draritec.lib;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class RuleTests
{
	/// <summary>
	/// Reassigned by every NewLayout, so Put always parents tiles to the most recently built
	/// layout's holder.
	/// </summary>
	static GameObject holder;

	static Layout NewLayout(string limits = "")
	{
		// A new empty data folder keeps progress saved by other tests out of this one.
		Engine.Reset(Run.NewData());
		// ignoreLimits is static, so it is cleared here in case an earlier test left it set.
		Layout.ignoreLimits = false;
		Engine.CreateSceneObject("Scene", typeof(Materials));
		holder = new GameObject("Blocks");
		var layout = new Layout(null, holder);
		// The limits argument is spliced raw into the JSON object, so callers pass comma-separated
		// pairs such as "\"Block\":1" for one user Block; the tile list starts empty.
		layout.FromJson(JSON.Parse("{\"info\":{\"version\":" + Levels.version + "},\"limits\":{" + limits + "},\"tiles\":[]}").AsObject);
		return layout;
	}

	// "Style[:Facing][!]" at x: "!" makes a user tile, others are fixed
	static Tile Put(Layout layout, string spec, int x = 0)
	{
		// Example: "Curve:East!" trims to "Curve:East", giving p = ["Curve", "East"]; with no
		// facing part the tile faces North.
		string[] p = spec.TrimEnd('!').Split(':');
		var facing = p.Length > 1 ? (Tile.Facing)Enum.Parse(typeof(Tile.Facing), p[1]) : Tile.Facing.North;
		// The last argument is true for fixed tiles, so only specs ending in "!" make user tiles;
		// the tests expect Create to return null when a placement is refused.
		return Tile.Create(layout, (Tile.Style)Enum.Parse(typeof(Tile.Style), p[0]), holder, new GridLocation(x, 0), facing, !spec.EndsWith("!"));
	}

	/// <summary>
	/// Each stack is built bottom-up on one spot and only its last tile is checked: a user Block
	/// needs a Foundation beneath it, and a Curve on a Curve must share its facing. Above a Goal, a
	/// Block with four Spacers between them is illegal, but with five it is legal.
	/// </summary>
	[Theory]
	[InlineData("Block", true)]
	[InlineData("Block!", false)]
	[InlineData("Spacer", false)]
	[InlineData("Foundation Foundation", false)]
	[InlineData("Foundation Block!", true)]
	[InlineData("Foundation Block Ramp Block", false)]
	[InlineData("Foundation Block Ramp Block Block", false)]
	[InlineData("Foundation Curve", false)]
	[InlineData("Foundation Block Curve Curve", true)]
	[InlineData("Foundation Block Curve Curve:East", false)]
	[InlineData("Foundation Block Curve Diagonal", true)]
	[InlineData("Foundation Block Curve Block", false)]
	[InlineData("Foundation Block Diagonal Curve", false)]
	[InlineData("Foundation Block SteepRampA SteepRampB", true)]
	[InlineData("Foundation Block SteepRampA:West SteepRampB", false)]
	[InlineData("Foundation Block SteepRampA Block", false)]
	[InlineData("Foundation MoleHole", false)]
	[InlineData("Foundation Block MoleHole", true)]
	[InlineData("Foundation Goal Spacer Spacer Spacer Spacer Block", false)]
	[InlineData("Foundation Goal Spacer Spacer Spacer Spacer Spacer Block", true)]
	public void StackingRulesDecideWhetherTheTopTileIsLegal(string stack, bool legal)
	{
		// A Block limit of one keeps Create from refusing the "Block!" specs.
		Layout layout = NewLayout("\"Block\":1");
		Tile top = null;
		// With no x given, every tile lands at (0, 0) and stacks on the one before.
		foreach (string spec in stack.Split(' ')) top = Put(layout, spec);
		Assert.Equal(legal, top.isLegal);
	}

	[Fact]
	public void MovingOrRotatingATileRechecksItsLegality()
	{
		Layout layout = NewLayout("\"Block\":1");
		Put(layout, "Foundation", 1);
		Tile block = Put(layout, "Block!", 0);
		Assert.False(block.isLegal);
		// SetLocation takes a world position; (1.2, -0.3) is expected to snap to grid x 1 over the
		// Foundation, which makes the block legal.
		block.SetLocation(new Vector3(1.2f, 0, -0.3f));
		Assert.Equal(1, block.location.x);
		Assert.True(block.isLegal);

		Put(layout, "Foundation", 2);
		Put(layout, "Block", 2);
		// The West curve below makes a North curve on top illegal; Rotate(-1) turns it from North
		// to West, and legality is rechecked.
		Put(layout, "Curve:West", 2);
		Tile curve = Put(layout, "Curve", 2);
		Assert.False(curve.isLegal);
		curve.Rotate(-1);
		Assert.Equal(Tile.Facing.West, curve.facing);
		Assert.True(curve.isLegal);
	}

	[Fact]
	public void LayoutReportsItsProblemsInOrderAndRemovesIllegalTiles()
	{
		// CheckForProblems reports one problem at a time, in this order: NoTee, NoGoal, NoLimits,
		// IllegalBlocks, and finally None.
		Layout layout = NewLayout();
		Assert.Equal(Layout.Problem.NoTee, layout.CheckForProblems());
		Put(layout, "Foundation", 0);
		Tile tee = Put(layout, "Tee", 0);
		Assert.Equal(Layout.Problem.NoGoal, layout.CheckForProblems());
		Put(layout, "Foundation", 1);
		Put(layout, "Goal", 1);
		Assert.True(layout.IsLegal());
		Assert.Equal(Layout.Problem.NoLimits, layout.CheckForProblems());

		// A Block on a Ramp is illegal, so this stack turns the layout illegal.
		Put(layout, "Foundation", 2);
		Put(layout, "Ramp", 2);
		Put(layout, "Block", 2);
		layout.par = 4;
		Assert.Equal(Layout.Problem.IllegalBlocks, layout.CheckForProblems());
		Assert.False(layout.IsLegal());
		// With false, the illegal Block and par both stay; with true, the Block is removed and par
		// is reset to 0, which leaves the Ramp on top.
		layout.RemoveIllegalTiles(false);
		Assert.Equal(Layout.Problem.IllegalBlocks, layout.CheckForProblems());
		Assert.Equal(4, layout.par);
		layout.RemoveIllegalTiles(true);
		Assert.Equal(0, layout.par);
		Assert.Equal(Tile.Style.Ramp, layout.GetStack(2, 0).top.style);
		Assert.Equal(Layout.Problem.NoLimits, layout.CheckForProblems());

		layout.AdjustLimit(Tile.Style.Block, 1);
		Assert.Equal(Layout.Problem.None, layout.CheckForProblems());
		Assert.True(layout.IsLegal());

		// A second Tee is refused, so the original tee stays the layout's tee.
		Assert.Null(Put(layout, "Tee", 1));
		Assert.Same(tee, layout.tee);
		// Six tiles remain: Foundation and Tee, Foundation and Goal, Foundation and Ramp.
		Assert.Equal(6, layout.allTiles.Count);
	}

	[Fact]
	public void TileLimitsCountOnlyUserTiles()
	{
		Layout layout = NewLayout();
		// Limits are clamped: -1 becomes 0 and 150 becomes 99. Styles at 0 drop out of
		// TilesAllowed, so the total is 2 + 99 = 101.
		layout.AdjustLimit(Tile.Style.Block, 2);
		layout.AdjustLimit(Tile.Style.Ramp, -1);
		layout.AdjustLimit(Tile.Style.Curve, 150);
		Assert.Equal(0, layout.TilesMax(Tile.Style.Ramp));
		Assert.Equal(99, layout.TilesMax(Tile.Style.Curve));
		Assert.Equal(new[] { Tile.Style.Block, Tile.Style.Curve }, layout.TilesAllowed());
		Assert.Equal(101, layout.TotalTilesInLimits());

		for (int x = 0; x < 3; x++) Put(layout, "Foundation", x);
		// Fixed tiles don't count against limits; only the two user Blocks use up the limit of 2.
		Put(layout, "Block", 0);
		Tile a = Put(layout, "Block!", 1);
		Assert.NotNull(Put(layout, "Block!", 2));
		Assert.Equal(0, layout.TilesRemaining(Tile.Style.Block));
		Assert.Null(Put(layout, "Block!", 2));
		a.Destroy();
		Assert.Equal(1, layout.TilesRemaining(Tile.Style.Block));
		Assert.NotNull(Put(layout, "Block!", 1));

		// A user Curve on bare ground at x 5 is illegal, and RemoveIllegalTiles with its default
		// argument removes it.
		Tile ground = Put(layout, "Curve!", 5);
		Assert.False(ground.isLegal);
		layout.RemoveIllegalTiles();
		Assert.DoesNotContain(ground, layout.allTiles);
		// Both user Blocks go, so 2 remain, and the tiles left are three Foundations plus the
		// fixed Block.
		layout.ClearUserTiles();
		Assert.Equal(2, layout.TilesRemaining(Tile.Style.Block));
		Assert.Equal(4, layout.allTiles.Count);
	}

	/// <summary>
	/// Flattens all stacks into "Style@x,z:Facing" words, with "!" marking user tiles, so two
	/// layouts can be compared as strings.
	/// </summary>
	static string Describe(Layout layout)
	{
		return string.Join(" ", layout.stacks.Values.SelectMany(s => s.tiles).Select(t => t.style + "@" + t.location.x + "," + t.location.z + ":" + t.facing + (t.isFixed ? "" : "!")));
	}

	[Fact]
	public void LayoutJsonRoundTripKeepsTilesLimitsInfoAndMoleHoleOrder()
	{
		Layout layout = NewLayout();
		// The apostrophe and quotes check that the title survives JSON escaping.
		layout.title = "Sheep's \"Dip\"";
		layout.creator = "Bitzer";
		layout.tutorialID = "DragTiles";
		layout.AdjustLimit(Tile.Style.Block, 2);
		layout.AdjustLimit(Tile.Style.Fan, 1);
		layout.par = 3;
		// Foundations are placed out of x order, and the mole holes go in at x 5 before x 3, so
		// the copy must keep moleHoles in insertion order rather than position order.
		Put(layout, "Foundation", 3);
		Put(layout, "Foundation", 0);
		Put(layout, "Tee:East", 0);
		Put(layout, "Foundation", 5);
		Put(layout, "Block", 3);
		Put(layout, "Block!", 5);
		Put(layout, "MoleHole", 5);
		Put(layout, "MoleHole:South", 3);
		Put(layout, "Foundation", 6);
		Put(layout, "Goal:West", 6);

		string json = layout.AsJson().ToJSON(0);
		Layout copy = NewLayout();
		copy.FromJson(JSON.Parse(json).AsObject);

		Assert.Equal(Describe(layout), Describe(copy));
		Assert.Equal(new[] { 5, 3 }, copy.moleHoles.Select(t => t.location.x));
		foreach (Tile.Style style in Enum.GetValues(typeof(Tile.Style)))
			Assert.Equal(layout.TilesMax(style), copy.TilesMax(style));
		Assert.Equal(new[] { "Sheep's \"Dip\"", "Bitzer", "3", "DragTiles" }, new[] { copy.title, copy.creator, copy.par.ToString(), copy.tutorialID });
		// The tee is the second tile of stack (0, 0), above its Foundation, so the loaded layout
		// must point tee at that same tile object.
		Assert.Same(copy.GetStack(0, 0).tiles[1], copy.tee);
		Assert.Equal(Tile.Style.Goal, copy.goals.Single().style);
		Assert.Equal(1, copy.TilesUsed(Tile.Style.Block));

		// A user mole hole beyond its limit is left out.
		Layout over = NewLayout();
		// The limits object is empty, so nothing allows the user MoleHole.
		over.FromJson(JSON.Parse("{\"limits\":{},\"tiles\":[{\"style\":\"MoleHole\",\"facing\":\"North\",\"isFixed\":false}]}").AsObject);
		Assert.Empty(over.allTiles);
	}

	/// <summary>
	/// The finally block restores the lists even when the test fails. It also resets the private
	/// static forceUnlockAll flag by reflection, so no forced unlock carries over to later tests.
	/// </summary>
	static void WithOwnLevels(Action test)
	{
		List<Level> levels = Levels.all;
		List<Course> courses = Courses.all;
		Levels.all = new List<Level>();
		Courses.all = new List<Course>();
		try {
			test();
		} finally {
			Levels.all = levels;
			Courses.all = courses;
			typeof(Courses).GetField("forceUnlockAll", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}
	}

	static Level[] Register(string course, int count)
	{
		// Levels get ids course + index, such as id0 and id1, each tagged with its course in the
		// "Course" meta.
		return Enumerable.Range(0, count).Select(i => Levels.Register(course + i).SetMeta("Course", course)).ToArray();
	}

	[Fact]
	public void CompletingUnlocksAheadAndProgressSurvivesAReload()
	{
		string data = Run.NewData();
		// A unique id keeps these level ids from colliding with saved data of other runs.
		string id = "rules" + Guid.NewGuid().ToString("N");
		WithOwnLevels(() => {
			Engine.Reset(data);
			Level[] l = Register(id, 6);
			// Completing l[0] with unlockAhead 2 leaves l[1] and l[2] unlocked, while l[3] to l[5]
			// stay locked.
			l[0].unlockAhead = 2;
			l[3].unlockAhead = -1;
			l[0].completed = true;
			l[0].stars = 2;
			// Stars drop from 2 to 1, yet the test expects 2 to be kept.
			l[0].stars = 1;
			Levels.SaveToPlayerPrefs();
			Assert.Equal(new[] { false, false, false, true, true, true }, l.Select(x => x.locked));
			Assert.Equal(2, l[0].stars);

			// Switching to another data folder and back forces fresh Level objects with the same
			// ids to reload what was saved.
			Engine.Reset(Run.NewData());
			Engine.Reset(data);
			var again = l.Select(x => { var y = new Level { id = x.id }; y.LoadFromPlayerPrefs(); return y; }).ToArray();
			Assert.Equal(new[] { false, false, false, true, true, true }, again.Select(x => x.locked));
			Assert.True(again[0].completed);
			Assert.Equal(2, again[0].stars);

			// Completing l[4] with unlockAhead 0 unlocks nothing past it, so l[5] stays locked.
			l[4].unlockAhead = 0;
			l[4].completed = true;
			Levels.SaveToPlayerPrefs();
			Assert.True(l[5].locked);

			// Once l[3], with unlockAhead -1, is completed, every level is expected to be
			// unlocked.
			l[3].completed = true;
			Levels.SaveToPlayerPrefs();
			Assert.All(l, x => Assert.False(x.locked));
		});
	}

	[Fact]
	public void CourseStarsAndUnlockingFollowItsHoles()
	{
		string id = "rules" + Guid.NewGuid().ToString("N");
		WithOwnLevels(() => {
			Engine.Reset(Run.NewData());
			Level[] a = Register(id + "A", 4);
			Level[] b = Register(id + "B", 2);
			Register(id + "C", 1);
			foreach (string c in new[] { "A", "B", "C" }) Courses.Add(id + c);
			Courses.Update();
			Course[] all = Courses.all.ToArray();
			// Only the first course starts unlocked.
			Assert.Equal(new[] { false, true, true }, all.Select(c => c.isLocked));

			// Cleared first so the assertion below shows that completing course A set it.
			App.askForRating = false;
			foreach (Level l in a) { l.completed = true; l.stars = 1; }
			Courses.Update();
			Assert.True(App.askForRating);
			Assert.Equal(new[] { false, false, true }, all.Select(c => c.isLocked));
			// Course stars follow its holes: all at 1 gives 1, two at 2 and two at 1 gives 2, and
			// all at 3 gives 3. Course B, with one of its two holes done, shows 0.
			Assert.Equal(1, all[0].stars);
			a[0].stars = a[1].stars = 2;
			Courses.Update();
			Assert.Equal(2, all[0].stars);
			foreach (Level l in a) l.stars = 3;
			b[0].completed = true;
			b[0].stars = 3;
			Courses.Update();
			Assert.Equal(3, all[0].stars);
			Assert.Equal(0, all[1].stars);

			Courses.UnlockAll();
			Courses.Update();
			Assert.All(all, c => Assert.False(c.isLocked));
		});
	}

	static string PlayFirstHole(params string[] then)
	{
		// Four menu clicks reach the first hole and start play, then the given commands follow.
		return Run.Player(new[] { "click BtnPlay", "click BaaginnersBasics/Unlocked/BtnPlayCourse", "click TutorialStart/Unlocked/BtnPlay", "click BtnPlay" }.Concat(then).ToArray());
	}

	[Fact]
	public void FinishedShotsOnTheFloorDoNotCountNearMissesDoTheGoalWinsAndRetryStartsOver()
	{
		string output = PlayFirstHole("aim -150 -150", "rest floor", "aim -150 -150", "enter veryCloseSensor", "rest", "aim -150 -150", "rest goal", "click BtnRetry", "aim -150 -150", "rest");
		// Splitting on "> rest" also cuts at "> rest floor" and "> rest goal". That makes parts[1]
		// the floor shot, parts[2] the near miss, parts[3] the goal, and parts[4] the first shot
		// after retry.
		string[] parts = output.Split("> rest");
		// The floor shot isn't counted, so the next shot is still "Shot 1".
		Assert.Contains("NextShotX \"Shot 1\"", parts[1]);
		Assert.Contains("NextShotX \"Shot 2\"", parts[2]);
		Assert.DoesNotContain("LevelComplete", parts[2]);
		Assert.Contains("LevelComplete: course=BaaginnersBasics, level=TutorialStart, hole=1, tilesUsed=0", parts[3]);
		Assert.Contains("shots=2, stars=2", parts[3]);
		Assert.Contains("PopupLevelComplete/CurShotsXAndParY \"Shots: 2  Par: 2\"", parts[3]);
		// After retry the count restarts, so one shot leads to "Shot 2" again and no completion.
		Assert.Contains("NextShotX \"Shot 2\"", parts[4]);
		Assert.DoesNotContain("LevelComplete", parts[4]);
	}

	[Fact]
	public void ProvingACustomLevelShowsTheTestCompletePopup()
	{
		string output = Run.Player("click BtnCreator", "click BtnNewLevel", "type PopupRenameLevel/NameBox/Name Mine", "click BtnRenameOK", "click BtnTest", "click BtnPlay", "aim -150 -150", "rest goal");
		// Everything printed from the winning shot onward.
		string won = output.Substring(output.IndexOf("> rest goal"));
		Assert.Contains("TestComplete: fixedTiles=7, tilesUsed=0, shots=1", won);
		Assert.Contains("+ MainCanvas/PopupTestComplete/LevelTitle \"MINE\"", won);
		Assert.DoesNotContain("LevelComplete", won);
	}
}
