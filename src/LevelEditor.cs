/*
 * Runs an in-scene tile editor. Input arrives through the Events bus, and a small state machine
 * (Idle, DraggingStart, DraggingTile, Disabled) decides what it does: a press picks up an existing
 * tile, a drag from an inventory slot spawns one, and a tap rotates one. Screen points become
 * world positions by intersecting a camera ray with a horizontal ground plane at y=0. Each create
 * or delete refreshes the inventory count for that style. The constructor registers every
 * listener, and Destroy must be called to remove them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.draritec.lib;

public class LevelEditor {
	
	//
	// Types
	//
	
	public enum State {
		Startup,
		Disabled,
		Idle,
		DraggingStart,
		DraggingTile
	}
	
	//
	// Members
	//
	
	public Layout			layout;
	public GameObject		blockHolder;
	
	public GameObject view;
	public InventoryView inventory;
	public GameObject slotPanel;
	
	public State state;
	public bool creatingLevel;
	
	/// <summary>
	/// Set by the constructor and cleared by Destroy, so it refers to the most recently constructed
	/// editor.
	/// </summary>
	public static LevelEditor inst;
	
	// Logic
	
	Tile draggingTile;
	/// <summary>
	/// Where the press began; OnUpdate measures finger travel from here to decide when a press
	/// becomes a drag.
	/// </summary>
	Vector2 dragStartPos;
	/// <summary>
	/// Plane through the origin with an upward normal; every placement in this class intersects a
	/// ray with it.
	/// </summary>
	Plane groundPlane;
	
	/// <summary>
	/// Spawned tiles reuse the facing of the last rotated tile, and shift-press spawns reuse the
	/// last created style.
	/// </summary>
	Tile.Facing latestFacing = Tile.Facing.North;
	Tile.Style latestStyle = Tile.Style.Block;
	
	// Cache
	
	Camera uiCamera;
	RectTransform slotPanelRect;
	/// <summary>
	/// Collected once in the constructor; OnStartDrag hit-tests the drag point against these in
	/// order and takes the first match.
	/// </summary>
	List<RectTransform> buttonRects;
	
	//
	// LevelEditor
	//
	
	public LevelEditor (Layout layout, GameObject blockHolder, bool creatingLevel, GameObject view)
	{
		inst = this;
		
		this.creatingLevel = creatingLevel;
		this.view = view;
		this.layout = layout;
		
		this.blockHolder = blockHolder;
		
		// Carousel
		
		inventory = new InventoryView(view.FindChild("Inventory"), layout);
		
		slotPanel = view.FindChild("Inventory/Panel");
		slotPanelRect = slotPanel.GetComponent<RectTransform>();
		
		uiCamera = GameObjects.FindAnywhere("UI Camera").GetComponent<Camera>();
		
		// Setup events / callbacks
		
		Buttons.Init(view, OnClick, null, null);
		
		buttonRects = new List<RectTransform>();
		foreach (GameObject slot in inventory.slots.Children("Slot")) {
			buttonRects.Add(slot.GetComponent<RectTransform>());
		}
		
		// Single and double taps both route to OnTap; each Listen here is matched by a Forget in
		// Destroy.
		Events.Listen("events_update", OnUpdate, true);
		Events.Listen("event_touch_press", OnPress, true);
		Events.Listen("event_touch_release", OnRelease, true);
		Events.Listen("event_tap", OnTap, true);
		Events.Listen("event_double_tap", OnTap, true);
		Events.Listen("event_start_drag", OnStartDrag, true);
		Events.Listen("event_end_drag", OnStopDrag, true);
		
		// Setup
		state = State.Idle;
		
		groundPlane = new Plane (Vector3.up, Vector3.zero);
	}
	
	public void SetEnabled(bool enabled)
	{
		this.state = enabled ? State.Idle : State.Disabled;
	}
	
	void OnClick (GameObject button)
	{
		if (state == State.Disabled) return;
		
		switch (button.name)
		{
			case "BtnGoal":
			case "BtnTee":
			
			case "BtnBlock":
			case "BtnRamp":
			case "BtnCurve":
			case "BtnCurveRamp":
			
			case "BtnBlockWall":
			case "BtnBlockCornerWall":
			case "BtnCurveWall":
			
					// create tile
					
					string styleString = button.name.Substring(3);
					Tile.Style newTileStyle = (Tile.Style)Enum.Parse(typeof(Tile.Style), styleString);
					CreateTile(newTileStyle);
					
				break;
		}
	}

	/// <summary>
	/// Places the tile where the centre of the main camera's view meets the ground plane; if that
	/// ray misses the plane, nothing is created.
	/// </summary>
	void CreateTile (Tile.Style style)
	{
		// Position
		
		float distance;
		Ray ray = Camera.main.ViewportPointToRay(Vector2.one * 0.5f);
		
		if (!groundPlane.Raycast(ray, out distance)) return;
		
		Vector3 worldTarget = ray.origin + ray.direction * distance;
		
		// Create
		
		Tile.Create(layout, style, blockHolder, Tile.Snap(worldTarget), latestFacing, creatingLevel);
		
		latestStyle = style;
		
		inventory.UpdateStyleAmount(style);
	}

	void DeleteTile (Tile tile)
	{
		if (tile == null) return;
		
		// Read before Destroy so the inventory count for this style can still be refreshed
		// afterwards.
		Tile.Style style = tile.style;
		
		tile.Destroy();
		
		inventory.UpdateStyleAmount(style);
	}
	
	/// <summary>
	/// With shift held, a tile of the last used style is spawned under the first finger and becomes
	/// the drag target; otherwise the top tile under the finger is picked, unless the finger is
	/// over the carousel. Fixed tiles can be picked up only while creating a level.
	/// </summary>
	void OnPress ()
	{
		// Ignore Press if on the UI
		if (Touches.isOverUI) return;
		if (Touches.fingers[0] == null) return;
		
		if (state != State.Idle) return;
		
		// Spawn tiles under the mouse
		
		Tile dragTile;
		
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			// Position
			
			float distance;
			Ray ray = Camera.main.ScreenPointToRay(Touches.fingers[0].position);
			
			if (!groundPlane.Raycast(ray, out distance)) return;
			
			Vector3 worldTarget = ray.origin + ray.direction * distance;
			
			// Create
			
			dragTile = Tile.Create(layout, latestStyle, blockHolder, Tile.Snap(worldTarget), latestFacing, creatingLevel);
			
			inventory.UpdateStyleAmount(latestStyle);
		}
		else
		{
			// Ignore touches if over the carousel (when not dragging down a tile)
			if (IsOverCarousel(Touches.fingers[0].position)) return;
			
			// Find a tile to drag
			dragTile = FindTileAt(Touches.fingers[0].position);
			
		}

		if (dragTile == null) return;
		
		if (!creatingLevel && dragTile.isFixed) return;
		
		draggingTile = dragTile;
		dragStartPos = Touches.fingers[0].position;
		
		// A pending drag: OnUpdate promotes it to DraggingTile only after the finger passes the
		// deadzone, so a press and release without travel leaves the tile in place.
		state = State.DraggingStart;
	}
	
	void OnUpdate ()
	{
		TouchClone finger = Touches.fingers[0];
		
		switch (state)
		{
			case State.DraggingStart:
				
				// With no first finger left, the drag is ended through OnRelease.
				if (finger == null)
				{
					OnRelease();
					return;
				}
				
				// Deadzone - dont start dragging until position crosses a cm threshold
				
				Vector2 drag = dragStartPos - Touches.fingers[0].position;
				
				// If the threshold were 0.5 cm and the finger had moved 0.3 cm, the state would
				// stay DraggingStart and nothing would move this frame.
				if (ScreenSize.pixelsToCentimeters(drag.magnitude) < Touches.clickCancelDistanceCentimeters) return;
				
				state = State.DraggingTile;
				
				break;
			
			case State.DraggingTile:
				
				if (finger == null)
				{
					OnRelease();
					return;
				}
				
				// Position
				
				float distance;
				Ray ray = Camera.main.ScreenPointToRay(finger.position);
				
				if (!groundPlane.Raycast(ray, out distance)) return;
				
				Vector3 worldTarget = ray.origin + ray.direction * distance;
				
				// Drag
				
				draggingTile.SetLocation(worldTarget);
				// Each frame of movement counts as an edit, so while creating a level, par is
				// reset and the floor rebuilt on every frame of dragging.
				PerformedAnEdit();
				
				break;
			
			case State.Idle:
				
				// Keyboard Commands
				
				// Delete
				
				if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
				{
					// Uses the mouse position rather than a finger, so keyboard delete targets
					// whatever is under the cursor.
					Tile from = FindTileAt(Input.mousePosition);
					
					// Returning here also skips the centre and movement keys for this frame.
					if (from != null && !creatingLevel && from.isFixed) return;
					
					DeleteTile(from);
				}
				
				// Centre
				
				if (Input.GetKeyDown(KeyCode.C))
				{
					layout.CentreLayout();
				}
				
				// Movement
				
				Vector2 inputMove = Vector2.zero;
				
				// Each arrow key adds one step; opposite keys pressed together cancel out to zero
				// and no move happens.
				if (Input.GetKeyDown(KeyCode.LeftArrow))	inputMove.x--;
				if (Input.GetKeyDown(KeyCode.RightArrow))	inputMove.x++;
				if (Input.GetKeyDown(KeyCode.UpArrow))		inputMove.y++;
				if (Input.GetKeyDown(KeyCode.DownArrow))	inputMove.y--;
				
				if (inputMove != Vector2.zero)
				{
					layout.MoveEntireLevel(Mathf.RoundToInt(inputMove.x), Mathf.RoundToInt(inputMove.y));
				}
				
				break;
		}
	}
	
	public void UpdateFloor()
	{
		if (LevelEdit.inst != null)
		{
			LevelEdit.inst.floor.Clear();
			LevelEdit.inst.floor.Create();
		}
	}
	
	void OnRelease ()
	{
		switch (state)
		{
			case State.DraggingStart:
			case State.DraggingTile:
				
				// Dragging onto the carousel or the bin will delete the tile
					
				if (Touches.fingers[0] != null)
				{
					// Checked only while a finger is present; when OnUpdate ends the drag after
					// the finger vanished, the tile stays where it was.
					if (IsOverCarousel(Touches.fingers[0].position) || IsOverBin(Touches.fingers[0].position))
					{
						DeleteTile(draggingTile);
						PerformedAnEdit();
						
						Sounds.Play("delete");
					}
				}
				
				// Dropping a non-Block tile reveals the tutorial stage when the layout's tutorial
				// is "TapToRotate".
				if (draggingTile.style != Tile.Style.Block)
					if (Game.inst != null)
						if (layout.tutorialID == "TapToRotate")
							Game.inst.tutorialStage.SetActive(true);
				
				draggingTile = null;
				
				// Returning to Idle re-arms OnPress, OnTap and OnStartDrag, which all require
				// Idle.
				state = State.Idle;
				
				break;
		}
	}
	
	/// <summary>
	/// Rotates the top tile under the tap by one step and remembers its facing for later spawns;
	/// skipped over UI or the carousel, with shift held, or outside Idle.
	/// </summary>
	void OnTap (object pos) {
		
		var p = (Vector2)pos;
		
		// Ignore touches if over the carousel (when not dragging down a tile)
		if (Touches.isOverUI) return;
		if (IsOverCarousel(p)) return;
		
		if (state != State.Idle) return;
		
		// Rotate on tap
	
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) return;
		
		// Rotate under mouse
		
		Tile rotateTile = FindTileAt(p);
		if (rotateTile == null) return;
		
		if (!creatingLevel && rotateTile.isFixed) return;
		
		rotateTile.Rotate(1);
		
		latestFacing = rotateTile.facing;
	}
	
	/// <summary>
	/// Spawns a tile when a drag begins on a filled inventory slot and goes straight to
	/// DraggingTile, with no deadzone.
	/// </summary>
	void OnStartDrag (object pos) {
		
		if (state != State.Idle) return;
		
		if (Touches.fingers[0] == null) return;
		
		// Check there's a slot button at the drag pos
		
		var p = (Vector2)pos;
		
		RectTransform foundButtonRect = null;
		
		foreach (RectTransform rt in buttonRects) {
			if ( ! RectTransformUtility.RectangleContainsScreenPoint(rt, p, uiCamera) ) continue;
			foundButtonRect = rt;                                                     
			break;
		}
		
		if (foundButtonRect == null) return;
		
		// The index follows a four-character prefix, so a rect named "Slot3" gives 3, which
		// indexes slotContents.
		int buttonIndex = int.Parse(foundButtonRect.name.Substring(4));
		Tile.Style tileStyle = inventory.slotContents[buttonIndex];
		
		// Unknown marks an empty slot.
		if (tileStyle == Tile.Style.Unknown) return;
		
		// Position
		
		float distance;
		Ray ray = Camera.main.ScreenPointToRay(Touches.fingers[0].position);
		
		if (!groundPlane.Raycast(ray, out distance)) return;
		
		Vector3 worldTarget = ray.origin + ray.direction * distance;
		
		// Spawn tile under the mouse
		
		Tile newTile = Tile.Create(layout, tileStyle, blockHolder, Tile.Snap(worldTarget), latestFacing, creatingLevel);
		
		latestStyle = tileStyle;
		
		// The count is refreshed even when Tile.Create returned null.
		inventory.UpdateStyleAmount(tileStyle);
		
		if (newTile == null)
		{
			Sounds.Play("error");
			return;
		} else {
			
			// Sound
			
			AudioSourceExtras.Clip ting = Sounds.Play("ting");
			// Pitch rises with tiles of this style in use: max 10 and remaining 4 give t = 6/100 =
			// 0.06, pitch 0.6 + 0.06 × 1.8 = 0.708. Lerp clamps t, so pitch caps at 2.4.
			ting.audioSource.pitch = Mathf.Lerp(0.6f, 2.4f, (layout.TilesMax(tileStyle) - layout.TilesRemaining(tileStyle)) / 100f);

		}
		
		// tutorial
		
		if (layout.tutorialID == "DragTiles")
			if (Game.inst != null) {
				Game.inst.tutorialStage.FindChild("DragToCreate").SetActive(false);
				Game.inst.tutorialStage.FindChild("TapToStart").SetActive(true);
				Game.inst.tutorialStage.FindChild("DragToAim").SetActive(false);
		}
		
		// Drag
		
		draggingTile = newTile;
			
		state = State.DraggingTile;
	}
	
	void OnStopDrag ()
	{
	}
	
	/// <summary>
	/// Raycasts up to 50 units against touchable blocks and returns the top of the hit tile's
	/// stack; returns null on a miss or when the collider has no TileRef parent.
	/// </summary>
	Tile FindTileAt (Vector2 screenPos)
	{
		// Pick
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(screenPos);
		
		if ( ! Physics.Raycast(ray, out hit, 50f, Layers.touchableBlockMask)) return null;
		
		// Get Tile
		
		TileRef reference = hit.collider.GetComponentInParent<TileRef>();
		if (reference == null) return null;
		
		Tile tile = reference.tile;
		if (tile.isTop == false) tile = tile.stack.top;
		return tile;
	}
	
	public bool IsOverCarousel (Vector2 pos) {
		
		// A hidden panel never counts, so its rect cannot swallow touches.
		if (slotPanel.activeInHierarchy == false) return false;
		
		return RectTransformUtility.RectangleContainsScreenPoint(slotPanelRect, pos, uiCamera);
	}
	
	public bool IsOverBin (Vector2 pos) {
		
		if (Game.inst == null)
		 	return false;

		return RectTransformUtility.RectangleContainsScreenPoint(Game.inst.editView.bin, pos, uiCamera);
	}
		
	public void PerformedAnEdit ()
	{
		// Moving tiles in an existing level leaves par and the floor untouched.
		if (!creatingLevel) return;
		
		layout.par = 0;
		
		UpdateFloor();
	}
	
	public void Destroy()
	{
		inventory.Destroy();
		inventory = null;
		
		Events.Forget("events_update", OnUpdate);
		Events.Forget("event_touch_press", OnPress);
		Events.Forget("event_touch_release", OnRelease);
		Events.Forget("event_tap", OnTap);
		Events.Forget("event_double_tap", OnTap);
		Events.Forget("event_start_drag", OnStartDrag);
		Events.Forget("event_end_drag", OnStopDrag);
		
		inst = null;
	}
}
