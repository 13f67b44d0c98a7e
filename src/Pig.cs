using UnityEngine;
using com.draritec.lib;
using com.draritec.lib.components;

public class Pig : MonoBehaviour
{

	public GameObject launch1;
	public GameObject launch2;
	public GameObject launch3;

	public Animation anim;
	public bool isAnimating;

	TrackCollisions collisions;
	bool releasedMultiball = false;

	void Start()
	{
		collisions = gameObject.FindChild("Colliders").GetComponent<TrackCollisions>();
		// Random start offset on the idle clip so pigs placed together don't animate in step.
		anim["PigIdle"].time = Maths.RandomFloat(0f, 0.3f);

		// Every pig hears these events; Launch filters by sender so only the pig whose animation
		// sent it fires.
		Events.Listen("PIG_LAUNCH_1", Launch1);
		Events.Listen("PIG_LAUNCH_2", Launch2);
		Events.Listen("PIG_LAUNCH_3", Launch3);

		Events.Listen("EVENT_PIG_LAUNCH_COMPLETE", LaunchComplete);
	}

	void Update()
	{
		//If components are not yet ready, return
		if (Game.inst == null)
			return;

		if (Game.inst != null && Game.inst.paused)
			return;

		if (!anim.isPlaying)
			anim.Play("PigIdle");

		//Have we already released multiball for this hit (don't do it multiple times!)
		if (releasedMultiball)
			return;

		//Is the pink ball inside the zone that triggers a hit animation?
		foreach (var c in collisions.collisions) //Check balls
		{
			if (c == null) //Skip not-yet-valid collisions
				continue;

			if (c.collider == null) //Skip non-collisions
				continue;

			if (c.gameObject == null) //Skip non-collisions
				continue;

			if (!c.gameObject.name.ToLower().EndsWith("ball")) //Ignore non-balls
				continue;

			// A ball seen outside simulation ends the scan without setting releasedMultiball, so
			// the pig can still fire once play starts.
			if (Game.inst.state != Game.State.PlayingSimulating) //Ignore hits when not simulating
				return;

			releasedMultiball = true; //Make sure next hit only releases all balls
			anim.Play("PigHit");
			isAnimating = true;
			return;
		}
	}

	private void Launch1(object sender) { Launch((GameObject) sender, launch1); }

	private void Launch2(object sender) { Launch((GameObject)sender, launch2); }

	private void Launch3(object sender) { Launch((GameObject)sender, launch3); }
	
	private void LaunchComplete()
	{
		isAnimating = false;
	}
	
	private void Launch(GameObject sender, GameObject launcher) {
		if (sender != anim.gameObject)
			return;

		// Each extra ball leaves at speed 4.5 along the launcher's forward axis.
		Game.inst.AddMultiball(launcher.transform.position, 4.5f*launcher.transform.forward);
		Sounds.Play("pop");
	}

	/// <summary>
	/// Clears the one-hit latch so the next ball in the zone plays the hit again.
	/// </summary>
	public void Reset()
	{
		anim.Play("PigIdle");
		isAnimating = false;
		releasedMultiball = false;
	}

	/// <summary>
	/// Handlers must be removed so events don't reach a destroyed pig.
	/// </summary>
	void OnDestroy()
	{
		Events.Forget("PIG_LAUNCH_1", Launch1);
		Events.Forget("PIG_LAUNCH_2", Launch2);
		Events.Forget("PIG_LAUNCH_3", Launch3);

		Events.Forget("EVENT_PIG_LAUNCH_COMPLETE", LaunchComplete);
	}
}
