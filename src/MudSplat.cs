/*
 * Removes its own object on the first frame its particle system is no longer playing.
 */
using UnityEngine;

public class MudSplat : MonoBehaviour
{
	public ParticleSystem particles;

	void Update ()
	{
		if (particles.isPlaying) {
			return;
		}
		Destroy (gameObject);
	}
}
