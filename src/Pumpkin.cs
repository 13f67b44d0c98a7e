/*
 * Pushes any object whose name ends in "ball" away from the pumpkin's centre and replays the hit
 * animation from its start, ignoring touches slower than 0.2.
 */
using UnityEngine;
using com.draritec.lib;

public class Pumpkin : MonoBehaviour
{
	public GameObject centre;
	public Animation hitAnim;

	void OnCollisionEnter(Collision collision)
	{
		if (!collision.gameObject.name.ToLower().EndsWith("ball"))
			return;

		if (collision.relativeVelocity.magnitude < 0.2f)
			return;

		// The push is a fixed 250 along the centre-to-ball direction, whatever the impact speed.
		collision.rigidbody.AddForce(250f*(collision.transform.position - centre.transform.position).normalized);
		hitAnim.Play("PumpkinHit");
		hitAnim["PumpkinHit"].time = 0;
		hitAnim["PumpkinHit"].speed = 1;
		
		// Mute when level is playing
		if (Game.inst != null && Game.inst.state == Game.State.PlayingSimulating) {
			Sounds.Play("hit_pumpkin");
		}
	}

}
