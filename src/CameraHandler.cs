/*
 * Drives a camera from touch events. A one-finger drag pans, and two fingers pan by their
 * midpoint, rotate about it and zoom by their spread. Gestures move the FollowPoint and
 * TargetPoint scene objects. Every update eases the camera toward FollowPoint and LookPoint toward
 * TargetPoint, then aims the camera at LookPoint. The state field keeps Idle, Dragging and
 * Rotating apart, and MoveToBall only repositions while Idle. The constructor sets the static inst
 * and registers the listeners; Destroy removes them and clears inst.
 */
using UnityEngine;
using com.draritec.lib;

public class CameraHandler
{
	public enum State
	{
		Idle,
		Dragging,
		Rotating
	}

	public Camera camera { get; private set; }
	public State state { get; private set; }
	/// <summary>
	/// Zoom clamps camera height to 1.5..25 and maps that range linearly onto a horizontal distance
	/// of 1.5..20.
	/// </summary>
	const float minCamHeight = 1.5f;
	const float maxCamHeight = 25;
	const float minCamDist = 1.5f;
	const float maxCamDist = 20;

	Camera uiCamera;
	GameObject lookPoint;
	GameObject followPoint;
	GameObject targetPoint;
	GameObject ball;
	GameObject goal;
	public RectTransform onScreen;
	public RectTransform centre;
	public RectTransform left;
	public RectTransform right;
	public RectTransform top;
	public RectTransform bottom;
	Vector3 ballDir;

	Vector2 prevTouchPos;
	float horizontalTouchDir;
	float cameraSide;
	/// <summary>
	/// Horizontal plane at y = 0 that WorldPos projects touches onto.
	/// </summary>
	Plane groundPlane;
	/// <summary>
	/// Touch snapshots from the previous update; their fingerID finds the same finger again.
	/// </summary>
	TouchClone prevTouchA;
	TouchClone prevTouchB;
	public static CameraHandler inst;
	
	public CameraHandler (Camera camera, GameObject ball, GameObject goal, GameObject zones, Camera uiCamera)
	{
		inst = this;
		this.camera = camera;
		this.uiCamera = uiCamera;

		followPoint = GameObjects.FindAnywhere ("FollowPoint");
		targetPoint = GameObjects.FindAnywhere ("TargetPoint");
		lookPoint = GameObjects.FindAnywhere ("LookPoint");

		this.ball = ball;
		this.goal = goal;

		onScreen = zones.FindChild ("OnScreen").GetComponent<RectTransform> ();
		centre = zones.FindChild ("Centre").GetComponent<RectTransform> ();
		left = zones.FindChild ("Left").GetComponent<RectTransform> ();
		right = zones.FindChild ("Right").GetComponent<RectTransform> ();
		top = zones.FindChild ("Top").GetComponent<RectTransform> ();
		bottom = zones.FindChild ("Bottom").GetComponent<RectTransform> ();

		Events.Listen ("events_update", OnUpdate, true);
		Events.Listen ("event_touch_press", OnPress, true);
		Events.Listen ("event_touch_release", OnRelease, true);
		Events.Listen ("event_start_multitouch", OnMultiTouchStart, true);
		Events.Listen ("event_end_multitouch", OnMultiTouchEnd, true);

		groundPlane = new Plane (Vector3.up, Vector3.zero);
		// state still holds its default Idle here, so MoveToBall inside StartEditing is not
		// blocked.
		StartEditing ();
	}

	public void StartEditing ()
	{
		MoveToBall (true);
		state = State.Idle;
	}

	public void StartPlaying ()
	{
	}

	public void StartFollowingShot ()
	{
	}

	public void StopFollowingShot ()
	{
		MoveToBall ();
	}

	public void MoveToBall (bool lookAtGoal = false)
	{
		if (ball == null) {
			return;
		}
		if (goal == null) {
			return;
		}
		
		// Skipped mid-gesture so it doesn't fight the user's drag.
		if (state != State.Idle) {
			return;
		}

		// point the camera behind the ball facing where it will be hit
		Vector3 line = lookAtGoal ? (goal.transform.position - ball.transform.position) : camera.transform.forward;
		line.y = 0;
		line.Normalize ();
		targetPoint.transform.position = ball.transform.position + line * 0.5f;

		// as close to the eyes as possible but tilted forward to look at the ball
		followPoint.transform.position = ball.transform.position + Vector3.up * 3 - line * 3;
	}

	void OnPress ()
	{
		// A drag begins only from Idle, and only when the touch is not over UI or the carousel, no
		// editor action is in progress and the player isn't aiming.
		if (Touches.isOverUI) {
			return;
		}
		if (Touches.fingers [0] == null) {
			return;
		}
		if (LevelEditor.inst != null && LevelEditor.inst.IsOverCarousel (Touches.fingers [0].position)) {
			return;
		}
		if (LevelEdit.inst != null && LevelEdit.inst.editor.state != LevelEditor.State.Idle) {
			return;
		}
		if (Game.inst != null && Game.inst.state == Game.State.EditingIdle && Game.inst.editor.state != LevelEditor.State.Idle) {
			return;
		}
		if (Game.inst != null && Game.inst.state == Game.State.PlayingAiming) {
			return;
		}
		switch (state) {
		case State.Idle:
			prevTouchA = Touches.fingers [0];
			state = State.Dragging;
			break;
		}
	}

	void OnRelease ()
	{
		switch (state) {
		case State.Dragging:
			state = State.Idle;
			break;
		}
	}

	void OnMultiTouchStart ()
	{
		if (Touches.touchCount < 2) {
			return;
		}
		if (Touches.isOverUI) {
			return;
		}
		if (Game.inst != null && Game.inst.state == Game.State.PlayingAiming) {
			return;
		}
		if (LevelEditor.inst != null && LevelEditor.inst.IsOverCarousel (Touches.fingers [0].position)) {
			return;
		}
		if (LevelEditor.inst != null && LevelEditor.inst.IsOverCarousel (Touches.fingers [1].position)) {
			return;
		}
		// Snapshots come from Touches.touches, while OnUpdate finds them again by fingerID in
		// Touches.fingers.
		prevTouchA = Touches.touches [0];
		prevTouchB = Touches.touches [1];
		state = State.Rotating;
		if (Game.inst != null && Game.inst.layout.tutorialID == "PinchToZoomAndRotate") {
			Game.inst.tutorial.SetActive (false);
		}
	}

	void OnMultiTouchEnd ()
	{
		if (state != State.Rotating) {
			return;
		}
		state = State.Idle;
	}

	void OnUpdate ()
	{
		// update prev touches in case some finger ids are still valid
		// look them up by a method in touches on the current id - might return null
		TouchClone fingerA = null;
		TouchClone fingerB = null;
		if (prevTouchA != null) {
			fingerA = Touches.fingers [prevTouchA.fingerID];
		}
		if (prevTouchB != null) {
			fingerB = Touches.fingers [prevTouchB.fingerID];
		}

		// Each update closes this fraction of the remaining gap. At the idle rate of 0.1, a camera
		// 10 units away moves to 9, then to 8.1; gestures use 0.5.
		float lookInterpolant = 0.5f;
		float cameraInterpolant = 0.5f;
		switch (state) {
		case State.Idle:
			lookInterpolant = 0.1f;
			cameraInterpolant = 0.1f;
			break;
		case State.Dragging:
			if (fingerA == null) {
				state = State.Idle;
				return;
			}
			// ignore y component because the camera moves in a vertical plane so the physical
			// distance between owrld space touches is not 1:1
			Vector3 deltaTouchD = WorldPos (fingerA.position) - WorldPos (prevTouchA.position);
			// Subtracting the finger's world-space motion moves the view opposite to the finger,
			// so the scene appears to follow it.
			followPoint.transform.position -= deltaTouchD;
			targetPoint.transform.position -= deltaTouchD;
			break;
		case State.Rotating:
			if (fingerA == null || fingerB == null) {

				// touch has been removed that we were checking
				OnMultiTouchEnd ();
				return;
			}
			// lpos0 and cpos0 are the finger-to-finger vectors before and now; lmid and cmid are
			// the matching midpoints.
			Vector2 lpos0 = prevTouchB.position - prevTouchA.position;
			Vector2 lmid = 0.5f * (prevTouchB.position + prevTouchA.position);
			Vector2 cpos0 = fingerB.position - fingerA.position;
			Vector2 cmid = 0.5f * (fingerB.position + fingerA.position);

			Vector3 deltaTouchR = WorldPos (cmid) - WorldPos (lmid);
			followPoint.transform.position -= deltaTouchR;
			targetPoint.transform.position -= deltaTouchR;

			// Screen x and y map to world x and z to measure the turn between the two spans, which
			// is applied as a yaw about the current midpoint.
			Quaternion rot = Quaternion.FromToRotation (new Vector3 (lpos0.x, 0, lpos0.y), new Vector3 (cpos0.x, 0, cpos0.y));
			followPoint.transform.RotateAround (WorldPos (cmid), Vector3.up, -rot.eulerAngles.y);
			targetPoint.transform.RotateAround (WorldPos (cmid), Vector3.up, -rot.eulerAngles.y);

			// update camera distance - use a ratio - if the fingers move closer together,
			// it's equivalent to moving the camera closer

			float ratio = lpos0.magnitude / cpos0.magnitude;
			// Example: fingers 200 px apart that are now 250 apart give ratio 0.8, so height 10
			// becomes 8, t ≈ 0.28 and horizontal distance ≈ 6.6.
			float newHeight = Mathf.Clamp (followPoint.transform.position.y * ratio, minCamHeight, maxCamHeight);
			float t = Mathf.InverseLerp (minCamHeight, maxCamHeight, newHeight);

			Vector3 localLine = targetPoint.transform.position - followPoint.transform.position;
			localLine.y = 0;
			// The distance is set back along the flattened follow-to-target line, which keeps the
			// current yaw.
			Vector3 newFP = targetPoint.transform.position - localLine.normalized * Mathf.Lerp (minCamDist, maxCamDist, t);
			newFP.y = newHeight;
			followPoint.transform.position = newFP;
			break;
		}
		prevTouchA = fingerA;
		prevTouchB = fingerB;

		// move the camera towards follow point
		lookPoint.transform.position -= lookInterpolant * (lookPoint.transform.position - targetPoint.transform.position);
		camera.transform.position -= cameraInterpolant * (camera.transform.position - followPoint.transform.position);
		camera.transform.LookAt (lookPoint.transform);
	}

	void MoveToFinger (GameObject item, TouchClone touch)
	{
		item.transform.position = WorldPos (touch.position);
	}

	Vector3 WorldPos (Vector2 screenPos)
	{
		float dist;
		// Uses Camera.main rather than the camera field. A ray parallel to or pointing away from
		// the plane returns Vector3.down.
		Ray ray = Camera.main.ScreenPointToRay (screenPos);
		if (!groundPlane.Raycast (ray, out dist)) {
			return Vector3.down;
		} 
		return ray.origin + ray.direction * dist;
	}

	public bool IsOnScreen (GameObject item)
	{
		// Projects with this camera, then tests the point against the OnScreen rectangle as seen
		// by the UI camera.
		var pos = (Vector2)camera.WorldToScreenPoint (item.transform.position);
		return RectTransformUtility.RectangleContainsScreenPoint (onScreen, pos, uiCamera);
	}

	public void Destroy ()
	{
		Events.Forget ("events_update", OnUpdate);
		Events.Forget ("event_touch_press", OnPress);
		Events.Forget ("event_touch_release", OnRelease);
		Events.Forget ("event_start_multitouch", OnMultiTouchStart);
		Events.Forget ("event_end_multitouch", OnMultiTouchEnd);
		inst = null;
	}
}
