/*
 * On Start, runs App.Initialise and then App.SceneLoaded, in that order.
 */
using UnityEngine;

public class Bootstrap : MonoBehaviour
{
	
	void Start ()
	{
		App.Initialise ();
		App.SceneLoaded ();
	}
}
