/*
 * Tags an object with the ground style that BallHandler reads when the ball touches it.
 */
using UnityEngine;

public class GroundRef : MonoBehaviour
{
	public Tile.GroundStyle groundStyle;
}
