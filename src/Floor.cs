/*
 * Builds an invisible box collider on the floor layer under the layout's bounds, parented to the
 * holder. Create replaces any earlier box, Clear removes it, and Destroy also drops the
 * references.
 */
using UnityEngine;

public class Floor {
	private const float margin = 5f;
	private const float depth = 0.5f;
	private Layout layout;
	private GameObject holder;
	private GameObject floor;

	public Floor(Layout layout, GameObject holder) {
		this.layout = layout;
		this.holder = holder;
	}

	public void Create() {
		Clear();
		var bounds = layout.GetBounds();
		floor = new GameObject("FloorCollider");
		floor.layer = Layers.floorLayer;
		floor.transform.SetParent(holder.transform, false);
		var box = floor.AddComponent<BoxCollider>();
		// The top face sits at y = -0.25, because the centre is half the depth below it and the
		// box is depth tall.
		box.center = new Vector3((bounds.x + bounds.z) / 2, -0.25f - depth / 2, (bounds.y + bounds.w) / 2);
		// Each side spans the bounds plus one, plus the margin at both ends, so x from 0 to 4
		// gives a width of 4 + 1 + 10 = 15.
		box.size = new Vector3(bounds.z - bounds.x + 1 + 2 * margin, depth, bounds.w - bounds.y + 1 + 2 * margin);
	}

	public void Clear() {
		if (floor != null) GameObject.Destroy(floor);
		floor = null;
	}

	public void Destroy() {
		Clear();
		layout = null;
		holder = null;
	}
}
