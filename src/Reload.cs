/*
 * Start schedules LoadGame through Delays, and LoadGame loads the Game scene.
 */
using UnityEngine;
using Delays = com.draritec.lib.Delays;

public class Reload : MonoBehaviour
{
  void Start ()
  {
    Delays.Invoke (LoadGame, 2, true);
  }
  
  void LoadGame ()
  {
    Application.LoadLevel ("Game");
  }
}
