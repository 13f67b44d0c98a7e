/*
 * Builds the level grid for App.curCourse. It shows the course stars, then creates up to nine
 * level views in numbered containers, each named with its level id and showing lock state and
 * stars. Thumbnails load through callbacks, and the images that receive one are recorded so that
 * Destroy can free their textures. Clicking a level opens it in Game, or in LevelEdit while Shift
 * is held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib;

public class LevelSelect
{
  public static LevelSelect inst;

  public GameObject view;

  GameObject levels;

  List <RawImage> allRawImages = new List <RawImage> ();
  
  public LevelSelect ()
  {
    inst = this;

    view = GameObjects.FindAnywhere ("MainCanvas");

    levels = view.FindChild ("Levels");

    GameObject stars = view.FindChild ("Stars");

    // Each star slot shows its On object when the course has at least that many stars and its Off
    // object otherwise; for example, 2 stars shows On1, On2 and Off3.
    stars.FindChild ("StarOn1").SetActive (App.curCourse.stars >= 1);
    
    stars.FindChild ("StarOn2").SetActive (App.curCourse.stars >= 2);
    
    stars.FindChild ("StarOn3").SetActive (App.curCourse.stars >= 3);

    stars.FindChild ("StarOff1").SetActive (App.curCourse.stars < 1);
    
    stars.FindChild ("StarOff2").SetActive (App.curCourse.stars < 2);
    
    stars.FindChild ("StarOff3").SetActive (App.curCourse.stars < 3);
    
    // Caps the grid at nine views, so a course with 12 levels shows only its first 9.
    for (int i = 0; i < Mathf.Min (9, App.curCourse.levels.Count); i ++)
    {
      Level level = App.curCourse.levels [i];
      
      GameObject container = levels.FindChild ("Container" + i.ToString ());

      GameObject levelView = PrefabPool.Create ("UI/LevelView", container);

      levelView.name = level.id;
      
      levelView.FindChild ("Locked").SetActive (level.locked);
      
      levelView.FindChild ("Unlocked").SetActive (! level.locked);
      
      levelView.FindChild ("Stars").SetActive (level.completed);
      
      levelView.FindChild ("Stars/StarOn1").SetActive (level.stars >= 1);
      
      levelView.FindChild ("Stars/StarOn2").SetActive (level.stars >= 2);
      
      levelView.FindChild ("Stars/StarOn3").SetActive (level.stars >= 3);

      levelView.FindChild ("Stars/StarOff1").SetActive (level.stars < 1);
      
      levelView.FindChild ("Stars/StarOff2").SetActive (level.stars < 2);
      
      levelView.FindChild ("Stars/StarOff3").SetActive (level.stars < 3);
      
      // level and levelView are declared inside the loop body, so each callback uses its own
      // iteration's values. A null texture is logged and leaves the image unchanged.
      Textures.LoadFromStreamingAssets ("LevelThumbs/" + level.id + ".png", delegate (Texture thumb) {
        
        if (thumb == null)
        {
          DevPanel.Log ("LevelSelect: Missing thumb for " + level.id);
          return;
        }

        RawImage image = levelView.FindChild ("LevelMask/LevelGraphic").GetComponent <RawImage> ();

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

  void OnClick (GameObject button)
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

  void LevelClicked (GameObject button)
  {
    // The clicked button sits two levels below the level view, so its grandparent's name is the
    // level id. An unknown id leaves curLevel null, and nothing loads.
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
