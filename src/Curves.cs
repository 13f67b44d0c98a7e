/*
 * Exposes two scene-assigned gradients through a static inst that Awake sets.
 */
using UnityEngine;

public class Curves : MonoBehaviour
{
	public Gradient shotPowerHead;
	public Gradient shotPowerTail;

	public static Curves inst;

	void Awake ()
	{
		inst = this;
	}
}
