/*
 * When a ball hits fast enough horizontally, this sends it on through the bale. The ball is moved
 * 0.8 units along its previous direction and given its previous velocity with an upward component
 * of 3. The burst particles and sounds play only while simulating.
 */
using UnityEngine;
using com.draritec.lib;

public class HayBale : MonoBehaviour 
{
	public GameObject burstEffect;
	public ParticleSystem particles;

	void OnCollisionEnter(Collision collision)
	{		
		Vector3 velocity = collision.relativeVelocity;
		// Vertical speed is dropped, so only horizontal impacts with a speed of at least 4 pass
		// the check below.
		velocity.y = 0;
		if(!collision.gameObject.name.ToLower().EndsWith("ball"))
			return;
		if(velocity.magnitude < 4)
			return;

		BallHandler handler = collision.gameObject.GetComponent<BallHandler>();

		// The velocity from before the impact is reused, so the collision's bounce does not change
		// where the ball heads.
		Vector3 v = handler.prevVelocity;
		v.y = 3;

		collision.transform.position = collision.transform.position + handler.prevVelocity.normalized * 0.8f;

		collision.rigidbody.velocity = v;		

		if(Game.inst == null || Game.inst.state != Game.State.PlayingSimulating)
			return;
		
		burstEffect.transform.position = collision.transform.position;
		burstEffect.transform.forward = velocity;
		particles.time = 0;
		particles.Play();

		Sounds.Play("ball_transmit");
		Sounds.Play("ball_whoosh");
	}
}
