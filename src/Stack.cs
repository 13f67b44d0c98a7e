/*
 * Holds the tiles at one grid cell in placement order, with index 0 as the bottom and the last
 * index as the top; top and bottom are null when the stack is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stack {
	public List<Tile> tiles;
	public GridLocation location;
	
	public Stack(GridLocation location) {
		this.location = location;
		tiles = new List<Tile>();
	}
	
	public Tile top { 
		get {
			if (tiles.Count == 0) return null;
			return tiles[tiles.Count - 1];
		}
	}
	
	public Tile bottom { 
		get {
			if (tiles.Count == 0) return null;
			return tiles[0];
		}
	}
	
	public int height { 
		get {
			return tiles.Count;
		}
	}
	
	public int GetPosition(Tile tile) {
		return tiles.IndexOf(tile);
	}
	
	/// <summary>
	/// Weight is round(√(2·height)) plus a bonus for the top tile's style. For example, a height of
	/// 2 with a Tee on top gives 2 + 10 = 12, and a height of 1 gives 1 plus any bonus.
	/// </summary>
	public int GetInterestWeight() {
		if (tiles.Count <= 0) return 0;
		int weight = Mathf.RoundToInt(Mathf.Sqrt(2 * height));
		switch (top.style) {
			case Tile.Style.PumpkinBumper:
			case Tile.Style.Cone:
			case Tile.Style.HayBale:
			case Tile.Style.MoleHole:
			case Tile.Style.MudMoleHole:
				weight += 3;
				break;
			case Tile.Style.Fan:
			case Tile.Style.Sprinkler:
			case Tile.Style.Shirley:
			case Tile.Style.Pig:
				weight += 6;
				break;
			case Tile.Style.MudGoal:
			case Tile.Style.Goal:
			case Tile.Style.Tee:
				weight += 10;
				break;
		}
		return weight;
	}
}
