/*
 * Plays holes through commands and checks ball behaviour in the output, where each move shows up
 * as a line with the ball's position and velocity. Place builds god-mode placements, and Velocity
 * and Speed read numbers back, so obstacles can be compared by value: speed lost on grass against
 * mud, sideways speed from a fan, lift from a sprinkler.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Run;

public class PlayTests
{
	// In god mode the tray holds every style: choose one for the first slot, drag it onto the first hole's row at x 1, 2 or 3.
	static string[] Place(string style, int x)
	{
		// x indexes the cell heights, e.g. Place("Pig", 1) drags from the first slot at 445 to
		// 640,368.
		return new[] { "click BtnSlot0", "click Btn" + style, "drag 445 65 640 " + new[] { 0, 368, 437, 490 }[x] };
	}

	// The ball's velocity where a step shows it moved.
	static double[] Velocity(string step)
	{
		// Invariant culture keeps "." as the decimal point whatever the machine's locale; a failed
		// match reports the whole step.
		Match m = Regex.Match(step, @"\+ Level/Ball \(Standard\) at \S+ moving (\S+),(\S+),(\S+)\n");
		Assert.True(m.Success, step);
		return new[] { 1, 2, 3 }.Select(i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
	}

	static double Speed(string step)
	{
		return Math.Sqrt(Velocity(step).Sum(v => v * v));
	}

	[Fact]
	public void PlayAHoleCountsShotsAndSavesItsStars()
	{
		string data = Run.NewData();
		// aim -20 -20 is too weak to shoot, and a quick 0.1 aim shows 82% power without shooting;
		// the full aim after it shoots.
		string output = Run.PlayerIn(data, Cmds(firstHole, "click BtnPlay", "aim -20 -20", "aim -150 -150 0.1", "aim -150 -150",
			"enter veryCloseSensor", "rest", "leave veryCloseSensor", "aim -150 -150", "rest floor", "aim -150 -150", "rest goal",
			"click BtnRetry", "key Escape"));
		Assert.DoesNotContain("(Standard)", Step(output, "aim -20 -20"));
		string quick = Step(output, "aim -150 -150 0.1");
		Assert.Contains("+ MainCanvas/Aim2D/ClampedPoint/Power \"82%\"", quick);
		Assert.DoesNotContain("(Standard)", quick);
		string shot = Step(output, "aim -150 -150");
		// The ghost ball shows while held, and the real ball leaves the tee at 0,0.38,0 when let
		// go.
		Assert.Matches(@"while held:\n(.*\n)*\+ Level/Ball \(Ghost\)(.*\n)*let go:\n(.*\n)*\+ Level/Ball \(Standard\) at 0,0.38,0 moving 6", shot);
		Assert.Contains("sound shaun_quizzical", Step(output, "rest"));
		Assert.Contains("NextShotX \"Shot 2\"", Step(output, "rest"));
		Assert.Contains("NextShotX \"Shot 2\"", Step(output, "rest floor"));
		string won = Step(output, "rest goal");
		// Two shots on a par-2 hole earn 2 stars.
		Assert.Contains("Completed TutorialStart in 2 shots with 0 tiles (par=2, stars=2)", won);
		Assert.Contains("+ MainCanvas/PopupLevelComplete\n", won);
		Assert.Contains("PlayLevelAgain", Step(output, "click BtnRetry"));
		Assert.Contains("NextShotX \"Shot 1\"", Step(output, "click BtnRetry"));
		Assert.Contains("+ MainCanvas/EditMode\n", Step(output, "key Escape"));

		// A new session's level select shows the stored 2 stars, not 3.
		string levels = Run.PlayerIn(data, firstHole.Take(2).ToArray());
		Assert.Contains("TutorialStart/Stars/StarOn2\n", levels);
		Assert.DoesNotContain("TutorialStart/Stars/StarOn3\n", levels);
		Assert.Contains("TutorialTrench/Unlocked\n", levels);
		Assert.Contains("TutorialHill/Locked\n", levels);
	}

	[Fact]
	public void ObstaclesActOnTheBall()
	{
		string[] again = { "key Escape", "click BtnWipe", "click BtnConfirmOK" };
		string output = Run.Player(Cmds("devpanel god", firstHole,
			Place("Block", 2), "drag 445 65 640 490", Place("MoleHole", 2), "drag 445 65 640 490", Place("Pig", 1),
			"click BtnPlay", "aim -150 -150", "hit MoleHole", "wait 1", "rest goal", "click BtnNextLevel", "wait 2",
			Place("Pig", 1), Place("HayBale", 2), Place("Cone", 3),
			"click BtnPlay", "aim -150 -150", "hit HayBale", "hit Cone", "hit Pig/Colliders",
			"animevent Pig/anim SendEvent PIG_LAUNCH_1", "rest", "animevent Pig/anim SendEvent EVENT_PIG_LAUNCH_COMPLETE", again,
			Place("MudBlock", 1), Place("Fan", 2), Place("Sprinkler", 3),
			"click BtnPause", "click BtnPauseClose", "enter Fan", "wait 0.4", "leave Fan", "click BtnPlay", "aim -150 -150", "hit Grass", "wait 0.5", "hit Mud", "wait 0.5",
			"enter Fan", "wait 0.5", "leave Fan", "enter Sprinkler", "wait 0.5", "leave Sprinkler", again,
			Place("Shirley", 1), Place("PumpkinBumper", 2), "click BtnPlay", "aim -150 -150", "hit Shirley", "hit PumpkinBumper", "rest"));

		// The mole hole swallows the ball, with no ball line in that step, and a second later
		// returns it at 3,0.5,0.
		string mole = Step(output, "hit MoleHole");
		Assert.Contains("sound mole_in", mole);
		Assert.DoesNotContain("+ Level/Ball", mole);
		Assert.Contains("+ Level/Ball (Standard) at 3,0.5,0 moving", Step(output, "wait 1"));

		// The hay bale sets the ball's upward speed to exactly 3.
		Assert.Equal(3, Velocity(Step(output, "hit HayBale"))[1]);
		Assert.Contains("sound hit_cone", Step(output, "hit Cone"));
		Assert.NotEqual(Velocity(Step(output, "hit HayBale")), Velocity(Step(output, "hit Cone")));
		// The second hole's pig comes from the pool, and still sends its animation events.
		Assert.Contains("+ Level/Multiball (Multiball)", Step(output, "animevent Pig/anim SendEvent PIG_LAUNCH_1"));
		Assert.DoesNotContain("NextShotX", Step(output, "rest"));
		Assert.Contains("NextShotX \"Shot 2\"", Step(output, "animevent Pig/anim SendEvent EVENT_PIG_LAUNCH_COMPLETE"));

		// Speed lost over the 0.5 s after each hit; mud must cost more than five times what grass
		// does.
		double grass = Speed(Step(output, "hit Grass")) - Speed(Step(output, "wait 0.5", 0));
		double mud = Speed(Step(output, "hit Mud")) - Speed(Step(output, "wait 0.5", 1));
		Assert.True(grass > 0 && mud > 5 * grass, grass + " " + mud);
		// A ball at rest stays at rest after a pause.
		Assert.DoesNotContain("+ Level/Ball", Step(output, "wait 0.4"));
		// Half a second in the fan cuts x velocity by more than 4, and the sprinkler lifts y
		// velocity above 15.
		Assert.True(Velocity(Step(output, "wait 0.5", 2))[0] < Velocity(Step(output, "enter Fan", 1))[0] - 4);
		Assert.True(Velocity(Step(output, "wait 0.5", 3))[1] > 15);

		// Shirley adds two multiballs, and after the bumper the next shot only comes with the
		// rest.
		Assert.Equal(2, Regex.Matches(Step(output, "hit Shirley"), @"\+ Level/Multiball \(Multiball\)").Count);
		Assert.Contains("sound hit_pumpkin", Step(output, "hit PumpkinBumper"));
		Assert.NotEqual(Velocity(Step(output, "hit Shirley")), Velocity(Step(output, "hit PumpkinBumper")));
		Assert.Contains("NextShotX \"Shot 2\"", Step(output, "rest", 1));
	}

	[Fact]
	public void ActionReplayRecordsPlayAndShowsReplays()
	{
		// Recording starts at the second click of BtnPlay, the one that begins play. It stops at
		// the goal with course, hole, par, shots and stars set as metadata, and the replay button
		// plays the recording back.
		string output = Run.Player(Cmds("click CreatorLocked/BtnWatchReplay", firstHole, "click BtnPlay", "aim -150 -150", "rest goal", "click BtnActionReplay"));
		Assert.Contains("Everyplay.ShowWithPath(/feed/game)", Step(output, "click CreatorLocked/BtnWatchReplay"));
		Assert.Contains("Everyplay.StartRecording()", Step(output, "click BtnPlay", 1));
		Assert.Contains("Everyplay.StopRecording()\nEveryplay.SetMetadata(course_name, Baaginner's Basics)\nEveryplay.SetMetadata(hole_name, 1)\n"
			+ "Everyplay.SetMetadata(par, 2)\nEveryplay.SetMetadata(shots, 1)\nEveryplay.SetMetadata(stars, 3)\n", Step(output, "rest goal"));
		Assert.Contains("Everyplay.PlayLastRecording()", Step(output, "click BtnActionReplay"));
	}
}
