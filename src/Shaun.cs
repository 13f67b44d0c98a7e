/*
 * Shows and hides an animated clip. In activates it, plays "Up" and fires the named trigger;
 * SetState fires "Continue" plus a new trigger; each frame, once "Down" has played through, the
 * clip is deactivated. The four result triggers are reset before each new trigger so a stale one
 * cannot fire.
 */
using UnityEngine;
using com.draritec.lib;

public class Shaun {
	
	public enum State {
		Inactive,
		Active
	}
	
	GameObject clip;
	Animator anim;

	State state;
	
	//
	// Shaun
	//
	
	public Shaun (GameObject root)
	{
		clip = root;
		anim = clip.GetComponent<Animator>();

		clip.SetActive(false);
		
		state = State.Inactive;
		
		Events.Listen("events_update", OnUpdate, true);
	}
	
	void OnUpdate ()
	{
		if (clip == null) return;
		
		if (state != State.Active) return;
		
		// Check for return to Inactive (end of the Down animation)
		
		if ( ! anim.GetCurrentAnimatorStateInfo(0).IsName("Down")) return;
		// normalizedTime reaches 1 when one pass of the state completes.
		if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) return;
		
		state = State.Inactive;
		clip.SetActive(false);
	}
	
	public void In (string state)
	{
		clip.SetActive(true);
		
		ResetTriggers();
		
		anim.Play("Up");
		anim.SetTrigger(state);
		
		Sounds.Play("fabricrustle");
		
		this.state = State.Active;
	}
	
	public void SetState (string state)
	{
		ResetTriggers();
		
		anim.SetTrigger("Continue");
		anim.SetTrigger(state);
	}
	
	void ResetTriggers ()
	{
		anim.ResetTrigger("Par");
		anim.ResetTrigger("OverPar");
		anim.ResetTrigger("UnderPar");
		anim.ResetTrigger("Exit");
	}
	
	public void Destroy()
	{
		Events.Forget("events_update", OnUpdate);
	}
	
}
