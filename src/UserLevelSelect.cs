/*
 * Builds the browser for user-made levels on MainCanvas, with one page of nine slots per nine
 * levels and a page bullet per page. Each slot shows the level's stars and a thumbnail loaded from
 * persistent storage. Clicks dispatch by GameObject name to create, play, edit or inspect a level,
 * and picking a level sets App.curLevel, which PlayLevel and EditLevel rely on. The rename and
 * level-detail popups are tracked by flags that keep App.PopupOpened/PopupClosed paired and that
 * the back button checks first. Destroy saves the current page for the next instance and frees the
 * loaded thumbnails.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;
using com.draritec.lib;
using com.draritec.lib.components;

public class UserLevelSelect
{
    /// <summary>
    /// This is static so the page survives scene loads and the next browser reopens where this one
    /// was.
    /// </summary>
    private static int curPage = 0;

    /// <summary>
    /// Set by the constructor and cleared in Destroy.
    /// </summary>
    public static UserLevelSelect inst = null;
    public GameObject view;
    /// <summary>
    /// Loaded grid thumbnails are kept here so that Destroy can free their textures.
    /// </summary>
    List<RawImage> allRawImages = new List<RawImage>();
    GameObject contents;
    GameObject bullets;
    GameObject renamePanel;
    bool renamePanelOpen = false;
    GameObject levelPanel;
    bool levelPanelOpen = false;
    /// <summary>
    /// The level panel's placeholder texture; it is put back whenever a loaded thumbnail is
    /// removed, and it is never destroyed.
    /// </summary>
    Texture origLevelThumb;

    public UserLevelSelect()
    {
        inst = this;

        view = GameObjects.FindAnywhere("MainCanvas");

        contents = view.FindChild("Scroller/Content");
        bullets = view.FindChild("Bullets");
        renamePanel = view.FindChild("PopupRenameLevel");
        levelPanel = view.FindChild("PopupEditLevel");
        origLevelThumb = levelPanel.FindChild("LevelMask/LevelGraphic").GetComponent<RawImage>().texture;

        GameObject curPageGO = null;
        int levelCount = 0;
        // levelCount % 9 picks the container, and every ninth level clears curPageGO so the next
        // level starts a new page and bullet. For example, ten levels fill containers 0-8 on page
        // one and container 0 on page two.
        foreach (Level level in UserLevels.all)
        {
            if (curPageGO == null)
            {
                curPageGO = PrefabPool.Create("UI/LevelsScrollPage", contents);
                curPageGO.SetActive(true);
                PrefabPool.Create("UI/PageBullet", bullets).SetActive(true);
            }
            int index = levelCount%9;
            GameObject container = curPageGO.FindChild("Container" + index);
            GameObject levelView = PrefabPool.Create("UI/LevelView", container);
            // The level id becomes the view's name, and LevelClicked reads it back from the
            // button's grandparent.
            levelView.name = level.id;
            levelView.FindChild("Locked").SetActive(false);
            levelView.FindChild("Unlocked").SetActive(true);
            levelView.FindChild("Stars").SetActive(true);
            // Each star shows its On or Off image according to whether stars reaches that star's
            // number; 2 stars shows On1, On2 and Off3.
            levelView.FindChild("Stars/StarOn1").SetActive(level.stars >= 1);
            levelView.FindChild("Stars/StarOn2").SetActive(level.stars >= 2);
            levelView.FindChild("Stars/StarOn3").SetActive(level.stars >= 3);
            levelView.FindChild("Stars/StarOff1").SetActive(level.stars < 1);
            levelView.FindChild("Stars/StarOff2").SetActive(level.stars < 2);
            levelView.FindChild("Stars/StarOff3").SetActive(level.stars < 3);
            // A missing thumbnail only logs and leaves the prefab's image; loaded ones are tracked
            // so they can be destroyed later.
            Textures.LoadFromPersistentStorage(level.id + ".png", delegate(Texture thumb)
            {
                if (thumb == null)
                {
                    DevPanel.Log("LevelSelect: Missing thumb for " + level.id);
                    return;
                }
                RawImage image = levelView.FindChild("LevelMask/LevelGraphic").GetComponent<RawImage>();
                image.texture = thumb;
                allRawImages.Add(image);
            });

            ++levelCount;
            if (levelCount%9 == 0) { curPageGO = null; }
        }

        if (UserLevels.all.Count == 0)
        {
            view.FindChild("Scroller").SetActive(false);
            view.FindChild("NoLevelsCreated").SetActive(true);
        }
        else
        {
            view.FindChild("Scroller").SetActive(true);
            view.FindChild("NoLevelsCreated").SetActive(false);
            // Scrolling is only set up when there is more than one page, and the saved page is
            // restored then.
            if (UserLevels.all.Count > 9)
            {
                view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().Init();
                view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().SetScreen(curPage);
            }
            else
            {
                view.FindChild("Scroller").GetComponent<ScrollRect>().enabled = false;
                view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().enabled = false;
            }
        }

        Buttons.Init(view, OnClick);
        Events.Listen("events_ui_back", OnBack);
    }

    /// <summary>
    /// Back closes the level panel first, then the rename panel, and leaves for the title scene
    /// only when neither is open.
    /// </summary>
    void OnBack()
    {
        if (levelPanelOpen)
        {
            HideLevelPanel();
            return;
        }
        if (renamePanelOpen)
        {
            HideNameDialogue();
            return;
        }
        App.LoadScene("Title");
    }

    void OnClick(GameObject button)
    {
        // Dispatch is by button name, so these strings must match the names in the prefab
        // hierarchy.
        switch (button.name)
        {
            case "BtnBack":         App.LoadScene("Title");         break;
            case "BtnPlay":         LevelClicked(button);           break;
            case "BtnNewLevel":     ShowNameDialogue();             break;
            case "BtnRenameClose":  HideNameDialogue();             break;
            case "BtnRenameScreen": HideNameDialogue();             break;
            case "BtnRenameOK":     CreateNewLevel();               break;
            case "BtnLevelEditScreen": HideLevelPanel();            break;
            case "BtnLevelEditClose":  HideLevelPanel();            break;
            case "BtnShareLevel":   ShareLevel();                   break;
            case "BtnStartEdit":    EditLevel();                    break;
            case "BtnStartPlay":    PlayLevel();                    break;
        }
    }

    void ShowNameDialogue()
    {
        // The flag keeps PopupOpened and PopupClosed calls paired.
        if (renamePanelOpen) { return; }
        renamePanelOpen = true;
        App.PopupOpened();

        // A disable queued by a recent close is dropped so it can't deactivate the panel being
        // reopened.
        Delays.Forget(DisableNameDialogue);
        renamePanel.SetActive(true);
        renamePanel.GetComponent<Animation>().Play("PopupPanelIn");
    }

    void HideNameDialogue()
    {
        if (!renamePanelOpen) { return; }
        renamePanelOpen = false;

        renamePanel.GetComponent<Animation>().Play("PopupPanelOut");
        // The panel is deactivated only after the out animation's length has passed.
        Delays.Invoke(DisableNameDialogue, renamePanel.GetComponent<Animation>()["PopupPanelOut"].length);
        App.PopupClosed();
    }

    void DisableNameDialogue()
    {
        renamePanel.SetActive(false);
    }

    void CreateNewLevel()
    {
        // The id joins the device id with a random number from 1000000 to 9999999.
        string id = "user_" + SystemInfo.deviceUniqueIdentifier + "_" + Maths.RandomInt(1000000, 9999999);

        // The New template's text is written as <id>.json under persistent data, and the level is
        // then registered under the typed name.
        TextAsset levelText = Resources.Load("levels/New") as TextAsset;
        File.WriteAllText(Path.Combine(Application.persistentDataPath, id + ".json"), levelText.text);
        Resources.UnloadAsset(levelText);

        Level level = UserLevels.Create(id, view.FindChild("PopupRenameLevel/NameBox/Name").GetComponent<InputField>().text);
        DevPanel.Log("Creating new level \"" + level.title + "\", ID: " + level.id);

        // Refresh runs before tracking, so the tracked count includes the new level.
        UserLevels.Refresh();

        App.curLevel = level;
        App.LoadScene("LevelEdit");
        Analytics.Track("UserLevelCreated", new Dictionary<string, object>
        {
            {"numLevelsByThisUser", UserLevels.all.Count},
        });
    }

    void LevelClicked(GameObject button)
    {
        // The button sits two levels below the LevelView named with the level id; an unknown id
        // leaves the panel closed.
        App.curLevel = Levels.Find(button.transform.parent.parent.name);
        if (App.curLevel == null) { return; }

        ShowLevelPanel();
    }

    void ShareLevel()
    {
        DevPanel.Log("Level sharing not implemented");
    }

    void PlayLevel()
    {
        // App.curLevel was set by LevelClicked; this marks the run as a custom level.
        App.gameMode = App.GameMode.PlayingCustom;
        App.LoadScene("Game");
        Analytics.Track("UserLevelPlayed", new Dictionary<string, object>
        {
            {"numLevelsByThisUser", UserLevels.all.Count},
        });
    }

    void EditLevel()
    {
        App.LoadScene("LevelEdit");
        Analytics.Track("UserLevelEdited", new Dictionary<string, object>
        {
            {"numLevelsByThisUser", UserLevels.all.Count},
        });
    }

    void ShowLevelPanel()
    {
        if (levelPanelOpen) { return; }
        levelPanelOpen = true;

        Delays.Forget(DisableLevelPanel);
        // Calling DisableLevelPanel directly puts the placeholder back and frees any earlier
        // thumbnail before the panel is shown again.
        DisableLevelPanel();
        levelPanel.SetActive(true);
        levelPanel.GetComponent<Animation>().Play("PopupPanelIn");
        levelPanel.FindChild("LevelTitle").GetComponent<Text>().text = App.curLevel.title.ToUpper();
        levelPanel.FindChild("Stars/Star1/On").SetActive(App.curLevel.stars >= 1);
        levelPanel.FindChild("Stars/Star2/On").SetActive(App.curLevel.stars >= 2);
        levelPanel.FindChild("Stars/Star3/On").SetActive(App.curLevel.stars >= 3);
        levelPanel.FindChild("Stars/Star1/Off").SetActive(App.curLevel.stars < 1);
        levelPanel.FindChild("Stars/Star2/Off").SetActive(App.curLevel.stars < 2);
        levelPanel.FindChild("Stars/Star3/Off").SetActive(App.curLevel.stars < 3);
        // Levels with no IsLegal value are shown as legal.
        var isLegal = App.curLevel.GetPersistent("IsLegal", true);
        levelPanel.FindChild("Legal").SetActive(isLegal);
        levelPanel.FindChild("Illegal").SetActive(!isLegal);

        App.PopupOpened();

        // This thumbnail isn't added to allRawImages; DisableLevelPanel or Destroy frees it.
        Textures.LoadFromPersistentStorage(App.curLevel.id + ".png", delegate(Texture thumb)
        {
            if (thumb == null)
            {
                DevPanel.Log("UserLevelSelect: Missing thumb for " + App.curLevel.id);
                return;
            }
            RawImage image = levelPanel.FindChild("LevelMask/LevelGraphic").GetComponent<RawImage>();
            image.texture = thumb;
        });
    }

    void HideLevelPanel()
    {
        if (!levelPanelOpen) { return; }
        levelPanelOpen = false;

        App.PopupClosed();

        levelPanel.GetComponent<Animation>().Play("PopupPanelOut");
        Delays.Invoke(DisableLevelPanel, levelPanel.GetComponent<Animation>()["PopupPanelOut"].length);
    }

    void DisableLevelPanel()
    {
        RawImage levelGraphic = levelPanel.FindChild("LevelMask/LevelGraphic").GetComponent<RawImage>();
        // Only a loaded thumbnail is destroyed, and the placeholder is swapped in first so the
        // image never points at a destroyed texture.
        if (levelGraphic.texture != origLevelThumb)
        {
            Texture thumb = levelGraphic.texture;
            levelGraphic.texture = origLevelThumb;
            UnityEngine.Object.Destroy(thumb);
        }
        
        levelPanel.SetActive(false);
    }

    public void Destroy()
    {
        Events.Forget("events_ui_back", OnBack);
        Delays.Forget(DisableNameDialogue);
        Delays.Forget(DisableLevelPanel);

        // The current page is saved in the static field for the next instance before teardown.
        curPage = view.FindChild("Scroller").GetComponent<HorizontalScrollSnap>().CurrentScreen();
        // Frees the texture of each thumbnail in allRawImages.
        foreach (RawImage image in allRawImages)
        {
            Texture thumb = image.texture;
            image.texture = null;
            UnityEngine.Object.Destroy(thumb);
        }
        RawImage levelGraphic = levelPanel.FindChild("LevelMask/LevelGraphic").GetComponent<RawImage>();
        if (levelGraphic.texture != origLevelThumb)
        {
            Texture thumb = levelGraphic.texture;
            levelGraphic.texture = origLevelThumb;
            UnityEngine.Object.Destroy(thumb);
        }

        inst = null;
    }
}
