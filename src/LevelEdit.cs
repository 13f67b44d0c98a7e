using System;
using UnityEngine;
using UG = UnityEngine.GameObject;
using Buttons = com.draritec.lib.Buttons;
using Delays = com.draritec.lib.Delays;
using DevPanel = com.draritec.lib.DevPanel;
using Events = com.draritec.lib.Events;
using GO = com.draritec.lib.GameObjects;
using EGO = com.draritec.lib.ExtendGameObject;
using Level = com.draritec.lib.Level;
using Levels = com.draritec.lib.Levels;
using PP = com.draritec.lib.PrefabPool;
using Sounds = com.draritec.lib.Sounds;
using Text = UnityEngine.UI.Text;
using InputField = UnityEngine.UI.InputField;

public class LevelEdit
{
  public enum State { Startup, Idle, DraggingStart, DraggingTile }

  public Layout layout;
  
  public UG level, blockHolder;
  
  public UG view;

  public CameraHandler cameraHandler;

  public LevelEditor editor;

  public Floor floor;

  public Camera bgCamera, uiCamera;
  public UG background;

  public HelpView helpView;
  UG problemPanel;
  bool problemPanelOpen;
  UG settingsPanel;
  bool settingsPanelOpen;
  UG renamePanel;
  bool renamePanelOpen;
  UG limitsPanel;
  bool limitsPanelOpen;
  
  public static LevelEdit inst;

  UG allTiles;
  UG levelTiles;


  
  public LevelEdit ()
  {
    inst = this;
    
    level = GO.FindAnywhere ("Level");

    blockHolder = EGO.FindChild (level, "Blocks");

    view = GO.FindAnywhere ("MainCanvas");

    bgCamera = GO.FindAnywhere ("BG Camera").GetComponent<Camera> ();

    uiCamera = GO.FindAnywhere ("UI Camera").GetComponent<Camera> ();

    problemPanel = EGO.FindChild (view, "PopupProblem");

    settingsPanel = EGO.FindChild (view, "PopupEditSettings");

    renamePanel = EGO.FindChild (view, "PopupRenameLevel");
    
    limitsPanel = EGO.FindChild (view, "PopupEditBlocks");

    background = EGO.FindChild (GO.FindAnywhere ("BGCanvas"), "Background");

    layout = new Layout (App.curLevel, blockHolder);

    editor = new LevelEditor (layout, blockHolder, true, EGO.FindChild (view, "LevelEditor"));

    floor = new Floor (layout, EGO.FindChild (level, "Floor"));

    helpView = new HelpView (EGO.FindChild (view, "PopupHelp"));

    cameraHandler = new CameraHandler (Camera.main, null, null, EGO.FindChild (view, "CamZones"), uiCamera);

    cameraHandler.StartEditing ();

    bgCamera.backgroundColor = Constants.COLOUR_BG_CREATE;

    allTiles = EGO.FindChild (view, "ScrollerAdd/Contents");

    levelTiles = EGO.FindChild (view, "ScrollerRemove/Contents");

    EGO.DestroyAllChildren (allTiles);

    EGO.DestroyAllChildren (levelTiles);

    foreach (Tile.Style style in Enum.GetValues (typeof (Tile.Style)))
    {
      if (style == Tile.Style.Unknown) continue;
      
      if (style == Tile.Style.Tee) continue;

      UG tile1 = PP.Create ("UI/BtnTile", allTiles);
      
      tile1.name = "BtnAdd" + style.ToString ();
      
      UpdateButton (tile1, style, 0);
      
      UG tile2 = PP.Create ("UI/BtnTile", levelTiles);
      
      tile2.name = "BtnRemove" + style.ToString ();
      
      UpdateButton (tile2, style, layout.TilesMax (style));
    }

    Buttons.Init (view, OnClick);

    layout.FromJson (SimpleJSON.JSON.Parse (App.GetLevelJSON (App.curLevel)).AsObject, 0, 0);

    floor.Create ();

    MoleHole.StartAnimating (layout);

    Events.Listen ("events_ui_back", OnBack, true);

    Events.Listen ("events_application_defocus", SaveToDisk, true);
  }

  void OnBack ()
  {
    if (editor.inventory.trayOpen)
    {
      editor.inventory.HideTray ();

      return;
    }
    
    if (problemPanelOpen)
    {
      HideProblem ();
      
      return;
    }

    if (settingsPanelOpen)
    {
      HideSettings ();
      
      return;
    }

    if (renamePanelOpen)
    {
      HideNameDialogue ();
      
      return;
    }

    if (limitsPanelOpen)
    {
      HideLimits ();
      
      return;
    }

    if (helpView.isOpen)
    {
      helpView.Hide ();
      
      return;
    }
    
    SaveToDisk ();
    
    App.LoadScene ("UserLevelSelect");
  }

  void OnClick (UG button)
  {
    switch (button.name)
    {
      case "BtnQuit":

        SaveToDisk ();
        
        App.LoadScene ("UserLevelSelect");

        break;

      case "BtnTest":
        TestLevel ();
        break;

      case "BtnSettings":
        ShowSettings ();
        break;

      case "BtnHelp":
        helpView.Show ();
        break;

      case "BtnEditBlocksScreen":
        HideLimits ();
        break;

      case "BtnEditBlocksDone":
        HideLimits ();
        break;

      case "BtnEditBlocksClose":
        HideLimits ();
        break;

      case "BtnEditSettingsScreen":
        HideSettings ();
        break;

      case "BtnEditSettingsClose":
        HideSettings ();
        break;

      case "BtnRename":
        HideSettings ();
        ShowNameDialogue ();
        break;
        
      case "BtnSetTiles":
        HideSettings ();
        ShowLimits ();
        break;

      case "BtnStartTest":
        HideSettings ();
        TestLevel ();
        break;

      case "BtnRenameClose":
        HideNameDialogue ();
        break;

      case "BtnRenameScreen":
        HideNameDialogue ();
        break;

      case "BtnRenameOK":
        RenameLevel ();
        break;

      case "BtnCloseProblem":
        HideProblem ();
        break;

      case "BtnProblemClose":
        HideProblem ();
        break;

      case "BtnDeleteIllegalBlocks":
        HideProblem ();
        layout.RemoveIllegalTiles (true);
        break;

      case "BtnSetBlocks":
        HideProblem ();
        ShowLimits ();
        break;

      case "BtnProblemContinue":

        HideProblem ();
        TestLevel (true);

        break;
    }

    if (button.name.StartsWith ("BtnAdd"))
    {
      Tile.Style style = (Tile.Style)Enum.Parse (typeof (Tile.Style), (button.name.Substring (6)));

      layout.AdjustLimit (style, 1);
      UpdateAmounts ();

      Sounds.Play ("ting").audioSource.pitch = Mathf.Lerp (0.6f, 2.4f, layout.TilesMax (style) / 100f);
    }

    if (button.name.StartsWith ("BtnRemove"))
    {
      Tile.Style style = (Tile.Style)Enum.Parse (typeof (Tile.Style), button.name.Substring (9));
      
      layout.AdjustLimit (style, -1);
      UpdateAmounts ();

      Sounds.Play ("ting").audioSource.pitch = Mathf.Lerp (0.6f, 2.4f, layout.TilesMax (style) / 100f);
    }
  }

  public void SaveToDisk ()
  {
    editor.UpdateFloor ();

    string json = layout.AsJson ().ToJSON (0);

    string filePath = System.IO.Path.Combine (Application.persistentDataPath, App.curLevel.id + ".json");

    System.IO.File.WriteAllText (filePath, json);

    DevPanel.Log ("Saved to " + filePath);

    App.curLevel.SetPersistent ("IsLegal", layout.IsLegal ());
    
    App.curLevel.SetPersistent ("Par", layout.par);

    App.curLevel = App.curLevel;

    App.curCourse = Courses.Find (App.curLevel.GetMeta <string> ("Course"));

    EGO.FindChild (background, "Create").SetActive (false);
    
    EGO.FindChild (background, "Thumb").SetActive (true);
    
    layout.CreateThumbnail ();

    EGO.FindChild (background, "Create").SetActive (true);
    
    EGO.FindChild (background, "Thumb").SetActive (false);
  }

  public void TestLevel (bool ignoreLimits = false)
  {
    Layout.Problem problem = layout.CheckForProblems ();

    if (problem == Layout.Problem.NoLimits && ignoreLimits) problem = Layout.Problem.None;

    if (problem != Layout.Problem.None)
    {
      ShowProblem (problem);

      return;
    }

    SaveToDisk ();

    App.gameMode = App.GameMode.ProvingCustom;
    
    App.LoadScene ("Game");
  }

  void ShowProblem (Layout.Problem problem)
  {
    if (problemPanelOpen) return;

    problemPanelOpen = true;

    Animation anim = problemPanel.GetComponent <Animation> ();

    Delays.Forget (DisableProblemPanel);
    problemPanel.SetActive (true);
    anim.Play ("PopupPanelIn");

    EGO.FindChild (problemPanel, "NoTee").SetActive (problem == Layout.Problem.NoTee);
    
    EGO.FindChild (problemPanel, "NoGoal").SetActive (problem == Layout.Problem.NoGoal);

    EGO.FindChild (problemPanel, "IllegalBlocks").SetActive (problem == Layout.Problem.IllegalBlocks);

    EGO.FindChild (problemPanel, "NoLimits").SetActive (problem == Layout.Problem.NoLimits);

    App.PopupOpened ();
  }

  void HideProblem ()
  {
    if (! problemPanelOpen) return;

    problemPanelOpen = false;

    Animation anim = problemPanel.GetComponent <Animation> ();

    anim.Play ("PopupPanelOut");
    Delays.Invoke (DisableProblemPanel, anim ["PopupPanelOut"].length);

    App.PopupClosed ();
  }

  void DisableProblemPanel ()
  {
    problemPanel.SetActive (false);
  }

  void ShowSettings ()
  {
    if (settingsPanelOpen) return;

    settingsPanelOpen = true;

    Animation anim = settingsPanel.GetComponent <Animation> ();
    
    Delays.Forget (DisableSettingsPanel);
    settingsPanel.SetActive (true);
    anim.Play ("PopupPanelIn");

    App.PopupOpened ();

    EGO.FindChild (settingsPanel, "LevelTitle").GetComponent <Text> ().text = App.curLevel.title.ToUpper ();
  }

  void HideSettings ()
  {
    if (! settingsPanelOpen) return;

    settingsPanelOpen = false;

    Animation anim = settingsPanel.GetComponent <Animation> ();
    
    anim.Play ("PopupPanelOut");
    Delays.Invoke (DisableSettingsPanel, anim ["PopupPanelOut"].length);

    App.PopupClosed ();
  }

  void DisableSettingsPanel ()
  {
    settingsPanel.SetActive (false);
  }

  void ShowNameDialogue ()
  {
    if (renamePanelOpen) return;

    renamePanelOpen = true;

    Delays.Forget (DisableNameDialogue);
    renamePanel.SetActive (true);
    
    renamePanel.GetComponent <Animation> ().Play ("PopupPanelIn");

    App.PopupOpened ();

    EGO.FindChild (renamePanel, "NameBox/Name").GetComponent <InputField> ().text = App.curLevel.title.ToUpper ();
  }

  void HideNameDialogue ()
  {
    if (! renamePanelOpen) return;

    renamePanelOpen = false;

    renamePanel.GetComponent <Animation> ().Play ("PopupPanelOut");
    Delays.Invoke (DisableNameDialogue, renamePanel.GetComponent <Animation> () ["PopupPanelOut"].length);

    App.PopupClosed ();
  }

  void DisableNameDialogue ()
  {
    renamePanel.SetActive (false);
  }

  void RenameLevel ()
  {
    string name = EGO.FindChild (view, "PopupRenameLevel/NameBox/Name").GetComponent <InputField> ().text;

    App.curLevel.title = name;

    App.curLevel.SetPersistent ("UserTitle", name);

    UserLevels.Refresh ();

    HideNameDialogue ();
  }


  void ShowLimits ()
  {
    if (limitsPanelOpen) return;

    limitsPanelOpen = true;

    Delays.Forget (DisableLimits);
    limitsPanel.SetActive (true);
    limitsPanel.GetComponent <Animation> ().Play ("PopupPanelIn");

    App.PopupOpened ();

    UpdateAmounts ();
  }

  void UpdateAmounts ()
  {
    foreach (Tile.Style style in Enum.GetValues (typeof (Tile.Style)))
    {
      if (style == Tile.Style.Unknown) continue;
      
      if (style == Tile.Style.Tee) continue;

      UG btn = EGO.FindInImmediateChildren (levelTiles, "BtnRemove" + style.ToString ());

      int amount = layout.TilesMax (style);

      UpdateButtonAmount (btn, amount);

      btn.SetActive (amount > 0 ? true : false);
    }
  }

  void UpdateButton (UG button, Tile.Style style, int amount)
  {
    EGO.FindChild (button, "Icon").SetActive (true);
    
    EGO.FindChild (button, "Plus").SetActive (false);
    
    EGO.FindChild (button, "BG_Unavailable").SetActive (false);
    
    EGO.FindChild (button, "BG_Available").SetActive (true);

    foreach (UG child in EGO.Children (EGO.FindChild (button, "Icon")))
    {
      child.SetActive (child.name == style.ToString () ? true : false);
    }
    
    UpdateButtonAmount (button, amount);
  }

  void UpdateButtonAmount (UG button, int amount)
  {
    EGO.FindChild (button, "Amount").SetActive (amount > 0);
    
    EGO.FindChild (button, "Amount/Count").GetComponent <Text> ().text = amount.ToString ();
  }

  void HideLimits ()
  {
    if (! limitsPanelOpen) return;

    limitsPanelOpen = false;
    
    App.PopupClosed ();
    
    limitsPanel.GetComponent <Animation> ().Play ("PopupPanelOut");
    Delays.Invoke (DisableLimits, limitsPanel.GetComponent <Animation> () ["PopupPanelOut"].length);
  }

  void DisableLimits ()
  {
    limitsPanel.SetActive (false);
  }

  public void Destroy ()
  {
    Events.Forget ("events_ui_back", OnBack);

    Events.Forget ("events_application_defocus", SaveToDisk);

    Delays.Forget (DisableProblemPanel);

    Delays.Forget (DisableSettingsPanel);

    Delays.Forget (DisableNameDialogue);

    Delays.Forget (DisableLimits);
    
    MoleHole.StopAnimating ();

    floor.Destroy ();

    helpView.Destroy ();
    helpView = null;
    
    cameraHandler.Destroy ();
    cameraHandler = null;

    editor.Destroy ();
    editor = null;

    layout.Destroy ();
    layout = null;

    inst = null;
  }
}
