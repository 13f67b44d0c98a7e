/*
 * Holds scene-assigned meshes, grouped by shape, and makes them reachable through a static inst.
 * inst is set in Start rather than Awake, so it stays null until this component's Start has run.
 */
using UnityEngine;

public class Meshes : MonoBehaviour
{
	public Mesh blockBase;
	public Mesh blockEast;
	public Mesh blockNorth;
	public Mesh blockSouth;
	public Mesh blockTop;
	public Mesh blockWest;

	public Mesh curveBase;
	public Mesh curveRamp;
	public Mesh curveTop;
	public Mesh curveWall;

	public Mesh diagonalBase;
	public Mesh diagonalTop;
	public Mesh diagonalWall;

	public Mesh goalTop;
	public Mesh moleHoleTopper;

	public Mesh rampEast;
	public Mesh rampNorth;
	public Mesh rampRamp;
	public Mesh rampSouth;

	public Mesh sprinklerTop;

	public Mesh steepRampANorth;
	public Mesh steepRampARamp;
	public Mesh steepRampASouth;
	public Mesh steepRampATop;

	public Mesh steepRampBNorth;
	public Mesh steepRampBRamp;
	public Mesh steepRampBSouth;

	public static Meshes inst;
	
	void Start ()
	{
		inst = this;
	}
}
