/*
 * Runs the game without a screen, from text commands. The constructor resets Engine, gives it a
 * scene setup, a physics callback and a sound printer, then loads the Title level and runs one
 * second. Do parses one command line, sends simulated input or physics events through Engine and
 * lets time pass. Most commands answer with Show(false), which lists what changed on screen since
 * the snapshot kept in screen. Triggers the ball has entered are kept in inside, and Stay, given
 * to Engine as its physics callback, sends each of them a Stay phase while a hole is played.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
	/// <summary>
	/// The length of one frame at 60 frames a second; Drag uses it to turn seconds into steps.
	/// </summary>
	const float frame = 1f / 60f;
	/// <summary>
	/// The snapshot from the last Show, which the next Show diffs against: each key is a printed
	/// line, and each value is the first Text of that object or null.
	/// </summary>
	Dictionary<string, string> screen = new Dictionary<string, string>();
	/// <summary>
	/// Touch adds a trigger here on Enter and removes it on Exit.
	/// </summary>
	List<GameObject> inside = new List<GameObject>();
	
	public Player(string dataPath)
	{
		Engine.Reset(dataPath);
		Engine.sceneSetup = SetupScene;
		Engine.physics = Stay;
		Engine.heard = clip => Console.WriteLine("sound " + clip);
		Application.LoadLevel("Title");
		Engine.Run(1f);
	}

	/// <summary>
	/// Each scene gets one object named Scene carrying the shared scripts, with Reload added only
	/// in the Reload scene. Editor points and inventory slots are then placed, and the popups each
	/// scene starts without are hidden.
	/// </summary>
	static void SetupScene(string scene)
	{
		var scripts = new List<Type> { typeof(Materials), typeof(Curves), typeof(Meshes), typeof(Bootstrap) };
		if (scene == "Reload") scripts.Add(typeof(Reload));
		Engine.CreateSceneObject("Scene", scripts.ToArray());
		if (scene == "LevelEdit") {
			// The chained assignment puts TargetPoint and LookPoint at the same point.
			GameObject.Find("TargetPoint").transform.position = GameObject.Find("LookPoint").transform.position = new Vector3(2, 0, 0);
			GameObject.Find("FollowPoint").transform.position = new Vector3(-2, 4, 0);
		}
		if (scene == "Game" || scene == "LevelEdit") {
			var panel = (RectTransform)GameObject.Find("MainCanvas/LevelEditor/Inventory/Panel").transform;
			panel.position = new Vector3(640, 65, 0);
			panel.sizeDelta = new Vector2(560, 110);
			// Group n has n slots centred on x 640, 130 pixels apart: for n = 3 they sit at 510,
			// 640 and 770, and for n = 4 at 445, 575, 705 and 835.
			for (int n = 1; n <= 4; n++)
				for (int i = 0; i < n; i++) panel.Find("Slots" + n + "/Slot" + i).position = new Vector3(640 + (i - (n - 1) / 2f) * 130, 65, 0);
		}
		if (scene == "Game") {
			GameObject.Find("MainCanvas/EditMode/BtnWipe").transform.position = new Vector3(1210, 650, 0);
		}
		string[] popups = scene == "Game" ? new[] { "PopupTestComplete", "PopupConfirm", "PopupHelp" }
			: scene == "LevelEdit" ? new[] { "PopupProblem", "PopupEditSettings", "PopupRenameLevel", "PopupEditBlocks", "PopupHelp" }
			: scene == "UserLevelSelect" ? new[] { "PopupRenameLevel", "PopupEditLevel" } : new string[0];
		foreach (string popup in popups) GameObject.Find("MainCanvas/" + popup).SetActive(false);
	}

	public static readonly string help = string.Join("\n",
		"help                      this list",
		"wait [seconds]            let time pass (default 1)",
		"click NAME|PATH [shift]   press a shown button by name, or by path such as MainCanvas/BtnPlay",
		"tap X Y                   touch the screen at pixel X,Y and let go",
		"drag X1 Y1 X2 Y2 [sec]    touch at X1,Y1, move to X2,Y2, let go",
		"aim DX DY [sec]           press on the ball's aim point, drag by DX,DY pixels (shows the screen then), let go",
		"key KEY [shift]           press a key (Escape, Delete, C, LeftArrow...), with shift held if asked",
		"type NAME TEXT            type TEXT into an input field and end the edit",
		"slide NAME VALUE          move a slider",
		"hit NAME                  the ball collides with a named object",
		"enter NAME                the ball enters a named trigger and stays in it",
		"leave NAME                the ball leaves a named trigger",
		"rest [goal|floor]         the ball comes to rest where it is, in the goal, or on the floor",
		"animevent NAME FUNC [ARG] an animation event: calls FUNC(ARG) on a named object (AnimationHelper: SendEvent TYPE)",
		"pause | resume            the app is suspended or comes back; prints the frame rate and sounds playing",
		"defocus                   the app loses focus",
		"devpanel god|unlock       the dev panel's god mode or unlock-all control",
		"show                      the active objects under the canvas, with their texts, the course's tiles and the balls",
		"quit                      end");

	public string Do(string line)
	{
		// Splitting drops runs of spaces; a blank line or one starting with # gives an empty
		// answer.
		string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#")) return "";
		// Only the command word is lowercased; names and texts keep their case.
		string cmd = a[0].ToLowerInvariant();
		if (Game.inst == null && new[] { "aim", "hit", "enter", "leave", "rest" }.Contains(cmd)) return "no hole is being played";
		// An unknown object name gives a message here instead of an exception further on.
		if (a.Length > 1 && new[] { "click", "type", "slide", "hit", "enter", "leave", "animevent" }.Contains(cmd) && Find(a[1]) == null) return a[1] + " is not found";
		switch (cmd) {
			case "help": return help;
			case "wait": Engine.Run(a.Length > 1 ? F(a[1]) : 1f); break;
			case "click": {
				GameObject go = Find(a[1]);
				if (!go.activeInHierarchy) return a[1] + " is not shown";
				Click(go, a.Length > 2 && a[2] == "shift");
				break;
			}
			// A tap is a drag to the same point over 0.05 seconds, which Drag rounds to 3 frames.
			case "tap": Drag(new Vector3(F(a[1]), F(a[2]), 0), new Vector3(F(a[1]), F(a[2]), 0), 0.05f); break;
			case "drag": Drag(new Vector3(F(a[1]), F(a[2]), 0), new Vector3(F(a[3]), F(a[4]), 0), a.Length > 5 ? F(a[5]) : 0.5f); break;
			case "aim": {
				Vector3 from = Game.inst.aimView.aimBlock.transform.position;
				// With held set, Drag returns the changes seen while the pointer is down, so the
				// Show after it lists only what changed after release.
				return (Drag(from, from + new Vector3(F(a[1]), F(a[2]), 0), a.Length > 3 ? F(a[3]) : 0.6f, true) + Show(false)).Trim();
			}
			case "key": Key(a[1], a.Length > 2 && a[2] == "shift"); break;
			case "type": {
				InputField field = Find(a[1]).GetComponent<InputField>();
				// Words are joined with single spaces, so runs of spaces in the text become one.
				field.text = string.Join(" ", a.Skip(2));
				// The end of the edit is raised by hand with the new text, so onEndEdit listeners
				// run.
				field.onEndEdit.Invoke(field.text);
				Engine.Run(0.5f);
				break;
			}
			case "slide": Find(a[1]).GetComponent<Slider>().value = F(a[2]); Engine.Run(0.5f); break;
			case "hit": Engine.Collide(Ball(), Find(a[1]), "Enter"); Engine.Run(0.1f); break;
			case "enter": case "leave": Touch(Find(a[1]), cmd == "enter" ? "Enter" : "Exit"); Engine.Run(0.1f); break;
			case "rest": Rest(a.Length > 1 ? a[1] : ""); break;
			// ARG goes as a string, or null when absent; an object without that method is skipped
			// silently.
			case "animevent": Find(a[1]).SendMessage(a[2], a.Length > 3 ? a[3] : null, SendMessageOptions.DontRequireReceiver); Engine.Run(0.5f); break;
			case "pause":
			case "resume":
				Engine.Pause(cmd == "pause");
				Engine.Run(0.5f);
				int playing = Engine.Objects().SelectMany(o => o.GetComponents<AudioSource>()).Count(s => s.isPlaying);
				return ("frame rate " + Application.targetFrameRate + ", sounds playing " + playing + "\n" + Show(false)).Trim();
			case "defocus": Engine.Focus(false); Engine.Run(0.1f); Engine.Focus(true); break;
			// Any argument other than god triggers unlock-all.
			case "devpanel": if (a[1] == "god") com.draritec.lib.DevPanel.GodMode(); else com.draritec.lib.DevPanel.UnlockAll(); Engine.Run(0.5f); break;
			case "show": return Show(true);
			default: return "unknown command: " + a[0] + " (try help)";
		}
		return Show(false);
	}

	static float F(string s)
	{
		// Invariant culture makes the dot the decimal separator on any locale; bad text throws a
		// FormatException.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The part before the first slash is matched against object names, and an active match wins
	/// over an inactive one; the rest is looked up as a child path, so Inventory/Panel gives the
	/// child Panel of an object named Inventory. MainCanvas/ plus the whole name is tried only when
	/// no object has the first name.
	/// </summary>
	public static GameObject Find(string name)
	{
		string[] parts = name.Split(new[] { '/' }, 2);
		GameObject found = Engine.Objects().Where(o => o.name == parts[0]).OrderByDescending(o => o.activeInHierarchy).FirstOrDefault();
		if (found == null) return GameObject.Find("MainCanvas/" + name);
		Transform child = parts.Length > 1 ? found.transform.Find(parts[1]) : found.transform;
		return child == null ? null : child.gameObject;
	}

	static GameObject Ball()
	{
		return Game.inst.ball;
	}

	/// <summary>
	/// Shift is held from one frame before onClick until just after it, and is released before the
	/// half second that follows.
	/// </summary>
	void Click(GameObject go, bool shift)
	{
		Button button = go.GetComponent<Button>();
		Engine.SetKey(KeyCode.LeftShift, shift);
		Engine.Frame();
		button.onClick.Invoke();
		Engine.SetKey(KeyCode.LeftShift, false);
		Engine.Run(0.5f);
	}

	/// <summary>
	/// The pointer presses at from for one frame, then moves while held in equal steps, one per
	/// frame, ending exactly at to. Zero seconds still gives one step, and 0.5 seconds gives 30.
	/// With held, the screen is read before release.
	/// </summary>
	string Drag(Vector3 from, Vector3 to, float seconds, bool held = false)
	{
		Engine.SetMouse(from, true);
		Engine.Frame();
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / frame));
		for (int i = 1; i <= frames; i++) {
			Engine.SetMouse(Vector3.Lerp(from, to, (float)i / frames), true);
			Engine.Frame();
		}
		string shown = held ? "while held:\n" + Show(false) + "\nlet go:\n" : "";
		Engine.SetMouse(to, false);
		Engine.Run(0.5f);
		return shown;
	}

	void Key(string name, bool shift)
	{
		// The name is matched without regard to case; a name that is no KeyCode throws.
		KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		if (shift) Engine.SetKey(KeyCode.LeftShift, true);
		Engine.SetKey(key, true);
		Engine.Frame();
		Engine.SetKey(key, false);
		if (shift) Engine.SetKey(KeyCode.LeftShift, false);
		Engine.Run(0.5f);
	}

	/// <summary>
	/// The ball is put on the floor or ground and moved into or out of the first goal's sensor. It
	/// and every active Multiball are then stopped, and two seconds pass.
	/// </summary>
	void Rest(string where)
	{
		GameObject ball = Ball();
		Settle(ball, where == "floor" ? Layers.floorLayer : Layers.groundLayer);
		GameObject goal = Game.inst.layout.goals[0].clip;
		Touch(goal.GetComponent<Goal>().goalSensor, where == "goal" ? "Enter" : "Exit");
		foreach (GameObject b in Engine.Objects().Where(o => o.name == "Multiball" && o.activeInHierarchy).Concat(new[] { ball })) {
			if (b != ball) Settle(b, Layers.groundLayer);
			b.GetComponent<Rigidbody>().velocity = Vector3.zero;
		}
		Engine.Run(2f);
		// After a floor rest, once the two seconds have run, the ball is put back on the ground.
		if (where == "floor") Settle(ball, Layers.groundLayer);
	}

	/// <summary>
	/// Exit is sent for each tracked collision, walking a copy of the list, and then Enter for the
	/// first active object on the layer. First throws if no active object is on that layer.
	/// </summary>
	static void Settle(GameObject ball, int layer)
	{
		foreach (Collision c in ball.GetComponent<com.draritec.lib.components.TrackCollisions>().collisions.ToArray())
			Engine.Collide(ball, c.gameObject, "Exit");
		Engine.Collide(ball, Engine.Objects().First(o => o.layer == layer && o.activeInHierarchy), "Enter");
	}

	void Touch(GameObject trigger, string phase)
	{
		Engine.Trigger(Ball(), trigger, phase);
		// Removing before adding keeps at most one entry per trigger.
		inside.Remove(trigger);
		if (phase == "Enter") inside.Add(trigger);
	}

	void Stay()
	{
		inside.RemoveAll(t => t == null);
		// Nothing is sent while no hole is played, since Ball reads Game.inst.
		if (Game.inst != null) foreach (GameObject t in inside.ToArray()) Engine.Trigger(Ball(), t, "Stay");
	}

	/// <summary>
	/// Active blocks on the touchable layer are listed with position and rounded yaw, balls with
	/// style, position and velocity to two decimals, and objects whose path contains Canvas with
	/// their first Text. With all set, every entry is printed indented; otherwise new or changed
	/// entries get + and vanished keys get -. Either way the new snapshot replaces screen.
	/// </summary>
	public string Show(bool all)
	{
		var now = new Dictionary<string, string>();
		foreach (GameObject go in Engine.Objects()) {
			if (!go.activeInHierarchy) continue;
			if (go.layer == Layers.touchableBlockLayer) {
				Vector3 p = go.transform.position;
				now[string.Format(CultureInfo.InvariantCulture, "{0} at {1},{2},{3} facing {4}", Path(go), p.x, p.y, p.z, Mathf.RoundToInt(go.transform.rotation.eulerAngles.y))] = null;
			}
			BallHandler[] ball = go.GetComponents<BallHandler>();
			if (ball.Length > 0) {
				Vector3 p = go.transform.position, v = go.GetComponent<Rigidbody>().velocity;
				string key = string.Format(CultureInfo.InvariantCulture, "{0} ({1}) at {2:0.##},{3:0.##},{4:0.##} moving {5:0.##},{6:0.##},{7:0.##}", Path(go), ball[0].style, p.x, p.y, p.z, v.x, v.y, v.z);
				string first = key;
				// Balls with the same description get numbered keys, such as "#2" for the second.
				for (int n = 2; now.ContainsKey(key); n++) key = first + " #" + n;
				now[key] = null;
			}
			if (!Path(go).Contains("Canvas")) continue;
			Text[] text = go.GetComponents<Text>();
			now[Path(go)] = text.Length > 0 ? text[0].text : null;
		}
		var lines = new List<string>();
		foreach (var kv in now.OrderBy(kv => kv.Key, StringComparer.Ordinal)) {
			string was;
			bool seen = screen.TryGetValue(kv.Key, out was);
			// A changed text shows once with + and the new text; no - line appears because the key
			// still exists.
			if (all || !seen || was != kv.Value) lines.Add((all ? "  " : "+ ") + kv.Key + (kv.Value != null ? " \"" + kv.Value + "\"" : ""));
		}
		if (!all) lines.AddRange(screen.Keys.Where(k => !now.ContainsKey(k)).OrderBy(k => k, StringComparer.Ordinal).Select(k => "- " + k));
		screen = now;
		return string.Join("\n", lines);
	}

	static string Path(GameObject go)
	{
		// The full hierarchy path, parent names first, joined with slashes.
		return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
	}
}
