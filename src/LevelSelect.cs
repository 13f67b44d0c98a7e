using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UG = UnityEngine.GameObject;
using Buttons = com.draritec.lib.Buttons;
using DevPanel = com.draritec.lib.DevPanel;
using Events = com.draritec.lib.Events;
using GO = com.draritec.lib.GameObjects;
using EGO = com.draritec.lib.ExtendGameObject;
using Level = com.draritec.lib.Level;
using Levels = com.draritec.lib.Levels;
using PP = com.draritec.lib.PrefabPool;
using Sounds = com.draritec.lib.Sounds;
using Textures = com.draritec.lib.Textures;
using Text = UnityEngine.UI.Text;

public class LevelSelect
{
  public static LevelSelect inst;

  public UG view;

  UG levels;

  List <RawImage> allRawImages = new List <RawImage> ();
  
  public LevelSelect ()
  {
    inst = this;

    view = GO.FindAnywhere ("MainCanvas");

    levels = EGO.FindChild (view, "Levels");

    UG stars = EGO.FindChild (view, "Stars");

    EGO.FindChild (stars, "StarOn1").SetActive (App.curCourse.stars >= 1);
    
    EGO.FindChild (stars, "StarOn2").SetActive (App.curCourse.stars >= 2);
    
    EGO.FindChild (stars, "StarOn3").SetActive (App.curCourse.stars >= 3);

    EGO.FindChild (stars, "StarOff1").SetActive (App.curCourse.stars < 1);
    
    EGO.FindChild (stars, "StarOff2").SetActive (App.curCourse.stars < 2);
    
    EGO.FindChild (stars, "StarOff3").SetActive (App.curCourse.stars < 3);
    
    for (int i = 0; i < Mathf.Min (9, App.curCourse.levels.Count); i ++)
    {
      Level level = App.curCourse.levels [i];
      
      UG container = EGO.FindChild (levels, "Container" + i.ToString ());

      UG levelView = PP.Create ("UI/LevelView", container);

      levelView.name = level.id;
      
      EGO.FindChild (levelView, "Locked").SetActive (level.locked);
      
      EGO.FindChild (levelView, "Unlocked").SetActive (! level.locked);
      
      EGO.FindChild (levelView, "Stars").SetActive (level.completed);
      
      EGO.FindChild (levelView, "Stars/StarOn1").SetActive (level.stars >= 1);
      
      EGO.FindChild (levelView, "Stars/StarOn2").SetActive (level.stars >= 2);
      
      EGO.FindChild (levelView, "Stars/StarOn3").SetActive (level.stars >= 3);

      EGO.FindChild (levelView, "Stars/StarOff1").SetActive (level.stars < 1);
      
      EGO.FindChild (levelView, "Stars/StarOff2").SetActive (level.stars < 2);
      
      EGO.FindChild (levelView, "Stars/StarOff3").SetActive (level.stars < 3);
      
      Textures.LoadFromStreamingAssets ("LevelThumbs/" + level.id + ".png", delegate (Texture thumb) {
        
        if (thumb == null)
        {
          DevPanel.Log ("LevelSelect: Missing thumb for " + level.id);
          return;
        }

        RawImage image = EGO.FindChild (levelView, "LevelMask/LevelGraphic").GetComponent <RawImage> ();

        image.texture = thumb;

        allRawImages.Add (image);

      });
    }

    Buttons.Init (view, OnClick);

    Events.Listen ("events_ui_back", OnBack, singleUse:true);
  }

  void OnBack ()
  {
    App.LoadScene ("CourseSelect");
  }

  void OnClick (UG button)
  {
    switch (button.name)
    {
      case "BtnBack":
        App.LoadScene ("CourseSelect");
        break;

      case "BtnPlay":
        LevelClicked (button);
        break;

      case "BtnMoreGames":
        App.MoreGamesClicked ();
        break;
    }
  }

  void LevelClicked (UG button)
  {
    App.curLevel = Levels.Find (button.transform.parent.parent.name);

    if (App.curLevel == null) return;

    if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift))
    {
      App.LoadScene ("LevelEdit");
    }
    else
    {
      App.gameMode = App.GameMode.PlayingOriginal;

      App.LoadScene ("Game");
    }
  }

  public void Destroy ()
  {
    Events.Forget ("events_ui_back", OnBack);

    foreach (RawImage image in allRawImages)
    {
      Texture tex = image.texture;

      image.texture = null;

      UnityEngine.Object.Destroy (tex);
    }

    inst = null;
  }
}
