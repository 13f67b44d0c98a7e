/*
 * Builds the ground colliders for a layout. Generate clears the last result, then copies the faces
 * of each tile not covered from above into one vertex and triangle list per ground style. Each
 * non-empty list becomes a child of holder on the ground layer, with a MeshCollider and a
 * GroundRef naming the style. Clear destroys those children and their meshes; Destroy also drops
 * the layout and holder.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollisionMesh {
	private Layout layout;
	private GameObject holder;
	/// <summary>
	/// These are the children made by the last Generate, which Clear destroys together with their
	/// meshes.
	/// </summary>
	private List<GameObject> grounds = new List<GameObject>();

	public CollisionMesh(Layout layout, GameObject holder) {
		this.layout = layout;
		this.holder = holder;
	}

	public void Generate() {
		Clear();
		var vertices = new Dictionary<Tile.GroundStyle, List<Vector3>>();
		var triangles = new Dictionary<Tile.GroundStyle, List<int>>();
		foreach (var tile in layout.allTiles) {
			if (IsCovered(tile)) continue;
			if (!vertices.ContainsKey(tile.groundStyle)) {
				vertices[tile.groundStyle] = new List<Vector3>();
				triangles[tile.groundStyle] = new List<int>();
			}
			var verts = vertices[tile.groundStyle];
			foreach (var face in Faces(tile.style)) {
				if (face == null) continue;
				// Each face's indices are shifted by the vertices already in the list: a face
				// added after 4 vertices has its index 0 become 4.
				int offset = verts.Count;
				// Points go from tile space to world space and then into holder's space, matching
				// children parented under holder with their local transform kept.
				foreach (var v in face.vertices) verts.Add(holder.transform.InverseTransformPoint(tile.clip.transform.TransformPoint(v)));
				foreach (var i in face.triangles) triangles[tile.groundStyle].Add(offset + i);
			}
		}
		foreach (var style in vertices.Keys) {
			// A style whose tiles gave only Foundation or Spacer faces gets no object.
			if (vertices[style].Count <= 0) continue;
			var mesh = new Mesh();
			mesh.name = style.ToString();
			mesh.vertices = vertices[style].ToArray();
			mesh.triangles = triangles[style].ToArray();
			mesh.RecalculateBounds();

			var ground = new GameObject(style.ToString());
			ground.layer = Layers.groundLayer;
			ground.transform.SetParent(holder.transform, false);
			ground.AddComponent<MeshFilter>().mesh = mesh;
			ground.AddComponent<MeshCollider>().sharedMesh = mesh;
			ground.AddComponent<GroundRef>().groundStyle = style;
			grounds.Add(ground);
		}
	}

	/// <summary>
	/// A tile with nothing above it is uncovered; a tile above covers it unless it has one of these
	/// styles.
	/// </summary>
	private static bool IsCovered(Tile tile) {
		var above = tile.tileAbove;
		if (above == null) return false;
		switch (above.style) {
			case Tile.Style.Spacer:
			case Tile.Style.CurveWall:
			case Tile.Style.DiagonalWall:
			case Tile.Style.SteepRampB:
			case Tile.Style.MudSteepRampB:
				return false;
		}
		return true;
	}

	/// <summary>
	/// Foundation and Spacer give no faces, steep ramp A gives two, and any style not listed uses
	/// the plain block top.
	/// </summary>
	private static Mesh[] Faces(Tile.Style style) {
		var m = Meshes.inst;
		switch (style) {
			case Tile.Style.Foundation:
			case Tile.Style.Spacer:
				return new Mesh[0];
			case Tile.Style.Goal:
			case Tile.Style.MudGoal:
				return new[] { m.goalTop };
			case Tile.Style.MoleHole:
			case Tile.Style.MudMoleHole:
				return new[] { m.moleHoleTopper };
			case Tile.Style.Sprinkler:
				return new[] { m.sprinklerTop };
			case Tile.Style.Ramp:
			case Tile.Style.MudRamp:
				return new[] { m.rampRamp };
			case Tile.Style.SteepRampA:
			case Tile.Style.MudSteepRampA:
				return new[] { m.steepRampARamp, m.steepRampATop };
			case Tile.Style.SteepRampB:
			case Tile.Style.MudSteepRampB:
				return new[] { m.steepRampBRamp };
			case Tile.Style.Diagonal:
			case Tile.Style.MudDiagonal:
				return new[] { m.diagonalTop };
			case Tile.Style.DiagonalWall:
				return new[] { m.diagonalWall };
			case Tile.Style.Curve:
			case Tile.Style.MudCurve:
				return new[] { m.curveTop };
			case Tile.Style.CurveRamp:
			case Tile.Style.MudCurveRamp:
				return new[] { m.curveRamp };
			case Tile.Style.CurveWall:
				return new[] { m.curveWall };
			default:
				return new[] { m.blockTop };
		}
	}

	public void Clear() {
		foreach (var ground in grounds) {
			// Generate makes a new mesh for each object, so the mesh is destroyed along with the
			// object.
			Object.Destroy(ground.GetComponent<MeshFilter>().sharedMesh);
			GameObject.Destroy(ground);
		}
		grounds.Clear();
	}

	public void Destroy() {
		Clear();
		layout = null;
		holder = null;
	}
}
