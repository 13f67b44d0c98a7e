using UnityEngine;
using UG = UnityEngine.GameObject;
using Buttons = com.draritec.lib.Buttons;
using Events = com.draritec.lib.Events;
using GO = com.draritec.lib.GameObjects;
using EGO = com.draritec.lib.ExtendGameObject;

public class GameComplete
{
  public static GameComplete inst;
  public UG view;

  public GameComplete ()
  {
    inst = this;

    view = GO.FindAnywhere ("MainCanvas");

    Buttons.Init (view, OnClick);

    Events.Listen ("events_ui_back", OnBack, singleUse:true);
  }

  void OnBack ()
  {
    App.LoadScene ("LevelSelect");
  }
  
  void OnClick (UG button)
  {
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
