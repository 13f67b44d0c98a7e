using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Per-button options. seq holds the running animation so it can be killed if the button is
/// destroyed mid-animation.
/// </summary>
public class ButtonProps : MonoBehaviour
{
	public Transform animTarget;

	public bool defaultSound = true;
	public bool defaultAnim = true;

	[System.NonSerialized]
	public Sequence seq; // the currently playing anim
	
	void OnDestroy ()
	{
		if (seq == null) {
			return;
		}
		seq.Kill ();
		seq = null;
	}

	public void OnSequenceComplete ()
	{
		// cannot call kill otherwise the event doesn't get broadcast
		seq = null;
	}
}
