/*
 * Holds one level's tile layout. AddTile and RemoveTile keep several overlapping lists (all,
 * fixed, user, goals, mole holes) plus a single tee, while stacks maps grid cells to their tile
 * stacks. Per-style placement limits and the tiles are read from and written to JSON. Used counts,
 * allowed styles and the total limit are rebuilt lazily by TilesUpdateCount whenever a change sets
 * tileCountRequired. Moving or centring the layout works by round-tripping through AsJson,
 * ClearAll and FromJson with an offset, and CreateThumbnail aims the editor camera at the busiest
 * area to save a PNG.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.draritec.lib;
using com.draritec.lib.components;
using SimpleJSON;

public class Layout {
	public static bool ignoreLimits = false;
	public enum Problem{None, NoTee, NoGoal, IllegalBlocks, NoLimits}

	public List<Tile> fixedTiles;
	public List<Tile> userTiles;
	public List<Tile> allTiles;
	public List<Tile> goals;
	public List<Tile> moleHoles;
	public Tile tee;
	/// <summary>
	/// Filled on demand by GetStack, so even probing an empty cell adds an entry; AsJson writes the
	/// tiles of every entry.
	/// </summary>
	public Dictionary<GridLocation, Stack> stacks;
	
	public string title = string.Empty;
	public string creator = string.Empty;
	public int par = 5;
	public string tutorialID = string.Empty;
	
	private List<Tile.Style> tilesAllowed;
	private Dictionary<Tile.Style, int> limits;
	private Dictionary<Tile.Style, int> used;
	private GameObject blockHolder;
	private int totalTilesLimit;
	/// <summary>
	/// Dirty flag for the counts below; it starts true so the first query computes them.
	/// </summary>
	private bool tileCountRequired = true;
	public Level level {get; private set;}

	public Layout(Level level, GameObject blockHolder) {
		this.level = level;
		this.blockHolder = blockHolder;
		Init();
	}

	public bool IsLegal() {
		if (tee == null) return false;
		if (goals.Count <= 0) return false;
		foreach (var tile in allTiles) if (!tile.isLegal) return false;
		return true;
	}

	/// <summary>
	/// Checks run in this order, so a layout with neither tee nor goal reports NoTee. NoLimits
	/// means the per-style limits sum to zero.
	/// </summary>
	public Problem CheckForProblems() {
		if (tee == null) return Problem.NoTee;
		if (goals.Count <= 0) return Problem.NoGoal;
		if (!IsLegal()) return Problem.IllegalBlocks;
		if (TotalTilesInLimits() <= 0) return Problem.NoLimits;
		return Problem.None;
	}

	/// <summary>
	/// A second tee is destroyed and not registered; the first tee stays.
	/// </summary>
	public void AddTile(Tile tile) {
		if (tee != null && tile.style == Tile.Style.Tee) {
			DevPanel.Log("Layout.AddTile: Multiple tees in layout");
			tile.Destroy();
			tileCountRequired = true;
			return;
		}

		allTiles.Add(tile);
		// Each tile lands in exactly one of fixed or user; Goal and MudGoal both count as goals,
		// and MoleHole and MudMoleHole both count as mole holes.
		if (tile.isFixed) fixedTiles.Add(tile);
		if (!tile.isFixed) userTiles.Add(tile);
		if (tile.style == Tile.Style.Goal) goals.Add(tile);
		if (tile.style == Tile.Style.MudGoal) goals.Add(tile);
		if (tile.style == Tile.Style.Tee) tee = tile;
		if (tile.style == Tile.Style.MoleHole) moleHoles.Add(tile);
		if (tile.style == Tile.Style.MudMoleHole) moleHoles.Add(tile);
		tileCountRequired = true;
	}
	
	/// <summary>
	/// For each stack, pops tiles from the top while the top is illegal, stopping at the first
	/// legal tile or, unless includeFixedTiles is set, at a fixed one. Each pass relies on Destroy
	/// taking the top tile off its stack so the next tile is examined. Removing a fixed tile resets
	/// par to 0.
	/// </summary>
	public void RemoveIllegalTiles(bool includeFixedTiles = false) {
		foreach (var key in stacks.Keys) {
			var stack = stacks[key];
			while (stack.top != null && (!stack.top.isFixed || includeFixedTiles) && !stack.top.isLegal) {
				if (stack.top.isFixed) par = 0;
				stack.top.Destroy();
			}
		}
	}
	
	/// <summary>
	/// List.Remove leaves a list unchanged when the tile is absent, so this can be called for any
	/// tile regardless of its kind.
	/// </summary>
	public void RemoveTile(Tile tile) {
		allTiles.Remove(tile);
		fixedTiles.Remove(tile);
		userTiles.Remove(tile);
		goals.Remove(tile);
		moleHoles.Remove(tile);
		if (tee == tile) tee = null;
		tileCountRequired = true;
	}
	
	/// <summary>
	/// Writes info (every value as a string), then limits, skipping styles whose limit is 0 or
	/// less, then every stack's tiles from bottom to top. Expects limits to hold an entry for each
	/// style, as FromJson fills it.
	/// </summary>
	public JSONClass AsJson() {
		var root = new JSONClass();
		var info = new JSONClass();
		info.Add("version", Levels.version.ToString());
		info.Add("title", title ?? string.Empty);
		info.Add("par", par.ToString());
		info.Add("creator", creator ?? string.Empty);
		info.Add("tutorial", tutorialID ?? string.Empty);
		root.Add("info", info);
		
		var limitObject = new JSONClass();
		foreach (Tile.Style style in Enum.GetValues(typeof(Tile.Style))) {
			if (limits[style] <= 0) continue;
			limitObject.Add(style.ToString(), limits[style].ToString());
		}
		root.Add("limits", limitObject);
		
		var tilesObject = new JSONArray();
		foreach (var location in stacks.Keys) {
			var stack = stacks[location];
			foreach (var tile in stack.tiles) tilesObject.Add(tile.AsJson());
		}
		root.Add("tiles", tilesObject);

		return root;
	}
	
	/// <summary>
	/// Turns the current user tiles into a limits block, for example three user Cone tiles give
	/// "Cone": "3". Styles with none placed are omitted.
	/// </summary>
	public JSONClass UserTilesAsLimitsJson() {
		var root = new JSONClass();
		var limitObject = new JSONClass();
		foreach (Tile.Style style in Enum.GetValues(typeof(Tile.Style))) {
			if (TilesUsed(style) <= 0) continue;
			limitObject.Add(style.ToString(), TilesUsed(style).ToString());
		}
		root.Add("limits", limitObject);
		return root;
	}

	/// <summary>
	/// Missing blocks are only logged; without info, title, par and the rest keep their previous
	/// values. The offsets are passed on to Tile.CreateFromJson to shift each tile.
	/// </summary>
	public void FromJson(JSONClass json, int offsetX = 0, int offsetZ = 0) {
		if (!json.HasKey("limits")) DevPanel.Log("Layout.FromJson: No limits block found");
		if (!json.HasKey("info")) DevPanel.Log("Layout.FromJson: No info block found");
		
		if (json.HasKey("info")) {
			var version = json["info"]["version"].AsInt;
			if (version != Levels.version) DevPanel.Log("Layout.FromJson: Loading " + App.curLevel.id + " from old JSON (version " + version + ")");
			
			par = json["info"]["par"].AsInt;
			title = json["info"]["title"] ?? string.Empty;
			creator = json["info"]["creator"] ?? string.Empty;
			tutorialID = json["info"]["tutorial"] ?? string.Empty;
		}
		
		// Sets a limit for every style, so a style absent from the block gets 0 through AsInt.
		var limitObject = json["limits"].AsObject;
		foreach (Tile.Style style in Enum.GetValues(typeof(Tile.Style))) {
			limits[style] = limitObject[style.ToString()].AsInt;
		}
		
		foreach (JSONNode tileObject in json["tiles"].AsArray) {
			Tile.CreateFromJson(tileObject, this, blockHolder, offsetX, offsetZ);
		}
		
		// Sorted only after every tile is created, putting mole holes in ascending moleHoleOrder.
		moleHoles.Sort(MoleHoleSortHelper);
		if (tee == null) DevPanel.Log("Layout.FromJson: No tee found");
		if (goals.Count <= 0) DevPanel.Log("Layout.FromJson: No goals found");
		tileCountRequired = true;
	}
	
	private static int MoleHoleSortHelper(Tile a, Tile b) {
		return a.moleHoleOrder.CompareTo(b.moleHoleOrder);
	}
	
	/// <summary>
	/// Serialises, wipes everything including limits and par, then reloads with the offset, so par
	/// and limits come back from the JSON.
	/// </summary>
	public void MoveEntireLevel(int x, int z) {
		var json = AsJson();
		ClearAll();
		FromJson(json, x, z);
	}
	
	/// <summary>
	/// Destroys from the end; the loop ends only if Destroy removes each tile from userTiles.
	/// </summary>
	public void ClearUserTiles() {
		while (userTiles.Count > 0) userTiles[userTiles.Count - 1].Destroy();
		tileCountRequired = true;
	}
	
	/// <summary>
	/// Destroying the tiles empties the lists through RemoveTile; Init then replaces every
	/// collection, including stacks and limits.
	/// </summary>
	public void ClearAll() {
		while (userTiles.Count > 0) userTiles[userTiles.Count - 1].Destroy();
		while (fixedTiles.Count > 0) fixedTiles[fixedTiles.Count - 1].Destroy();
		tileCountRequired = true;
		par = 0;
		Init();
	}
	
	/// <summary>
	/// Shifts the midpoint of the fixed tiles to the origin, for example x 2..8 and z -1..3 move by
	/// (-5, -1).
	/// </summary>
	public void CentreLayout() {
		var bounds = GetBounds();
		MoveEntireLevel(-Mathf.RoundToInt((bounds.x + bounds.z) / 2), -Mathf.RoundToInt((bounds.y + bounds.w) / 2));
	}
	
	/// <summary>
	/// Packs min x, min z, max x and max z of the fixed tiles into x, y, z and w; it returns all
	/// zeros when there are none.
	/// </summary>
	public Vector4 GetBounds() {
		if (fixedTiles.Count <= 0) return Vector4.zero;
		Vector4 bounds = new Vector4(Mathf.Infinity, Mathf.Infinity, -Mathf.Infinity, -Mathf.Infinity);
		foreach (var tile in fixedTiles) {
			if (tile.location.x < bounds.x) bounds.x = tile.location.x;
			if (tile.location.z < bounds.y) bounds.y = tile.location.z;
			if (tile.location.x > bounds.z) bounds.z = tile.location.x;
			if (tile.location.z > bounds.w) bounds.w = tile.location.z;
		}
		return bounds;
	}

	public void Init() {
		allTiles = new List<Tile>();
		fixedTiles = new List<Tile>();
		userTiles = new List<Tile>();
		goals = new List<Tile>();
		moleHoles = new List<Tile>();
		stacks = new Dictionary<GridLocation, Stack>();
		limits = new Dictionary<Tile.Style, int>();
		used = new Dictionary<Tile.Style, int>();
		tilesAllowed = new List<Tile.Style>();
	}

	public void ResetLevel() {
		foreach (var tile in allTiles) tile.Reset();
	}

	public Stack GetStack(int x, int y) {
		return GetStack(new GridLocation(x,y));
	}
	
	public Stack GetStack(GridLocation location) {
		if (!stacks.ContainsKey(location)) stacks[location] = new Stack(location);
		return stacks[location];
	}
	
	/// <summary>
	/// Runs only in the editor. It scans cells one inside the bounds for the highest GetInterest,
	/// falling back to the bounds centre, then renders both cameras into a 256×256 PNG named after
	/// the current level. Afterwards the camera's position and rotation are restored and it is set
	/// to perspective.
	/// </summary>
	public void CreateThumbnail() {
		if (LevelEdit.inst == null) return;
		
		var bgCamera = LevelEdit.inst.bgCamera;
		var camera = LevelEdit.inst.cameraHandler.camera;
		var oldPos = camera.transform.position;
		var oldRot = camera.transform.rotation;
		var bounds = GetBounds();
		
		var spot = new GridLocation(Mathf.RoundToInt((bounds.x + bounds.z) / 2), Mathf.RoundToInt((bounds.y + bounds.w) / 2));
		var max = 0;
		for (int x = (int)bounds.x + 1; x <= (int)bounds.z - 1; ++x) {
			for (int z = (int)bounds.y + 1; z <= (int)bounds.w - 1; ++z) {
				var cur = new GridLocation(x,z);
				var interest = GetInterest(cur);
				// Because max starts at 0 and ties replace, the last cell scanned with the highest
				// weight wins.
				if (interest < max) continue;
				max = interest;
				spot = cur;
			}
		}

		var center = new Vector3(spot.x, 0, spot.z);
		var offset = new Vector3(-5,6,-2.5f);
		camera.transform.position = center + offset;
		camera.transform.LookAt(center);
		camera.orthographic = true;
		camera.orthographicSize = 2.5f;
		var path = Path.Combine(Application.persistentDataPath, App.curLevel.id + ".png");
		Textures.RenderCamerasToPNG(path, new List<Camera>{bgCamera,camera}, 256, 256, 24, 1);
		DevPanel.Log("Saved thumbnail to " + path);
		
		camera.orthographic = false;
		camera.transform.position = oldPos;
		camera.transform.rotation = oldRot;
	}
	
	/// <summary>
	/// Sums the stack weights over the 5×5 square around centre, adding empty stacks to the stacks
	/// map for any untouched cells.
	/// </summary>
	private int GetInterest(GridLocation centre) {
		int weight = 0;
		for (int x = centre.x - 2; x <= centre.x + 2; ++x) {
			for (int z = centre.z - 2; z <= centre.z + 2; ++z) {
				weight += GetStack(new GridLocation(x,z)).GetInterestWeight();
			}
		}
		return weight;
	}
	
	public void Pause() {
		// Pause and Unpause reach every AnimationHelper under each tile's clip.
		foreach (var tile in allTiles) foreach (var helper in tile.clip.GetComponentsInChildren<AnimationHelper>()) helper.Pause();
	}
	
	public void Unpause() {
		foreach (var tile in allTiles) foreach (var helper in tile.clip.GetComponentsInChildren<AnimationHelper>()) helper.Unpause();
	}
	
	public void Destroy() {
		ClearAll();
	}
	
	/// <summary>
	/// Clamps the limit to 0..99, so 98 + 5 gives 99. Any change resets par to 0. The style must
	/// already have an entry in limits.
	/// </summary>
	public void AdjustLimit(Tile.Style style, int diff) {
		limits[style] += diff;
		if (limits[style] > 99) limits[style] = 99;
		if (limits[style] < 0) limits[style] = 0;
		par = 0;
		tileCountRequired = true;
	}

	public List<Tile.Style> TilesAllowed() {
		if (tileCountRequired) TilesUpdateCount();
		return tilesAllowed;
	}
	
	/// <summary>
	/// TilesMax and TilesRemaining give 0 for styles with no limit entry, while TilesUsed relies on
	/// the recount having entered every style.
	/// </summary>
	public int TilesMax(Tile.Style style) {
		if (tileCountRequired) TilesUpdateCount();
		if (!limits.ContainsKey(style)) return 0;
		return limits[style];
	}
	
	public int TilesUsed(Tile.Style style) {
		if (tileCountRequired) TilesUpdateCount();
		return used[style];
	}
	
	public int TilesRemaining(Tile.Style style) {
		if (tileCountRequired) TilesUpdateCount();
		if (!limits.ContainsKey(style)) return 0;
		return limits[style] - used[style];
	}
	
	public int TotalTilesInLimits() {
		if (tileCountRequired) TilesUpdateCount();
		return totalTilesLimit;
	}
	
	/// <summary>
	/// The flag is cleared first. Every style's used count is zeroed, styles with a positive limit
	/// become allowed, and all limits are summed; only user tiles are then counted. For example,
	/// Cone 3 and Fan 2 with two user cones give allowed [Cone, Fan], a total of 5 and 1 Cone
	/// remaining.
	/// </summary>
	private void TilesUpdateCount() {
		tileCountRequired = false;
		totalTilesLimit = 0;
		tilesAllowed.Clear();
		foreach (Tile.Style style in Enum.GetValues(typeof(Tile.Style))) {
			used[style] = 0;
			if (!limits.ContainsKey(style)) continue;
			if (limits[style] > 0) tilesAllowed.Add(style);
			totalTilesLimit += limits[style];
		}
		foreach (var tile in userTiles) {
			used[tile.style] += 1;
		}
	}
}
