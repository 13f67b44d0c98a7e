/*
 * Drives the completion screen: the constructor stores itself in inst, finds MainCanvas, sends
 * button clicks to OnClick and listens for the UI back event. Destroy removes that listener and
 * clears inst.
 */
using UnityEngine;
using com.draritec.lib;

public class GameComplete
{
  public static GameComplete inst;
  public GameObject view;

  public GameComplete ()
  {
    inst = this;

    view = GameObjects.FindAnywhere ("MainCanvas");

    Buttons.Init (view, OnClick);

    Events.Listen ("events_ui_back", OnBack, singleUse:true);
  }

  void OnBack ()
  {
    App.LoadScene ("LevelSelect");
  }
  
  void OnClick (GameObject button)
  {
    // Branches on the clicked object's name; any other name does nothing.
    switch (button.name)
    {
      case "BtnBack":
        App.LoadScene ("LevelSelect");
        break;

      case "BtnCreator":
        App.LoadScene ("UserLevelSelect");
        break;
        
      case "BtnMoreGames":
        App.MoreGamesClicked ();
        break;
    }
  }

  public void Destroy ()
  {
    Events.Forget ("events_ui_back", OnBack);

    inst = null;
  }
}
