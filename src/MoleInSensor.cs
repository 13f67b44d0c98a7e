/*
 * Forwards each ball-named object that enters this trigger to its MoleHole, which records the
 * ball's velocity at that moment.
 */
using UnityEngine;

public class MoleInSensor : MonoBehaviour
{
	public MoleHole moleHole;
	
	void OnTriggerEnter(Collider item)
	{		
		if(item == null)
			return;
		if(item.gameObject == null)
			return;
		
		if(!item.gameObject.name.ToLower().EndsWith("ball"))
			return;
		
		moleHole.BallSensed(item.gameObject);
	}
}
