using UnityEngine;
using com.draritec.lib;

public class Shirley : MonoBehaviour
{
	public Animation anim;
	
	bool releasedMultiball = false;
	string animState;

	void Start()
	{
		PlayAnim("ShirleyIdle");
	}

	void Update()
	{
		if (anim.isPlaying)
			return;

		// When a clip ends, the look clip is picked with chance 0.2, otherwise idle.
		PlayAnim(Maths.RandomChance(0.2f) ? "ShirleyLook" : "ShirleyIdle");
	}

	void OnCollisionEnter(Collision collision)
	{
		if (Game.inst != null && Game.inst.state == Game.State.PlayingSimulating)
			Delays.Invoke(ShirleyHit, 0.65f);
		
		var relativeVelocity = collision.relativeVelocity;
		relativeVelocity.y = 0; //Ignore up/down movement

		//Is face colliding with ball?
		if (collision.gameObject.name != "Ball")
			return;
		
		if (relativeVelocity.magnitude < 1f) //Increase this number to decrease hit strength
			return;

		BallHandler ball = collision.gameObject.GetComponent<BallHandler>();
		var direction = ball.prevVelocity;
		// Keeps the ball's previous horizontal velocity and forces the vertical part to 1, lifting
		// it.
		direction.y = 1;
		collision.transform.position += ball.prevVelocity.normalized*0.8f; //Push it forward a bit

		//Redirect the ball
		collision.rigidbody.velocity = direction;

		//Release all balls
		if (!releasedMultiball)
		{
			if (Game.inst != null && Game.inst.state == Game.State.PlayingSimulating) //Only trigger during gameplay
			{
				//Send two extra balls, launched outwardly from the current hit
				var offsetSign = Vector3.Cross(direction, Vector3.up);
				// 0.4 sideways, perpendicular to the new direction, so the extra balls start
				// either side of the hit ball.
				offsetSign = offsetSign.normalized*0.4f;
				offsetSign.y = 0;
				// The extra balls head 30 degrees either way about the vertical axis from the
				// redirect direction.
				Game.inst.AddMultiball(collision.transform.position - offsetSign, Quaternion.AngleAxis(30f, Vector3.up)*direction);
				Game.inst.AddMultiball(collision.transform.position + offsetSign, Quaternion.AngleAxis(-30f, Vector3.up)*direction);
				releasedMultiball = true; //Make sure next hit only releases all balls
				Sounds.Play("pop");
			}
		}

		//Play hit animation
		SetCollisions(false);
		// Colliders stay off for 0.1 s after a hit; Reset also turns them back on.
		Delays.Invoke(SetCollisions, true, 0.1f);
		PlayAnim("ShirleyHit");

		if (Game.inst != null && Game.inst.state == Game.State.PlayingSimulating)
		{
			Sounds.Play("ball_transmit");
		}
	}
	
	void PlayAnim(string animation)
	{
        // Dont play the animation during the editing mode
		if (Game.inst == null)
			return;
		
		//Don't restart the animation unnecessarily
		if (Game.inst.state != Game.State.PlayingSimulating)
			if (animState == animation && anim.isPlaying)
				return;

		// Outside simulation a clip already playing is not restarted; during simulation every call
		// restarts it from time 0.
		animState = animation;
		anim.Play(animState);
		anim[animState].time = 0;
		anim[animState].speed = 1;
	}

	public void Reset()
	{
		releasedMultiball = false;
		SetCollisions(true);
	}

	void ShirleyHit()
	{
		Sounds.Play("hit_shirley");
	}
	
	void SetCollisions(bool enabled)
	{
		var colliders = GetComponents<Collider>();
		foreach (var c in colliders)
			c.enabled = enabled;
	}
	
	void OnDestroy()
	{
		// Pending delays are cancelled so they never run on a destroyed object.
		Delays.Forget(SetCollisions);
		Delays.Forget(ShirleyHit);
	}
}
