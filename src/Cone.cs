/*
 * Pushes a ball away from the cone's centre when the ball hits. It replays the hit animation from
 * its start, and plays a sound only while the game is simulating.
 */
using UnityEngine;
using com.draritec.lib;

public class Cone : MonoBehaviour
{	
	public GameObject centre;
	public Animation anim;
	
	void OnCollisionEnter(Collision collision)
	{		
		if(!collision.gameObject.name.ToLower().EndsWith("ball"))
			return;
		
		// Impact speed is clamped to 0.5–3 and then scaled by 100, so the push is 50–300 along the
		// direction from the centre to the ball.
		collision.rigidbody.AddForce(Mathf.Clamp(collision.relativeVelocity.magnitude, 0.5f, 3f) * 100f * (collision.transform.position - centre.transform.position).normalized);
		
		anim.Play("ConeHit");		
		anim["ConeHit"].time = 0f;
		anim["ConeHit"].speed = 1f;

		if(Game.inst != null && Game.inst.state == Game.State.PlayingSimulating)
			Sounds.Play("hit_cone");
	}
}
