using UnityEngine;
using UG = UnityEngine.GameObject;
using Buttons = com.draritec.lib.Buttons;
using DevPanel = com.draritec.lib.DevPanel;
using Events = com.draritec.lib.Events;
using GO = com.draritec.lib.GameObjects;
using EGO = com.draritec.lib.ExtendGameObject;

public class Title
{
  public static Title inst;

  public UG view;

  public Title ()
  {
    inst = this;

    view = GO.FindAnywhere ("MainCanvas");
    
    EGO.FindChild (view, "CreatorLocked").SetActive (Courses.all [1].isLocked);
    
    EGO.FindChild (view, "CreatorUnlocked").SetActive (! Courses.all [1].isLocked);

    Buttons.Init (view, OnClick);

    if (! ActionReplay.everyplayRecordingReady || ! ActionReplay.IsSupported ())
    {
      EGO.FindChild (view, "CreatorLocked/BtnWatchReplay").SetActive (false);

      EGO.FindChild (view, "CreatorUnlocked/BtnWatchReplay").SetActive (false);

      Events.Listen ("EVENT_ACTIONREPLAY_READY", OnActionReplayReady, true);
    }

    Events.Listen ("events_ui_back", OnBack, singleUse:true);
  }

  void OnActionReplayReady ()
  {
    EGO.FindChild (view, "CreatorLocked/BtnWatchReplay").SetActive (ActionReplay.IsSupported ());

    EGO.FindChild (view, "CreatorUnlocked/BtnWatchReplay").SetActive (ActionReplay.IsSupported ());
  }

  void OnBack ()
  {
    PlayerPrefs.Save ();

    Application.Quit ();
  }

  void OnClick (UG button)
  {
    switch (button.name)
    {
      case "BtnPlay":
        App.LoadScene ("CourseSelect");
        break;

      case "BtnCreator":
        App.LoadScene ("UserLevelSelect");
        break;

      case "BtnPrivacyPolicy":
        App.OpenURL ("PrivacyURL");
        break;
        
      case "BtnOfficialWebsite":
        App.OpenURL ("OfficialSiteURL");
        break;
        
      case "BtnMoreGames":
        App.MoreGamesClicked ();
        break;
        
      case "BtnWatchReplay":
        ActionReplay.WatchReplays ();
        break;
    }
  }

  public void Destroy ()
  {
    Events.Forget ("events_ui_back", OnBack);
    
    Events.Forget ("EVENT_ACTIONREPLAY_READY", OnActionReplayReady);

    inst = null;
  }
}
