/*
 * Holds scene-assigned materials in editable, fixed and illegal variants, reachable through a
 * static inst that Awake sets.
 */
using UnityEngine;

public class Materials : MonoBehaviour
{
	public Material unknown;
	public Material commonEditable;
	public Material commonFixed;
	public Material commonIllegal;
	public Material oldGrassEditable;
	public Material oldGrassFixed;
	public Material oldGrassIllegal;
	public Material oldMudEditable;
	public Material oldMudFixed;
	public Material oldMudIllegal;

	public static Materials inst;
	
	void Awake ()
	{
		inst = this;
	}
}
