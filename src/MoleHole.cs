/*
 * Runs a mole hole tile. A ball entering the hole is reported through an event together with its
 * velocity; later, ActivateAfterAnim can reactivate and relaunch the ball once the hole's
 * animation has finished. Static members run a shared cycle that, every 4 seconds, makes the next
 * legal hole in the layout play its idle animation. StartAnimating begins that cycle and
 * StopAnimating ends it.
 */
using UnityEngine;
using System.Collections.Generic;
using com.draritec.lib;

public class MoleHole : MonoBehaviour 
{
	public GameObject launcher;
	public TileRef tileRef;
	public Animation anim;
	
	/// <summary>
	/// Velocities recorded by BallSensed when a ball enters the sensor trigger, keyed by the ball
	/// object.
	/// </summary>
	Dictionary<GameObject, Vector3> ballVelocities;
	
	static Layout layout;
	static int curTileIdx;
	static Animation curAnim;

	void Start()
	{
		ballVelocities = new Dictionary<GameObject, Vector3>();		
		anim.gameObject.SetActive(false);
	}
	
	//come in
	void OnCollisionEnter(Collision collision)
	{		
		if(!collision.gameObject.name.ToLower().EndsWith("ball"))
			return;

		var tb = new TileBall(){ 
			tile = tileRef.tile, 
			ball = collision.gameObject, 
			velocity = collision.gameObject.GetComponent<Rigidbody>().velocity
		};
		// A velocity recorded by the sensor takes precedence over the rigidbody's velocity at
		// collision time.
		if(ballVelocities.ContainsKey(collision.gameObject))
		{
			tb.velocity = ballVelocities[collision.gameObject];
		}
		Events.Send("EVENT_MOLEHOLE_HIT", tb);

		if(Game.inst != null && Game.inst.state == Game.State.PlayingSimulating)
			Sounds.Play("mole_in");
	}
	
	public void ActivateAfterAnim(object ballObj, object unused)
	{		
		var ball = (BallHandler) ballObj;
		if(Game.inst == null)
			return;
		if(ball == null)
			return;
		if(ball.gameObject == null)
			return;
		
		// Ghost balls are only shown again, with no launch and no animation.
		if(ball.style == BallHandler.Style.Ghost)
		{		
			ball.Show();
			return;
		}
		
		// Retries every 0.25 seconds until the hole's animation stops, then launches after a
		// further 0.3 seconds.
		if(anim.isPlaying)
		{
			Delays.Invoke(ActivateAfterAnim, ballObj, null, 0.25f);
			return;
		}
		
		Delays.Invoke(LaunchBall, ballObj, null, 0.3f);
	}

	void LaunchBall(object ballObj, object unused)
	{
		var ball = (BallHandler) ballObj;
		if(Game.inst == null)
			return;
		if(ball == null)
			return;
		if(ball.gameObject == null)
			return;

		ball.gameObject.SetActive(true);
		anim.gameObject.SetActive(true);
		anim.Play("MolePopUp");

		if(Game.inst != null && Game.inst.state == Game.State.PlayingSimulating)
		{
			Sounds.Play("mole_out");		
			Sounds.Play("ball_whoosh");
		}
	}
	
	public void BallSensed(GameObject ball)
	{				
		ballVelocities[ball] = ball.GetComponent<Rigidbody>().velocity;
	}

	void Destroy()
	{
		ballVelocities.Clear();
		Delays.Forget(ActivateAfterAnim);
		Delays.Forget(LaunchBall);
	}

	/// <summary>
	/// Registers the listener that deactivates finished animation objects and starts the 4-second
	/// cycle from the first hole.
	/// </summary>
	public static void StartAnimating(Layout layout)
	{
		Events.Listen("EVENT_MOLEHOLE_ANIM_COMPLETE", OnMoleHoleAnimComplete);		
		MoleHole.layout = layout;
		curTileIdx = 0;
		Delays.Invoke(AnimateNextMoleHole, 4f);
	}
	
	static void AnimateNextMoleHole()
	{
		// Rescheduled first, so the cycle keeps going even when this call returns early.
		Delays.Invoke(AnimateNextMoleHole, 4f);
		if(layout.moleHoles.Count <= 0)
			return;
		
		// Brings the index back into range, which also covers the increment made on illegal holes
		// and a list that has shrunk.
		curTileIdx %= layout.moleHoles.Count;
		curAnim = layout.moleHoles[curTileIdx].clip.GetComponentInChildren<MoleHole>().anim;
		// A hole that is still animating is retried on the next tick without advancing the index.
		if(curAnim.isPlaying)
			return;
		
		if(!layout.moleHoles[curTileIdx].isLegal)
		{
			curTileIdx++;
			return;
		}
		
		curAnim.gameObject.SetActive(true);
		curAnim.Play("MoleIdle");
		
		curTileIdx = (curTileIdx + 1) % layout.moleHoles.Count;
	}
	
	public static void OnMoleHoleAnimComplete(object animObj)
	{
		GameObject go = (GameObject) animObj;
		if(go == null)
			return;
		go.SetActive(false);
	}

	public static void StopAnimating()
	{
		Delays.Forget(AnimateNextMoleHole);
		Events.Forget("EVENT_MOLEHOLE_ANIM_COMPLETE", OnMoleHoleAnimComplete);		
		layout = null;
	}
}
