/*
 * While a rigidbody stays inside the trigger, this pushes it along the object's negative right
 * axis with force 11 and sets the shared inWind flag.
 */
using UnityEngine;

public class Fan : MonoBehaviour 
{
	public static float fanVolume = 0;
	public static bool inWind = false;
	
	void OnTriggerStay(Collider collider)
	{
		if(collider.attachedRigidbody == null)
			return;		
		collider.attachedRigidbody.AddForce(transform.right * -11f, ForceMode.Force);
		inWind = true;
	}
}
