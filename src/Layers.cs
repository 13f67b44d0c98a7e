/*
 * Caches physics layer indices and their single-bit masks, looked up by name; Init must run before
 * any field is read, since they default to zero.
 */
using UnityEngine;

public static class Layers
{

	public static void Init()
	{
		// Shifting 1 by the layer index gives a raycast mask, e.g. layer 8 yields 256.
		touchableMask = 1 << LayerMask.NameToLayer("Touchable");
		floorMask = 1 << LayerMask.NameToLayer("Floor");
		groundMask = 1 << LayerMask.NameToLayer("Ground");
		ballMask = 1 << LayerMask.NameToLayer("Ball");
		touchableBlockMask = 1 << LayerMask.NameToLayer("TouchableBlock");
		touchableLayer = LayerMask.NameToLayer("Touchable");
		floorLayer = LayerMask.NameToLayer("Floor");
		groundLayer = LayerMask.NameToLayer("Ground");
		ballLayer = LayerMask.NameToLayer("Ball");
		touchableBlockLayer = LayerMask.NameToLayer("TouchableBlock");
	}
	
	public static int touchableMask;
	public static int floorMask;
	public static int groundMask;
	public static int ballMask;
	public static int touchableBlockMask;
	
	public static int touchableLayer;
	public static int floorLayer;
	public static int groundLayer;
	public static int ballLayer;
    public static int touchableBlockLayer;
}

/// <summary>
/// Immutable pair of integer grid coordinates on x and z.
/// </summary>
public struct GridLocation
{

	public readonly int x;
	public readonly int z;

	public GridLocation(int x, int z)
	{
		this.x = x;
		this.z = z;
	}
}
