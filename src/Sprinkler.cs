using UnityEngine;
using com.draritec.lib;

public class Sprinkler : MonoBehaviour
{

	void OnTriggerStay(Collider collider)
	{
		if (collider.attachedRigidbody == null)
			return;

		// Lift is applied every physics step to any rigidbody inside, even outside simulation.
		collider.attachedRigidbody.AddForce(40f*Vector3.up, ForceMode.Force);

		//If Game component doesn't exist yet, return
		if (Game.inst == null)
			return;

		if (Game.inst.state != Game.State.PlayingSimulating)
			return;

		//'Whoosh' loop on balls when they are inside the sprinkler
		if (Sounds.IsPlaying("ball_whoosh"))
			return;

		// Started only when not already playing, so the sound loops rather than stacking.
		Sounds.Play("ball_whoosh");
	}
}
