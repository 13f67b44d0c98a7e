/*
 * Models one building tile in a grid layout: its style, facing, grid column, position within that
 * column's stack, and whether its placement is legal. Create builds a tile from a pooled prefab,
 * sets its ground style and top and bottom shapes from its style, registers it with the layout,
 * then checks legality and sets its material. Legality depends on the tile below: its top shape
 * must fit this tile's bottom shape, and for spacer tops enough spacer tiles must be stacked
 * first. Moving, rotating and destroying a tile refresh the materials of tiles whose top state
 * changes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using com.draritec.lib;

public class Tile
{
	public enum Facing
	{
		Unknown,
		North,
		East,
		South,
		West
	}

	public enum Style
	{
		Unknown,
		Goal,
		Tee,
		Foundation,
		Spacer,
		Block,
		Ramp,
		SteepRampA,
		SteepRampB,
		Diagonal,
		DiagonalWall,
		Curve,
		CurveRamp,
		BlockWall,		
		BlockCornerWall,
		CurveWall, 
		PumpkinBumper,
		MoleHole,
		Cone,
		Fan,
		Sprinkler,                      
		HayBale,
		Shirley,
		Pig,
		MudBlock,
		MudRamp,
		MudSteepRampA,
		MudSteepRampB,
		MudDiagonal,
		MudCurve,
		MudCurveRamp,
		MudMoleHole,
		MudGoal
	}

	public enum GroundStyle
	{		
		Unknown,		
		Grass,		
		Mud
	}

	/// <summary>
	/// Outline of a tile's top or bottom face, matched in UpdateLegal. A None or Unknown top
	/// accepts nothing above it, and a Spacer top asks for spacer tiles.
	/// </summary>
	public enum Shape
	{
		Unknown,
		Square,
		Curve,
		Diagonal,
		Half,
		Spacer,
		None
	}

	public Style style { get; private set; }
	public GroundStyle groundStyle { get; private set; }	
	public bool isFixed { get; private set; }

	public GameObject clip { get; private set; }
	public GridLocation location { get; private set; }
	public Facing facing { get; private set; }
	public Layout layout { get; private set; }
	/// <summary>
	/// Set by UpdateLegal and read by the tile above when that tile checks its own legality.
	/// </summary>
	public bool isLegal { get; private set; }
	/// <summary>
	/// Assigned only in CreateFromJson, for the mole hole styles.
	/// </summary>
	public int moleHoleOrder { get; private set; }
	public TileRef tileRef { get; private set; }

	public Shape topShape { get; private set; }
	public Shape bottomShape { get; private set; }
	/// <summary>
	/// On a tile with a Spacer top, this is how many spacer tiles must sit above it before a
	/// Square-bottomed tile is legal. Each spacer holds the count of the tile below it minus one.
	/// </summary>
	public int spacersRequired { get; private set; }
	public bool destroyed { get; private set; }

	/// <summary>
	/// The stack for this tile's column, looked up from the layout on every access.
	/// </summary>
	public Stack stack { get { return layout.GetStack(location); } }
	public bool isTop { get { return stack.top == this; } }
	public bool isBottom { get { return stack.bottom == this; } }

	public Tile tileBelow
	{
		get
		{
			if(isBottom)
				return null;
			// Index 0 is the bottom of the stack, so the tile below sits one index lower and the
			// tile above one index higher.
			int idx = stack.GetPosition(this);
			if(idx < 0)
				return null;
			return stack.tiles[idx-1];
		}
	}

	public Tile tileAbove
	{
		get
		{
			if(isTop)
				return null;
			int idx = stack.GetPosition(this);
			if(idx < 0)
				return null;
			return stack.tiles[idx+1];
		}
	}

	public Tile tileNorth
	{
		get { return GetTileByOffset(0, 1); }
	}

	public Tile tileSouth
	{
		get { return GetTileByOffset(0, -1); }
	}

	public Tile tileEast
	{
		get { return GetTileByOffset(1, 0); }
	}

	public Tile tileWest
	{
		get { return GetTileByOffset(-1, 0); }
	}
	
	/// <summary>
	/// Returns the tile at the same stack height in a neighbouring column. For example, offset (1,
	/// 0) from height 2 at (3, 4) gives height 2 at (4, 4). It returns null if that column is
	/// missing or not tall enough.
	/// </summary>
	public Tile GetTileByOffset(int offsetX, int offsetZ)
	{
		int idx = stack.GetPosition(this);
		if(idx < 0)
			return null;
		var newStack = layout.GetStack(new GridLocation(location.x + offsetX, location.z + offsetZ));
		if(newStack == null)
			return null;		
		if(idx >= newStack.tiles.Count)
			return null;
		return newStack.tiles[idx];
	}
		
	/// <summary>
	/// Maps a facing to a rotation about the vertical axis in steps of 90 degrees, from North at 0
	/// to West at 270. Unknown is treated as North.
	/// </summary>
	public static Vector3 Euler(Facing facingDirection)
	{
		switch(facingDirection)
		{
		case Facing.North: return Vector3.up * 0f;
		case Facing.East: return Vector3.up * 90f;
		case Facing.South: return Vector3.up * 180f;
		case Facing.West: return Vector3.up * 270f;
		default: return Vector3.up * 0f;
		}
	}

	/// <summary>
	/// Rounds world x and z to the nearest grid cell and ignores height, e.g. (2.6, 1, -0.4) snaps
	/// to (3, 0).
	/// </summary>
	public static GridLocation Snap(Vector3 position)
	{
		return new GridLocation(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
	}
	
	public static Tile Create(Layout layout, Tile.Style style, GameObject parent, GridLocation location = new GridLocation(), Facing facing = Facing.North, bool isFixed = false)
	{
		// Fixed tiles and the ignoreLimits switch bypass the per-style stock limit; otherwise an
		// exhausted style yields null.
		if(!isFixed && layout.TilesRemaining(style) <= 0 && !Layout.ignoreLimits)
		{
			DevPanel.Log("No more " + style + " tiles left");
			return null;
		}

		Tile tl = new Tile();
		tl.destroyed = false;
		tl.layout = layout;
		tl.style = style;		
		tl.facing = facing;		

		// The prefab path and the object name both come from the style name, and Destroy returns
		// the clip to the pool under the same path.
		tl.clip = PrefabPool.Get("blocks/" + tl.style.ToString(), parent);
		tl.clip.name = tl.style.ToString();
		tl.isFixed = isFixed;

		tl.tileRef = tl.clip.GetComponent<TileRef>();
		tl.tileRef.tile = tl;
		// Passing creating skips the legality and material updates here, because the shapes are
		// not yet set. Those updates run after AddTile below.
		tl.SetLocation(location, true);

		tl.clip.transform.localEulerAngles = Euler(tl.facing);

		// Pig and every Mud style stand on mud ground; all other styles stand on grass.
		switch(style)
		{
		case Style.Pig:
		case Style.MudBlock:
		case Style.MudRamp:
		case Style.MudSteepRampA:
		case Style.MudSteepRampB:
		case Style.MudDiagonal:
		case Style.MudCurve:
		case Style.MudCurveRamp:
		case Style.MudMoleHole:
		case Style.MudGoal:			
			tl.groundStyle = GroundStyle.Mud;
			break;
		default:
			tl.groundStyle = GroundStyle.Grass;
			break;
		}

		// Shapes decide what may stack. For example, a Ramp has a Square bottom but a None top, so
		// nothing can stand on it, while a Goal's Spacer top needs 5 spacers before a
		// Square-bottomed tile fits. Only Unknown has no case, which leaves both shapes Unknown
		// and spacersRequired at 0.
		switch(style)
		{
		case Tile.Style.Foundation:
			tl.bottomShape = Shape.Spacer;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.Spacer:
			tl.bottomShape = Shape.Spacer;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.Block:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Square;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.Ramp:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.SteepRampA:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Half;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.SteepRampB:
			tl.bottomShape = Shape.Half;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.Diagonal:
			tl.bottomShape = Shape.Diagonal;
			tl.topShape = Shape.Diagonal;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.DiagonalWall:
			tl.bottomShape = Shape.Diagonal;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.Curve:
			tl.bottomShape = Shape.Curve;
			tl.topShape = Shape.Curve;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.CurveRamp:
			tl.bottomShape = Shape.Curve;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudBlock:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Square;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudRamp:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudSteepRampA:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Half;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudSteepRampB:
			tl.bottomShape = Shape.Half;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudDiagonal:
			tl.bottomShape = Shape.Diagonal;
			tl.topShape = Shape.Diagonal;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudCurve:
			tl.bottomShape = Shape.Curve;
			tl.topShape = Shape.Curve;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudCurveRamp:
			tl.bottomShape = Shape.Curve;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.MudGoal:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 3;
			break;
		case Tile.Style.MudMoleHole:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 6;
			break;
		case Tile.Style.BlockWall:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 2;
			break;
		case Tile.Style.BlockCornerWall:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 2;
			break;
		case Tile.Style.CurveWall:
			tl.bottomShape = Shape.Curve;
			tl.topShape = Shape.None;
			tl.spacersRequired = 0;
			break;
		case Tile.Style.PumpkinBumper:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 2;
			break;
		case Tile.Style.MoleHole:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 6;			
			break;
		case Tile.Style.Cone:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 4;
			break;
		case Tile.Style.Fan:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 4;
			break;
		case Tile.Style.Sprinkler:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 6;
			break;
		case Tile.Style.HayBale:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 2;
			break;
		case Tile.Style.Shirley:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 3;
			break;
		case Tile.Style.Pig:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 3;
			break;
		case Tile.Style.Tee:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 3;
			break;
		case Tile.Style.Goal:
			tl.bottomShape = Shape.Square;
			tl.topShape = Shape.Spacer;
			tl.spacersRequired = 5;
			break;
		}

		layout.AddTile(tl);
		tl.UpdateLegal();
		tl.UpdateMaterial();
		// The tile below may have been the top before, so its renderer choice is refreshed as
		// well.
		if(tl.tileBelow != null)
			tl.tileBelow.UpdateMaterial();
		if(tl.destroyed)
			return null;
		return tl;
	}

	public static Tile CreateFromJson(JSONNode json, Layout layout, GameObject parent, int offsetX = 0, int offsetZ = 0)
	{
		// Enum.Parse throws on a style or facing name that is not in the enums. The offsets shift
		// the stored grid position, e.g. x=2 with offsetX=5 places the tile at x=7.
		Tile.Style style = (Tile.Style)Enum.Parse(typeof(Tile.Style), json["style"]);		
		Tile.Facing facing = (Tile.Facing)Enum.Parse(typeof(Tile.Facing), json["facing"]);
		bool isFixed = json["isFixed"].AsBool;
		GridLocation location = new GridLocation(json["x"].AsInt + offsetX, json["z"].AsInt + offsetZ);
		Tile tl = Create(layout, style, parent, location, facing, isFixed);
		// The order is read only when Create succeeded. AsJson writes it as the tile's index in
		// the layout's mole hole list.
		if(tl != null && (style == Tile.Style.MoleHole || style == Tile.Style.MudMoleHole))
		{
			tl.moleHoleOrder = json["moleHoleOrder"].AsInt;
		}
		return tl;
	}

	public void SetLocation(Vector3 location)
	{		
		SetLocation(Snap(location));
	}

    public void SetLocation(GridLocation location, bool creating = false)
    {
        // The old tile below is captured before the move, because afterwards tileBelow refers to
        // the new stack. That old tile may now be a top and need its material refreshed.
        Tile tmpTileBelow = null;
        if(!creating)
            tmpTileBelow = tileBelow;
        // Removing the tile from the old stack and adding it to the new one puts it on top of the
        // target column.
        stack.tiles.Remove(this);
        this.location = location;
        stack.tiles.Add(this);

        // Height is the stack index divided by 4, so each level is a quarter unit: index 3 sits at
        // y = 0.75.
        clip.transform.localPosition = new Vector3(this.location.x, stack.GetPosition(this) / 4f, this.location.z);

        if (!creating)
        {
            UpdateLegal();
            UpdateMaterial();
            if (tileBelow != null) tileBelow.UpdateMaterial();
            if (tmpTileBelow != null) tmpTileBelow.UpdateMaterial();
        }
    }

	/// <summary>
	/// A positive direction turns North to East to South to West, and any other value turns the
	/// other way. An Unknown facing is left unchanged.
	/// </summary>
	public void Rotate(int direction)
	{
		switch(facing)
		{
		case Facing.North: facing = direction > 0 ? Facing.East : Facing.West; break;
		case Facing.East: facing = direction > 0 ? Facing.South : Facing.North; break;
		case Facing.South: facing = direction > 0 ? Facing.West : Facing.East; break;
		case Facing.West: facing = direction > 0 ? Facing.North : Facing.South; break;
		}
		clip.transform.localEulerAngles = Euler(facing);
		UpdateLegal();
		UpdateMaterial();
	}

	public JSONClass AsJson()
	{
		JSONClass obj = new JSONClass();
		obj.Add("style", style.ToString());
		// All values are stored as strings, such as isFixed as True or False, and CreateFromJson
		// reads them back through AsBool and AsInt.
		obj.Add("isFixed", isFixed.ToString());
		obj.Add("x", location.x.ToString());
		obj.Add("z", location.z.ToString());
		obj.Add("facing", facing.ToString());
		if(style == Style.MoleHole || style == Style.MudMoleHole)
		{
			// Saves the tile's current position in the layout's mole hole list; IndexOf gives -1
			// if the tile is not in it.
			obj.Add("moleHoleOrder", layout.moleHoles.IndexOf(this).ToString());
		}
		return obj;
	}

	/// <summary>
	/// Recomputes isLegal from scratch. The checks accumulate, so any rule that fails leaves the
	/// tile illegal.
	/// </summary>
	void UpdateLegal()
	{		
		isLegal = true;
		// Only fixed tiles and foundations may sit at the bottom of a column, and a foundation may
		// sit nowhere else.
		if(!isFixed && style != Style.Foundation && isBottom)
		{
			isLegal = false;
		}

		if(style == Style.Foundation && !isBottom)		
		{
			isLegal = false;	
		}

		// Illegality spreads upward, judged from the value the tile below holds at this moment.
		if(tileBelow != null && !tileBelow.isLegal)		
		{
			isLegal = false;
		}

		if(tileBelow == null && style == Style.Spacer)
		{
			isLegal = false;
		}

		// The remaining rules compare this tile against the tile below, so a bottom tile stops
		// here.
		if(tileBelow == null)
			return;

		// Mole holes may not sit directly on a spacer or a foundation.
		if(style == Style.MoleHole || style == Style.MudMoleHole)
		{
			if(tileBelow.style == Style.Spacer ||				
			   tileBelow.style == Style.Foundation
			   )
			{
				isLegal = false;
			}
		}

		if(style == Style.Spacer)
		{
			// Counts down the spacers still owed: on a Goal with 5, the first spacer gets 4 and
			// the fifth gets 0.
			spacersRequired = tileBelow.spacersRequired - 1;
		}
				
		// A Square top accepts any bottom. Curve, Diagonal and Half tops need a matching bottom
		// and the same facing, and a Diagonal bottom also fits a Curve top.
		switch(tileBelow.topShape)
		{
		case Shape.Square:
			break;
		case Shape.Curve:
			if(bottomShape != Shape.Curve && bottomShape != Shape.Diagonal)			
			{
				isLegal = false;
			}
			if(tileBelow.facing != facing)
			{
				isLegal = false;
			}
			break;
		case Shape.Diagonal:			
			if(bottomShape != Shape.Diagonal)			
			{
				isLegal = false;
			}
			if(tileBelow.facing != facing)
			{
				isLegal = false;
			}
			break;
		case Shape.Half:			
			if(bottomShape != Shape.Half)
			{
				isLegal = false;
			}
			if(tileBelow.facing != facing)
			{
				isLegal = false;
			}
			break;
		// A Spacer bottom always fits a Spacer top, and a Square bottom fits only once the count
		// below reaches zero, e.g. on a Foundation or on the fifth spacer above a Goal. Any other
		// bottom is illegal.
		case Shape.Spacer:
			if(bottomShape == Shape.Spacer)
				break;
			if(bottomShape == Shape.Square && tileBelow.spacersRequired <= 0)
				break;
			isLegal = false;
			break;
		case Shape.Unknown:
			isLegal = false;
			break;
		case Shape.None:
			isLegal = false;
			break;
		}		
	}

	/// <summary>
	/// Only the two styles with resettable components are handled; every other style does nothing.
	/// </summary>
	public void Reset()
	{
		switch(style)
		{
		case Style.Shirley: clip.GetComponentInChildren<Shirley>().Reset(); break;
		case Style.Pig: clip.GetComponent<Pig>().Reset(); break;
		}
	}

	/// <summary>
	/// Top tiles paint the top renderer and all other tiles paint the deep renderer. The illegal
	/// material overrides the fixed or editable one. Where a deep variant exists, only one of the
	/// top and deep objects is active.
	/// </summary>
	void UpdateMaterial()
	{		
		Renderer r;
		Material mat = Materials.inst.unknown;

		r = isTop ? tileRef.topRenderer : tileRef.deepRenderer;

		mat = isFixed ? Materials.inst.commonFixed : Materials.inst.commonEditable;
		if(!isLegal)
			mat = Materials.inst.commonIllegal;

		if(tileRef.deep != null)
		{
			tileRef.top.SetActive(isTop);
			tileRef.deep.SetActive(!isTop);
		}

		if(r == null)
		{
			return;
		}

		r.material = mat;
	}

	/// <summary>
	/// Marks the tile destroyed, so a Create that finds it destroyed returns null.
	/// </summary>
	public void Destroy()
	{
		destroyed = true;

		// The tile below is captured before removal, because it becomes the column's top
		// afterwards and needs its renderer switched.
		Tile bTile = tileBelow;
		// Cancels any pending delayed call to UpdateMaterial before the clip goes back to the
		// pool.
		Delays.Forget(UpdateMaterial);
		layout.RemoveTile(this);
		stack.tiles.Remove(this);
		PrefabPool.Return("blocks/" + style.ToString(), clip);
		if(bTile != null)
			bTile.UpdateMaterial();		
	}
}
