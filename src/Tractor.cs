using UnityEngine;

public class Tractor : MonoBehaviour
{
	public ParticleSystem smoke;

	void OnCollisionEnter (Collision collision)
	{
		if (collision.collider == null) {
			return;
		}
		if (Game.inst == null) {
			// hit up against the trailer etc in the menu
			return;
		}
		if (Game.inst.state != Game.State.PlayingSimulating) {
			return;
		}
		// Smoke only while simulating, and only for objects whose name ends in "ball", in any
		// case.
		if (!collision.gameObject.name.ToLower ().EndsWith ("ball")) {
			return;
		}
		smoke.Play ();
	}
}
