/*
 * Each frame this reads three trigger sensors to decide whether a non-ghost ball is near or very
 * near the hole, and whether any ball is in it. Nearness drives the flag: it lifts when a ball
 * first comes close and drops a second after the last close sighting. A ball in the hole after
 * many shots triggers a one-time sound.
 */
using UnityEngine;
using com.draritec.lib;
using com.draritec.lib.components;
using System;

public class Goal : MonoBehaviour 
{	
	public GameObject goalSensor;
	public GameObject closeSensor;
	public GameObject veryCloseSensor;
	public Animation flagAnim;

	[NonSerialized]
	public bool ballInHole;

	[NonSerialized]
	public bool ballClose;

	[NonSerialized]
	public bool ballVeryClose;

	[NonSerialized]
	public bool ballPassedClose;

	TrackCollisions goalSensorCollisions;
	TrackCollisions goalCloseCollisions;
	TrackCollisions goalVeryCloseCollisions;

	bool prevBallClose;
	float ballCloseTime;

	static bool playedPhew = false;
	
	void Start()
	{
		goalSensorCollisions = goalSensor.GetComponent<TrackCollisions>();
		goalCloseCollisions = closeSensor.GetComponent<TrackCollisions>();
		goalVeryCloseCollisions = veryCloseSensor.GetComponent<TrackCollisions>();
	}
    
    void Update()
    {
		if(flagAnim == null)
			return;
		
		// Rebuilt each frame from the sensor's current triggers; entries that are null, not balls,
		// or ghost balls are skipped.
		ballClose = false;
		foreach(Collider trigger in goalCloseCollisions.triggers)
		{
			if(trigger == null)
				continue;
			if(trigger.gameObject == null)
				continue;
			if(!trigger.gameObject.name.ToLower().EndsWith("ball"))
				continue;
			if(trigger.gameObject.GetComponent<BallHandler>().style == BallHandler.Style.Ghost)
				continue;
			ballClose = true;
			ballCloseTime = Time.time;
		}

		ballVeryClose = false;
		foreach(Collider trigger in goalVeryCloseCollisions.triggers)
		{
			if(trigger == null)
				continue;
			if(trigger.gameObject == null)
				continue;
			if(!trigger.gameObject.name.ToLower().EndsWith("ball"))
				continue;
			if(trigger.gameObject.GetComponent<BallHandler>().style == BallHandler.Style.Ghost)
				continue;
			ballVeryClose = true;
			ballPassedClose = true;
		}

		// prevBallClose changes only in these two branches, so lift and drop alternate and each
		// plays once per approach.
		if(ballClose && !prevBallClose)
		{
			prevBallClose = ballClose;
			flagAnim.Play("FlagLift");
			Sounds.Play("fabricrustle");
		}
		// ballCloseTime is refreshed on every frame a ball is close. For example, a ball last seen
		// close at t=10 drops the flag on the first frame after t=11.
		if(!ballClose && prevBallClose && Time.time > ballCloseTime + 1)
		{
			prevBallClose = ballClose;
			flagAnim.Play("FlagDrop");
			Sounds.Play("fabricrustle");
		}
		
		// Unlike the nearness checks, ghost balls count as being in the hole.
		ballInHole = false;
		foreach(Collider trigger in goalSensorCollisions.triggers)
		{
			if(trigger == null)
				continue;
			if(trigger.gameObject == null)
				continue;
			if(trigger.gameObject.name.ToLower().EndsWith("ball"))
			{
				ballInHole = true;
			}
		}

		// playedPhew is static, so the flag is shared by all Goal instances. The sound needs at
		// least par+3 shots, e.g. 6 shots on a par 3.
		if(ballInHole
		   && !playedPhew
		   && Game.inst != null
		   && Game.inst.state == Game.State.PlayingSimulating
		   && App.gameMode != App.GameMode.ProvingCustom
		   && Game.inst.shots >= Game.inst.layout.par + 3
		)
		{
			Sounds.Play("shaun_phew");
			playedPhew = true;
		}
	}
}
