/*
 * Exercises library helpers (events, delays, touches, shake detection, sounds, UI physics, remote
 * data updates, files, colours and coordinates) directly against the Engine harness, advancing
 * time with Engine.Frame and Engine.Run instead of playing scenes. Each test starts with Fresh,
 * which resets the engine onto a new data directory. Hear records chosen events into heard, and
 * Dispose removes those listeners so they can't fire in later tests. Time-based assertions count
 * on whole frames at 60 a second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using com.draritec.lib;
using com.draritec.lib.components;
using UnityEngine;
using Xunit;

public class LibraryTests : IDisposable
{
	/// <summary>
	/// Each entry is an event type, followed by the x of a Vector2 payload when there is one, e.g.
	/// "event_tap 115".
	/// </summary>
	List<string> heard = new List<string>();
	/// <summary>
	/// Every handler Hear registers, kept so Dispose can hand the same delegate back to
	/// Events.Forget.
	/// </summary>
	List<KeyValuePair<string, Action<object>>> listening = new List<KeyValuePair<string, Action<object>>>();

	public void Dispose() {
		foreach (var pair in listening) Events.Forget(pair.Key, pair.Value);
	}

	/// <summary>
	/// Resets the engine onto a new data directory, sends test_wake and runs one frame before the
	/// test body, then returns the directory for tests that need files.
	/// </summary>
	static string Fresh() {
		string dir = Run.NewData();
		Engine.Reset(dir);
		Events.Send("test_wake");
		Engine.Frame();
		return dir;
	}

	void Hear(params string[] types) {
		foreach (string type in types) {
			// Each handler captures its own type, so one list collects several event kinds in
			// arrival order.
			Action<object> handler = data => heard.Add(type + (data is Vector2 ? " " + ((Vector2)data).x : ""));
			listening.Add(new KeyValuePair<string, Action<object>>(type, handler));
			Events.Listen(type, handler);
		}
	}

	[Fact]
	public void AccelSendsShakeStartPeaksAndEnd() {
		Fresh();
		Hear(Accel.EVENT_SHAKE_START, Accel.EVENT_SHAKE_PEAK, Accel.EVENT_SHAKE_END);
		Engine.acceleration = new Vector3(0, -1, 0);
		Accel.Start();
		// Across 60 frames x spikes to 2 on every sixth frame (0, 6, ... 54), ten spikes over a
		// resting -1 in y; at least 8 must register as peaks.
		for (int i = 0; i < 60; i++) {
			Engine.acceleration = new Vector3(i % 6 == 0 ? 2 : 0, -1, 0);
			Engine.Frame();
		}
		Assert.True(Accel.isShaking);
		Engine.acceleration = new Vector3(0, -1, 0);
		// Three seconds at rest must end the shake before Stop, so the end event comes last.
		Engine.Run(3);
		Accel.Stop();
		Assert.Equal(Accel.EVENT_SHAKE_START, heard[0]);
		Assert.True(heard.Count(e => e == Accel.EVENT_SHAKE_PEAK) >= 8);
		Assert.Equal(Accel.EVENT_SHAKE_END, heard.Last());
	}

	[Fact]
	public void UpdaterFetchesKeepsPerVersionAndFallsBack() {
		Fresh();
		// Binding to port 0 makes the OS pick a free port; the probe stops again so the
		// HttpListener can take it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port, failed = 0, got = -1, fromFile = 0;
		probe.Stop();
		string body = "{\"v\":1}";
		var methods = new List<string>();
		var server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		// The server records each request's method and answers 200 with body, or 500 with "down"
		// while body is null; the catch absorbs GetContext failing once the listener stops.
		Task.Run(() => {
			while (server.IsListening) {
				try {
					var c = server.GetContext();
					methods.Add(c.Request.HttpMethod);
					byte[] bytes = Encoding.UTF8.GetBytes(body ?? "down");
					c.Response.StatusCode = body == null ? 500 : 200;
					c.Response.OutputStream.Write(bytes, 0, bytes.Length);
					c.Response.Close();
				} catch (Exception) {}
			}
		});
		try {
			// Each updater passes its data to the callback as soon as it is built and again after
			// a fetch; failed fetches only add to failed.
			Func<Updater> make = () => new Updater("test", "http://127.0.0.1:" + port + "/data.json", "{\"v\":0}", d => got = d["v"].AsInt, () => failed++);
			var u = make();
			// The first updater starts on the default 0, and 1.2 s later has the fetched 1.
			Assert.Equal(0, got);
			Engine.Run(1.2f);
			Assert.Equal(1, got);
			body = null;
			// With the server failing, a new updater still starts at 1, the last fetched data, and
			// the failed fetch keeps it there while counting one failure.
			make();
			Assert.Equal(1, got);
			Engine.Run(1.2f);
			Assert.Equal(1, failed);
			Assert.Equal(1, got);
			// After two BeginSafeBoot calls with no EndSafeBoot, a new updater skips the stored
			// copy and applies the default.
			Updater.BeginSafeBoot();
			Updater.BeginSafeBoot();
			make();
			Assert.Equal(0, got);
			Updater.lastBootFailed = false;
			Updater.EndSafeBoot();
			Engine.Run(1.2f);
			body = "{\"v\":2}";
			// With a 0.02 s repeat, the new body's 2 has not arrived within 1.1 s but has after
			// another 1.2 s.
			u.CheckRepeatedly(0.02f);
			Engine.Run(1.1f);
			Assert.Equal(0, got);
			Engine.Run(1.2f);
			Assert.Equal(2, got);
			u.CheckRepeatedly(0);
			// A stored build version that differs makes the new updater start from the default
			// instead of its copy of 2; the fetch then brings 2 back.
			PlayerPrefs.SetString("UpdaterBuildVersion_test", "0.9");
			u = make();
			Assert.Equal(0, got);
			Engine.Run(1.2f);
			Assert.Equal(2, got);
			// A body that doesn't parse sends the updater back to its default.
			body = "oops";
			u.CheckNow();
			Engine.Run(1.2f);
			Assert.Equal(0, got);
			// A repeat check due while the last result waits to be processed keeps its post data and runs clean.
			var post = new Updater("testpost", "http://127.0.0.1:" + port + "/data.json", "{}", null, null, true, Encoding.UTF8.GetBytes("q=1"));
			// Checks fall due every frame (1/60 s) for 1.2 s.
			post.CheckRepeatedly(1 / 60f);
			Engine.Run(1.2f);
			post.CheckRepeatedly(0);
			Assert.Equal(new[] { "POST", "POST" }, methods.Skip(methods.Count - 2));
			Assert.Empty(Engine.errors);
			string file = Path.Combine(Fresh(), "data.json");
			File.WriteAllText(file, "{\"v\":3}");
			// A file URI is read like an HTTP one, so the local file's 3 arrives.
			new Updater("testfile", new Uri(file).AbsoluteUri, "{\"v\":0}", d => fromFile = d["v"].AsInt);
			Engine.Run(1.2f);
			Assert.Equal(3, fromFile);
		} finally {
			// lastBootFailed is static, so it is cleared in finally even when an assertion fails.
			Updater.lastBootFailed = false;
			server.Stop();
		}
	}

	[Fact]
	public void UIPhysicsMirrorsItemsAndCopiesPositionsBack() {
		Fresh();
		UIPhysics.Init();
		GameObject panel = GameObject.Find("MainCanvas/Panel");
		GameObject box = Item(panel, "Box", typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(TrackCollisions));
		GameObject round = Item(panel, "Round", typeof(CircleCollider2D));
		Item(panel, "Label");
		box.GetComponent<BoxCollider2D>().size = new Vector2(40, 20);
		box.GetComponent<Rigidbody2D>().mass = 3;
		UIPhysics.TrackItems(panel);
		Engine.Frame();
		// Only the two items with 2D colliders are tracked; the plain Label is skipped.
		Assert.Equal(2, UIPhysics.items.Count);
		// Each tracked item gets a separate physics object carrying its collider size, mass and
		// TrackCollisions, while the UI item itself loses its collider.
		GameObject body = UIPhysics.GetItem(box).physicsItem;
		Assert.Equal(new Vector2(40, 20), body.GetComponent<BoxCollider2D>().size);
		Assert.Equal(3, body.GetComponent<Rigidbody2D>().mass);
		Assert.NotNull(body.GetComponent<TrackCollisions>());
		Assert.Null(box.GetComponent<BoxCollider2D>());
		Assert.Null(UIPhysics.GetItem(round).physicsItem.GetComponent<Rigidbody2D>());
		// Moving the physics object moves the UI item to the same local position on the next
		// frame.
		body.transform.localPosition = new Vector3(7, 9, 0);
		Engine.Frame();
		Assert.Equal(new Vector3(7, 9, 0), box.transform.localPosition);
		UIPhysics.DestroyItem(UIPhysics.GetItem(body));
		Engine.Frame();
		Assert.Null(UIPhysics.GetItem(box));
		// Unity's == reports a destroyed GameObject as null, which this assertion relies on.
		Assert.True(body == null);
		UIPhysics.DestroyAllItems();
		Assert.Empty(UIPhysics.items);
	}

	/// <summary>
	/// Makes a UI child at local 10,20 with the given components; false makes SetParent keep the
	/// local values rather than the world position.
	/// </summary>
	static GameObject Item(GameObject parent, string name, params Type[] components) {
		var item = new GameObject(name, typeof(RectTransform));
		item.transform.SetParent(parent.transform, false);
		item.transform.localPosition = new Vector3(10, 20, 0);
		foreach (Type t in components) item.AddComponent(t);
		return item;
	}

	[Fact]
	public void FilesCopyContentsAndHelpers() {
		string from = Fresh(), to = Run.NewData();
		Directory.CreateDirectory(Path.Combine(from, "a", "b"));
		File.WriteAllText(Path.Combine(from, "a", "b", "c.txt"), "deep");
		File.WriteAllText(Path.Combine(from, "top.txt"), "new");
		File.WriteAllText(Path.Combine(to, "top.txt"), "old");
		// CopyContents copies nested folders and overwrites files already there, while copying
		// into a missing destination creates nothing.
		Files.CopyContents(from, to);
		Assert.Equal("deep", File.ReadAllText(Path.Combine(to, "a", "b", "c.txt")));
		Assert.Equal("new", File.ReadAllText(Path.Combine(to, "top.txt")));
		Files.CopyContents(from, Path.Combine(to, "missing"));
		Assert.False(Directory.Exists(Path.Combine(to, "missing")));

		int[] all = Arrays.Concat(new[] { 1, 2 }, new[] { 3, 4, 5 });
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, all);
		// Shuffle works in place, so sorting must give back the same five numbers.
		Arrays.Shuffle(all);
		Assert.Equal(new[] { 1, 2, 3, 4, 5 }, all.OrderBy(x => x));
		Assert.Contains(Arrays.RandomElement(all), all);

		// fromHex accepts six hex digits after either "#" or "0x".
		Assert.Equal(Colours.fromRGB(0xEB, 0xD7, 0xAB), Colours.fromHex("#EBD7AB"));
		Assert.Equal(Colours.fromRGB(0xC5, 0xAD, 0x8E), Colours.fromHex("0xC5AD8E"));
		Assert.Equal(Color.red, Colours.fromHex("#FFF"));
		var tree = new GameObject("Tree", typeof(MeshRenderer));
		new GameObject("Leaf", typeof(MeshRenderer)).transform.parent = tree.transform;
		// change recolours the root's renderer and its child's.
		Colours.change(tree, Color.green);
		Assert.All(tree.GetComponentsInChildren<Renderer>(), r => Assert.Equal(Color.green, r.material.color));

		var scope = new GameObject("Scope");
		scope.transform.position = new Vector3(1, 2, 3);
		var thing = new GameObject("Thing");
		thing.transform.position = new Vector3(4, 6, 3);
		// getLocal is thing minus scope, (4,6,3) - (1,2,3) = (3,4,0), and getGlobal maps it back.
		Assert.Equal(new Vector3(3, 4, 0), Coords.getLocal(thing, scope));
		Assert.Equal(thing.transform.position, Coords.getGlobal(new Vector3(3, 4, 0), scope));
		var cam = new GameObject("Cam", typeof(Camera)).GetComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -10);
		thing.transform.position = new Vector3(2, 1, 0);
		// UI positions are screen points offset from 640,360, the screen point MainCanvas itself
		// maps to.
		Assert.Equal((Vector2)cam.WorldToScreenPoint(thing.transform.position) - new Vector2(640, 360), Coords.CameraToUI(thing, cam, cam, GameObject.Find("MainCanvas")));
		Assert.Equal(new Vector2(640, 360), Coords.UIToScreenPos(GameObject.Find("MainCanvas"), null));
	}

	[Fact]
	public void DelaysCountFramesAndTimePauseAndCancelOnSceneChange() {
		Fresh();
		// The true flag makes the first delay count 3 frames; the others count seconds, and the
		// fourth argument false keeps "kept" across the scene load that cancels "time".
		Delays.Invoke(() => heard.Add("frames"), 3, true);
		Delays.Invoke(() => heard.Add("time"), 0.5f);
		Delays.Invoke(() => heard.Add("kept"), 0.5f, false, false);
		Delays.SendEvent("test_delayed", 0.2f);
		// Registering after SendEvent still hears it, because delivery waits 0.2 s.
		Hear("test_delayed");
		// At 60 frames a second this is two frames, one short of the frame delay.
		Engine.Run(2 / 60f);
		Assert.Empty(heard);
		Engine.Frame();
		Assert.Equal(new[] { "frames" }, heard);
		Engine.Run(0.2f);
		Assert.Equal(new[] { "frames", "test_delayed" }, heard);
		// While paused, elapsed delay time stays at 0.25 s (three frames plus 0.2 s) through a
		// full second.
		Delays.PauseAll();
		Engine.Run(1);
		Assert.Equal(2, heard.Count);
		Delays.ResumeAll();
		LoadBlankScene();
		Engine.Run(0.2f);
		Assert.Equal(2, heard.Count);
		// Time reaches 0.65 s, past "kept" at 0.5 s; "time", also at 0.5 s, never fires.
		Engine.Run(0.2f);
		Assert.Equal(new[] { "frames", "test_delayed", "kept" }, heard);
	}

	static void LoadBlankScene() {
		// Loads a scene with Engine.sceneSetup cleared, and the finally restores it even if the
		// load throws.
		var setup = Engine.sceneSetup;
		Engine.sceneSetup = null;
		try {
			Application.LoadLevel("H4Scene");
		} finally {
			Engine.sceneSetup = setup;
		}
	}

	[Fact]
	public void EventsSingleUseAndSceneBoundListeners() {
		Fresh();
		// plain is listened twice but heard once per send; bound is tied to the scene, once is
		// single-use, and the last listener gets each payload.
		Action plain = () => heard.Add("plain"), bound = () => heard.Add("bound"), once = () => heard.Add("once");
		Events.Listen("test_event", plain);
		Events.Listen("test_event", plain);
		Events.Listen("test_event", bound, true);
		Events.Listen("test_event", once, false, true);
		Events.Listen("test_event", (object data) => heard.Add("data " + data));
		Events.Send("test_event", 5);
		Events.Send("test_event", 6);
		Assert.Equal(new[] { "plain", "bound", "once", "data 5", "plain", "bound", "data 6" }, heard);
		heard.Clear();
		LoadBlankScene();
		Events.Forget("test_event", plain);
		// The scene load dropped bound and Forget dropped plain, leaving only the data listener.
		Events.Send("test_event", 7);
		Assert.Equal(new[] { "data 7" }, heard);
	}

	[Fact]
	public void SoundGroupsCutModes() {
		Fresh();
		// Six sounds in three prefix groups, each registered with the same settings.
		foreach (string name in new[] { "testall1", "testall2", "testign1", "testign2", "testcut1", "testcut2" }) Sounds.Register(name + ".wav", 1, false, true);
		Sounds.AutoRegisterGroup("testall");
		Sounds.AutoRegisterGroup("testign", Sounds.GroupSelfCutMode.ignoreIfPlaying);
		Sounds.AutoRegisterGroup("testcut", Sounds.GroupSelfCutMode.cutIfPlaying);
		Sounds.Play("testall1");
		Sounds.Play("testall2");
		// Playing the default-mode group leaves both members playing.
		Sounds.Play("testall");
		Assert.True(Sounds.IsPlaying("testall1") && Sounds.IsPlaying("testall2"));
		Sounds.Play("testcut1");
		Sounds.Play("testcut2");
		Sounds.Play("testcut");
		// cutIfPlaying leaves exactly one member playing.
		Assert.NotEqual(Sounds.IsPlaying("testcut1"), Sounds.IsPlaying("testcut2"));
		Sounds.SoundInfo playing = Sounds.Play("testign2");
		// While testign2 plays, ignoreIfPlaying returns that same SoundInfo each time and never
		// starts testign1.
		for (int i = 0; i < 20; i++) Assert.Same(playing, Sounds.Play("testign"));
		Assert.False(Sounds.IsPlaying("testign1"));
		Sounds.Stop("testign");
		Assert.False(Sounds.IsPlaying("testign"));
		playing = Sounds.Play("testign");
		Assert.True(playing.isPlaying);
		// Stops every group so no sound carries over.
		foreach (string name in new[] { "testall", "testign", "testcut" }) Sounds.Stop(name);
	}

	[Fact]
	public void TouchesTapDoubleTapDragAndMultitouch() {
		Fresh();
		Touches.Init();
		Hear("event_tap", "event_double_tap", "event_start_drag", "event_end_drag", "event_start_multitouch", "event_end_multitouch");
		Click(100, 0);
		Engine.Run(0.5f);
		heard.Clear();
		// The 15 px move still counts as a tap at 115. The click at 340 is 40 px from the one at
		// 300 and pairs with it as a double tap; the next starts afresh, and the last comes 0.4 s
		// later as a single tap.
		Click(100, 15);
		Click(300, 0);
		Click(340, 0);
		Click(340, 0);
		Engine.Run(0.4f);
		Click(340, 0);
		Assert.Equal(new[] { "event_tap 115", "event_tap 300", "event_double_tap 340", "event_tap 340", "event_tap 340" }, heard);
		heard.Clear();
		// A 16 px move is a drag from 100 to 116. A second finger then starts multitouch, and
		// finger 0's move isn't reported as a drag.
		Click(100, 16);
		Touch(Finger(0, 100, TouchPhase.Began), Finger(1, 500, TouchPhase.Began));
		Touch(Finger(0, 200, TouchPhase.Moved), Finger(1, 500, TouchPhase.Stationary));
		Touch(Finger(0, 200, TouchPhase.Ended), Finger(1, 500, TouchPhase.Stationary));
		Touch(Finger(1, 500, TouchPhase.Ended));
		Assert.Equal(new[] { "event_start_drag 100", "event_end_drag 116", "event_start_multitouch", "event_end_multitouch" }, heard);
	}

	/// <summary>
	/// Press at x, move by move while held, then release, one frame each.
	/// </summary>
	static void Click(float x, float move) {
		Engine.SetMouse(new Vector3(x, 100, 0), true);
		Engine.Frame();
		Engine.SetMouse(new Vector3(x + move, 100, 0), true);
		Engine.Frame();
		Engine.SetMouse(new Vector3(x + move, 100, 0), false);
		Engine.Frame();
	}

	static Touch Finger(int id, float x, TouchPhase phase) {
		return new Touch { fingerId = id, position = new Vector2(x, 100), phase = phase };
	}

	static void Touch(params Touch[] touches) {
		Engine.SetTouches(touches);
		Engine.Frame();
	}
}
