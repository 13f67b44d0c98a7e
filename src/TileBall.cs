/*
 * Groups a tile with a ball object and a velocity vector.
 */
using UnityEngine;

public struct TileBall {
  public Tile tile;
  public GameObject ball;
  public Vector3 velocity;
}
