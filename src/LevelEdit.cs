/*
 * Runs the level editor screen. The constructor finds the scene objects, builds a Layout from
 * App.curLevel, shares it with LevelEditor and Floor, fills the two tile scrollers, loads the
 * level JSON into the layout and creates the floor. Four popups (problem, settings, rename and
 * limits) each pair a panel with an open flag. Show and Hide return early when the flag already
 * matches, and Hide deactivates the panel once its out animation ends. SaveToDisk runs before
 * quitting or testing and when focus is lost, and Destroy undoes the listeners, pending delays and
 * helpers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib;

public class LevelEdit
{
  public enum State { Startup, Idle, DraggingStart, DraggingTile }

  public Layout layout;
  
  public GameObject level, blockHolder;
  
  public GameObject view;

  public CameraHandler cameraHandler;

  public LevelEditor editor;

  public Floor floor;

  public Camera bgCamera, uiCamera;
  public GameObject background;

  public HelpView helpView;
  /// <summary>
  /// Each popup panel has a matching open flag. The flags keep App.PopupOpened and App.PopupClosed
  /// paired, and OnBack reads them to choose which popup to close.
  /// </summary>
  GameObject problemPanel;
  bool problemPanelOpen;
  GameObject settingsPanel;
  bool settingsPanelOpen;
  GameObject renamePanel;
  bool renamePanelOpen;
  GameObject limitsPanel;
  bool limitsPanelOpen;
  
  public static LevelEdit inst;

  /// <summary>
  /// Contents of the add scroller, which holds one BtnAdd&lt;Style&gt; button per shown style.
  /// </summary>
  GameObject allTiles;
  /// <summary>
  /// Contents of the remove scroller, which holds one BtnRemove&lt;Style&gt; button per shown
  /// style; UpdateAmounts finds these buttons by that name.
  /// </summary>
  GameObject levelTiles;


  
  public LevelEdit ()
  {
    inst = this;
    
    level = GameObjects.FindAnywhere ("Level");

    blockHolder = level.FindChild ("Blocks");

    view = GameObjects.FindAnywhere ("MainCanvas");

    bgCamera = GameObjects.FindAnywhere ("BG Camera").GetComponent<Camera> ();

    uiCamera = GameObjects.FindAnywhere ("UI Camera").GetComponent<Camera> ();

    problemPanel = view.FindChild ("PopupProblem");

    settingsPanel = view.FindChild ("PopupEditSettings");

    renamePanel = view.FindChild ("PopupRenameLevel");
    
    limitsPanel = view.FindChild ("PopupEditBlocks");

    background = GameObjects.FindAnywhere ("BGCanvas").FindChild ("Background");

    layout = new Layout (App.curLevel, blockHolder);

    editor = new LevelEditor (layout, blockHolder, true, view.FindChild ("LevelEditor"));

    floor = new Floor (layout, level.FindChild ("Floor"));

    helpView = new HelpView (view.FindChild ("PopupHelp"));

    cameraHandler = new CameraHandler (Camera.main, null, null, view.FindChild ("CamZones"), uiCamera);

    cameraHandler.StartEditing ();

    bgCamera.backgroundColor = Constants.COLOUR_BG_CREATE;

    allTiles = view.FindChild ("ScrollerAdd/Contents");

    levelTiles = view.FindChild ("ScrollerRemove/Contents");

    // Clears any buttons already in both scrollers before rebuilding them from the Tile.Style
    // values.
    allTiles.DestroyAllChildren ();

    levelTiles.DestroyAllChildren ();

    foreach (Tile.Style style in Enum.GetValues (typeof (Tile.Style)))
    {
      // Unknown and Tee get no buttons, so their limits cannot be changed from the scrollers;
      // UpdateAmounts skips the same two styles.
      if (style == Tile.Style.Unknown) continue;
      
      if (style == Tile.Style.Tee) continue;

      GameObject addButton = PrefabPool.Create ("UI/BtnTile", allTiles);
      
      // OnClick parses the style name back out after the prefix: "BtnAdd" is 6 characters long, so
      // BtnAddX yields X through Substring (6).
      addButton.name = "BtnAdd" + style.ToString ();
      
      // Add buttons pass 0, which hides their count badge in UpdateButtonAmount.
      UpdateButton (addButton, style, 0);
      
      GameObject removeButton = PrefabPool.Create ("UI/BtnTile", levelTiles);
      
      removeButton.name = "BtnRemove" + style.ToString ();
      
      // Remove buttons start with the layout's current limit for the style; UpdateAmounts
      // refreshes these counts later.
      UpdateButton (removeButton, style, layout.TilesMax (style));
    }

    Buttons.Init (view, OnClick);

    // Parses the level's JSON text and loads the resulting object into the layout. Floor.Create
    // comes next so that it works from the loaded layout.
    layout.FromJson (SimpleJSON.JSON.Parse (App.GetLevelJSON (App.curLevel)).AsObject, 0, 0);

    floor.Create ();

    MoleHole.StartAnimating (layout);

    Events.Listen ("events_ui_back", OnBack, true);

    Events.Listen ("events_application_defocus", SaveToDisk, true);
  }

  void OnBack ()
  {
    // Each back press closes at most one thing, checked in this order: the inventory tray, then
    // the problem, settings, rename and limits popups, then help. Only when none is open does it
    // save and return to UserLevelSelect.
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

  void OnClick (GameObject button)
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

      // The backdrop, Done and close buttons of the limits popup all simply close it; the
      // settings, rename and problem popups follow the same pattern below.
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

      // Lets the player test despite the NoLimits warning.
      case "BtnProblemContinue":

        HideProblem ();
        TestLevel (true);

        break;
    }

    // The add and remove prefixes are checked after the switch, so tile buttons need no case of
    // their own. Each press changes the style's limit by one and refreshes the remove scroller.
    if (button.name.StartsWith ("BtnAdd"))
    {
      Tile.Style style = (Tile.Style)Enum.Parse (typeof (Tile.Style), button.name.Substring (6));

      layout.AdjustLimit (style, 1);
      UpdateAmounts ();

      // Pitch rises with the new limit. Mathf.Lerp maps limit/100 onto 0.6..2.4 with t clamped to
      // 0..1, so a limit of 50 gives 0.6 + 0.5 × 1.8 = 1.5, and a limit of 100 or more gives 2.4.
      Sounds.Play ("ting").audioSource.pitch = Mathf.Lerp (0.6f, 2.4f, layout.TilesMax (style) / 100f);
    }

    if (button.name.StartsWith ("BtnRemove"))
    {
      // "BtnRemove" is 9 characters long, so Substring (9) leaves the style name.
      Tile.Style style = (Tile.Style)Enum.Parse (typeof (Tile.Style), button.name.Substring (9));
      
      layout.AdjustLimit (style, -1);
      UpdateAmounts ();

      Sounds.Play ("ting").audioSource.pitch = Mathf.Lerp (0.6f, 2.4f, layout.TilesMax (style) / 100f);
    }
  }

  /// <summary>
  /// Serialises the layout to &lt;level id&gt;.json under persistentDataPath, overwriting any
  /// earlier save. It then stores legality and par on the level and rebuilds its thumbnail.
  /// </summary>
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

    // Looks up the current course again from the level's Course metadata.
    App.curCourse = Courses.Find (App.curLevel.GetMeta <string> ("Course"));

    // The Thumb background replaces Create only while CreateThumbnail runs; both are switched back
    // afterwards.
    background.FindChild ("Create").SetActive (false);
    
    background.FindChild ("Thumb").SetActive (true);
    
    layout.CreateThumbnail ();

    background.FindChild ("Create").SetActive (true);
    
    background.FindChild ("Thumb").SetActive (false);
  }

  /// <summary>
  /// Saves and loads the Game scene in ProvingCustom mode only when CheckForProblems reports no
  /// problem. Otherwise it opens the problem popup, and nothing is saved.
  /// </summary>
  public void TestLevel (bool ignoreLimits = false)
  {
    Layout.Problem problem = layout.CheckForProblems ();

    // With ignoreLimits, a NoLimits result counts as no problem; NoTee, NoGoal and IllegalBlocks
    // still stop the test.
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
    // A second call while the panel is open returns at once, so the shown message is not replaced.
    if (problemPanelOpen) return;

    problemPanelOpen = true;

    Animation anim = problemPanel.GetComponent <Animation> ();

    // Cancels any DisableProblemPanel still pending from a recent hide. Without this, that timer
    // could switch the panel off just after it reopens.
    Delays.Forget (DisableProblemPanel);
    problemPanel.SetActive (true);
    anim.Play ("PopupPanelIn");

    // Only the message child that matches the problem is shown; a problem other than these four
    // shows none of them.
    problemPanel.FindChild ("NoTee").SetActive (problem == Layout.Problem.NoTee);
    
    problemPanel.FindChild ("NoGoal").SetActive (problem == Layout.Problem.NoGoal);

    problemPanel.FindChild ("IllegalBlocks").SetActive (problem == Layout.Problem.IllegalBlocks);

    problemPanel.FindChild ("NoLimits").SetActive (problem == Layout.Problem.NoLimits);

    App.PopupOpened ();
  }

  void HideProblem ()
  {
    if (! problemPanelOpen) return;

    problemPanelOpen = false;

    Animation anim = problemPanel.GetComponent <Animation> ();

    anim.Play ("PopupPanelOut");
    // The panel stays active until the out animation has played, and then DisableProblemPanel
    // deactivates it; the other popups use the same timing.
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

    settingsPanel.FindChild ("LevelTitle").GetComponent <Text> ().text = App.curLevel.title.ToUpper ();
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

    // The field starts with the title in upper case, so confirming without edits stores the title
    // in upper case.
    renamePanel.FindChild ("NameBox/Name").GetComponent <InputField> ().text = App.curLevel.title.ToUpper ();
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

  /// <summary>
  /// Takes the field text without checking whether it is empty and sets it as both the title and
  /// the persistent UserTitle. It then refreshes the user level list and closes the dialog.
  /// </summary>
  void RenameLevel ()
  {
    string name = view.FindChild ("PopupRenameLevel/NameBox/Name").GetComponent <InputField> ().text;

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

  /// <summary>
  /// For every style except Unknown and Tee, writes TilesMax into that style's remove button and
  /// hides the button when the limit is 0. As a result, the remove scroller lists only styles that
  /// currently have a limit.
  /// </summary>
  void UpdateAmounts ()
  {
    foreach (Tile.Style style in Enum.GetValues (typeof (Tile.Style)))
    {
      if (style == Tile.Style.Unknown) continue;
      
      if (style == Tile.Style.Tee) continue;

      GameObject btn = levelTiles.FindInImmediateChildren ("BtnRemove" + style.ToString ());

      int amount = layout.TilesMax (style);

      UpdateButtonAmount (btn, amount);

      btn.SetActive (amount > 0);
    }
  }

  void UpdateButton (GameObject button, Tile.Style style, int amount)
  {
    button.FindChild ("Icon").SetActive (true);
    
    button.FindChild ("Plus").SetActive (false);
    
    button.FindChild ("BG_Unavailable").SetActive (false);
    
    button.FindChild ("BG_Available").SetActive (true);

    // Only the icon child whose name matches the style stays active.
    foreach (GameObject child in button.FindChild ("Icon").Children ())
    {
      child.SetActive (child.name == style.ToString ());
    }
    
    UpdateButtonAmount (button, amount);
  }

  void UpdateButtonAmount (GameObject button, int amount)
  {
    // A zero amount hides the badge, but the count text is still written.
    button.FindChild ("Amount").SetActive (amount > 0);
    
    button.FindChild ("Amount/Count").GetComponent <Text> ().text = amount.ToString ();
  }

  void HideLimits ()
  {
    if (! limitsPanelOpen) return;

    limitsPanelOpen = false;
    
    // Unlike the other Hide methods, this one reports PopupClosed before the out animation starts.
    App.PopupClosed ();
    
    limitsPanel.GetComponent <Animation> ().Play ("PopupPanelOut");
    Delays.Invoke (DisableLimits, limitsPanel.GetComponent <Animation> () ["PopupPanelOut"].length);
  }

  void DisableLimits ()
  {
    limitsPanel.SetActive (false);
  }

  /// <summary>
  /// Removes the listeners, then cancels pending panel deactivations so that none can fire after
  /// the screen is gone. It then stops the mole animation, destroys the helpers and clears their
  /// references and inst.
  /// </summary>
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
