/*
 * Links a scene object to its Tile; the field isn't serialized, so it is set at runtime, and
 * BallHandler reads its groundStyle.
 */
using UnityEngine;
using System;

public class TileRef : MonoBehaviour
{
	[NonSerialized]
	public Tile tile;
	public GameObject top;
	public GameObject deep;
	public Renderer topRenderer;
	public Renderer deepRenderer;
}
