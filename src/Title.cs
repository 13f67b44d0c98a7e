/*
 * Runs the title screen. It picks the locked or unlocked creator layout from the lock state of the
 * second course, sends clicks to OnClick and listens for back. When ActionReplay is not ready or
 * not supported, both replay buttons start hidden. Back saves PlayerPrefs and quits.
 */
using UnityEngine;
using com.draritec.lib;

public class Title
{
  public static Title inst;

  public GameObject view;

  public Title ()
  {
    inst = this;

    view = GameObjects.FindAnywhere ("MainCanvas");
    
    view.FindChild ("CreatorLocked").SetActive (Courses.all [1].isLocked);
    
    view.FindChild ("CreatorUnlocked").SetActive (! Courses.all [1].isLocked);

    Buttons.Init (view, OnClick);

    // Once hidden here, the buttons come back only through the EVENT_ACTIONREPLAY_READY handler,
    // which shows them only if IsSupported returns true.
    if (! ActionReplay.everyplayRecordingReady || ! ActionReplay.IsSupported ())
    {
      view.FindChild ("CreatorLocked/BtnWatchReplay").SetActive (false);

      view.FindChild ("CreatorUnlocked/BtnWatchReplay").SetActive (false);

      Events.Listen ("EVENT_ACTIONREPLAY_READY", OnActionReplayReady, true);
    }

    Events.Listen ("events_ui_back", OnBack, singleUse:true);
  }

  void OnActionReplayReady ()
  {
    view.FindChild ("CreatorLocked/BtnWatchReplay").SetActive (ActionReplay.IsSupported ());

    view.FindChild ("CreatorUnlocked/BtnWatchReplay").SetActive (ActionReplay.IsSupported ());
  }

  void OnBack ()
  {
    // Saves PlayerPrefs before quitting so that pending preference changes are written.
    PlayerPrefs.Save ();

    Application.Quit ();
  }

  void OnClick (GameObject button)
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
    // Both listeners are forgotten here, including the replay one, which the constructor registers
    // only in some cases.
    Events.Forget ("events_ui_back", OnBack);
    
    Events.Forget ("EVENT_ACTIONREPLAY_READY", OnActionReplayReady);

    inst = null;
  }
}
