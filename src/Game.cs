/*
 * Runs a single level scene. It loads the level layout, builds the level helpers and UI wrappers,
 * and then switches between editing tiles and playing shots in response to button clicks, touches
 * and per-frame events arriving through Events. A typical round goes StartEditing, then
 * StartPlaying, then TakeShot; OnUpdate then polls each frame until every ball and pig has
 * stopped, and finally shows the next-shot popup or calls LevelWon or TestComplete. The handlers
 * share the state property and the popup-open flags. Each popup has a Show, Hide and Disable
 * method tied together by Delays timers, and Destroy cancels those timers and removes the
 * listeners that the constructor registers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using com.draritec.lib;
using com.draritec.lib.components;

public class Game
{
    /// <summary>
    /// Phases of the scene; the backing field starts at Startup because it is the enum's first
    /// value, and only StartEditing moves it on.
    /// </summary>
    public enum State
    {
        Startup, EditingIdle, PlayingIdle, PlayingAiming, PlayingSimulating, PlayingWon, Resetting
    };

    //
    // Private globals
    // 
    private State _state;

    // Public globals
    public State state { 
        get
        {
            return _state;
        }
        // Every assignment sends EVENT_GAMESTATE_CHANGED, even when the new value equals the old
        // one.
        set
        {
            _state = value;
            Events.Send("EVENT_GAMESTATE_CHANGED");
        }
    }

    /// <summary>
    /// Built from App.curLevel's JSON in the constructor; CollisionMesh, Floor and LevelEditor are
    /// all created from this same instance, so it must exist before them.
    /// </summary>
    public Layout layout;

    public float minShotPower = 0.75f;
    public float maxShotPower = 10f;

    public GameObject level;
    public GameObject ball;
    public Rigidbody ballBody;
    public GameObject ballSensor;
    public GameObject view;
    public GameObject blockHolder;
    public EditView editView;
    public PlayView playView;
    public BallHandler ballHandler;
    public Camera camera;
    public Camera bgCamera;
    public Camera uiCamera;
    public CameraHandler cameraHandler;
    public LevelEditor editor;
    public CollisionMesh collisionMesh;
    public Floor floor;
    public Shaun shaun;
    public AimView aimView;
    public HelpView helpView;

    public GameObject tutorial;
    public GameObject tutorialStage;
    public GameObject popupLevelTitle;
    public GameObject popupShotTitle;
    public GameObject popupLevelComplete;
    public GameObject popupTestComplete;
    public GameObject popupPause;
    public GameObject popupConfirm;

    /// <summary>
    /// Ball position saved just before each launch in TakeShot; OnUpdate moves the ball back here
    /// when a shot ends with the ball on the floor.
    /// </summary>
    private Vector3 resetPoint;
    /// <summary>
    /// Open flags for the popups; the Show and Hide methods test them first, so calling either one
    /// twice in a row does nothing the second time.
    /// </summary>
    private bool levelPanelOpen = false;
    private bool levelCompleteOpen = false;
    private bool shotPanelOpen = false;
    private bool pausePanelOpen = false;
    private bool confirmPanelOpen = false;
    private bool testPanelOpen = false;
    private Animation background;
    private Slider parSlider;
    private Text parValue;
    /// <summary>
    /// Taken from Time.realtimeSinceStartup when play starts, so the completion time LevelWon
    /// stores is wall-clock time and does not depend on Time.timeScale.
    /// </summary>
    private float levelStartTime;

    /// <summary>
    /// Ghost balls are preview clones cleared on every shot or cancel, while multiballs live
    /// through a whole simulation and are removed only when editing or a retry resets the level.
    /// </summary>
    private List<BallHandler> ghostBallHandlers;
    private List<BallHandler> multiballHandlers;
    
    /// <summary>
    /// Rebuilt from the layout's Pig tiles on every StartPlaying; OnUpdate waits for each of them
    /// to stop animating before it ends a shot.
    /// </summary>
    private List<Pig> pigs;

    private int _shots;
    public int shots
    {
        get
        {
            return _shots;
        }
        // Besides storing the count, publishes two translator replacements (shots = 2 gives "shot"
        // = "2" and "nextShot" = "3") and refreshes the popup labels that use them; each popup is
        // refreshed only if its reference has been found.
        set
        {
            _shots = value;
            Translator.SetAutoReplacement("shot", _shots.ToString());
            Translator.SetAutoReplacement("nextShot", (_shots+1).ToString());
            if (popupShotTitle != null)
                popupShotTitle.FindChild("NextShotX").GetComponent<LabelTranslate>().Refresh();
            if (popupPause != null)
                popupPause.FindChild("CurShotsXAndParY").GetComponent<LabelTranslate>().Refresh();
            if (popupLevelComplete != null)
                popupLevelComplete.FindChild("CurShotsXAndParY").GetComponent<LabelTranslate>().Refresh();
            if (popupTestComplete != null)
                popupTestComplete.FindChild("XShots").GetComponent<LabelTranslate>().Refresh();
        }
    }

    // Singleton instance of this class
    public static Game inst;

    //
    // FUNCTIONS
    //
    public Game()
    {
        // The singleton is assigned before any other work and cleared again at the end of Destroy.
        inst = this;

        // Default to playing original levels if nothing was selected
        if (App.gameMode == App.GameMode.Unknown)
            App.gameMode = App.GameMode.PlayingOriginal;

        // Find scene objects
        camera = Camera.main;
        // Camera and object lookups come before the layout and UI setup, because Level's children
        // (Ball, Blocks, CollisionMeshes, Floor) are passed into the helpers built below.
        bgCamera = GameObjects.FindAnywhere("BG Camera").GetComponent<Camera>();
        uiCamera = GameObjects.FindAnywhere("UI Camera").GetComponent<Camera>();
        level = GameObjects.FindAnywhere("Level");
        ball = level.FindChild("Ball");
        ballSensor = level.FindChild("BallTouchSensor");
        blockHolder = level.FindChild("Blocks");
        background = GameObjects.FindAnywhere("BGCanvas").FindChild("Background").GetComponent<Animation>();

        //
        // LEVEL
        //

        layout = new Layout(App.curLevel, blockHolder);
        // The JSON for the current level is parsed and applied to the layout before any helper
        // reads it.
        layout.FromJson(SimpleJSON.JSON.Parse(App.GetLevelJSON(App.curLevel)).AsObject);

        collisionMesh = new CollisionMesh(layout, level.FindChild("CollisionMeshes"));

        floor = new Floor(layout, level.FindChild("Floor"));
        floor.Create();
        
        //
        // UI
        //

        view = GameObjects.FindAnywhere("MainCanvas");

        tutorial = view.FindChild("Tutorial");
        popupLevelTitle = view.FindChild("PopupLevelTitle");
        popupShotTitle = view.FindChild("PopupShotTitle");
        popupLevelComplete = view.FindChild("PopupLevelComplete");
        popupPause = view.FindChild("PopupPause");
        popupConfirm = view.FindChild("PopupConfirm");
        popupTestComplete = view.FindChild("PopupTestComplete");
        // The par slider and its value label belong to the test-complete popup; TestComplete and
        // OnParChanged keep the two in step.
        parSlider = popupTestComplete.FindChild("SetParSlider/Slider").GetComponent<Slider>();
        parValue = parSlider.gameObject.FindChild("ParValue").GetComponent<Text>();

        editView = new EditView(view.FindChild("EditMode"));
        playView = new PlayView(view.FindChild("PlayMode"));

        shaun = new Shaun(GameObjects.FindAnywhere("ShaunPPModelV2"));

        editor = new LevelEditor(layout, blockHolder, false, view.FindChild("LevelEditor"));
        aimView = new AimView(view.FindChild("Aim2D"));
        helpView = new HelpView(view.FindChild("PopupHelp"));

        // Only these three popups are switched off here; the level title is shown by
        // ShowLevelTitle at the end of the constructor.
        popupShotTitle.SetActive(false);
        popupLevelComplete.SetActive(false);
        popupPause.SetActive(false);

        // Routes clicks on buttons under the main canvas to OnClick, which dispatches on the
        // button's name.
        Buttons.Init(view, OnClick);

        UpdateAudioButtons();

        //
        // EVENT HANDLERS
        //

        Events.Listen("events_fixed_update", OnFixedUpdate);
        // Each listener added here is removed with the same handler in Destroy, so any handler
        // added here also needs a matching Forget.
        Events.Listen("events_update", OnUpdate);
        Events.Listen("event_touch_press", OnPress);
        Events.Listen("event_touch_release", OnRelease);
        Events.Listen("EVENT_MOLEHOLE_HIT", OnMoleHoleHit);
        Events.Listen("mute_changed", UpdateAudioButtons);
        Events.Listen("events_ui_back", OnBack);
        Events.Listen("EVENT_SLIDER_VALUE_CHANGED", OnParChanged);


        //
        // START LEVEL
        //

        GameObject goal = null;
        // The first goal, if there is one, is handed to the camera handler; a level without goals
        // passes null.
        if (layout.goals.Count > 0)
            goal = layout.goals[0].clip;
        
        // Init ball & camera
        ballHandler = ball.GetComponent<BallHandler>();
        ballHandler.SetStyle(BallHandler.Style.Standard);
        cameraHandler = new CameraHandler(camera, ball, goal, view.FindChild("CamZones"), uiCamera);
        ballBody = ball.GetComponent<Rigidbody>();
        // Kinematic keeps the ball fixed on the tee until TakeShot launches it.
        ballBody.isKinematic = true;

        ghostBallHandlers = new List<BallHandler>();
        multiballHandlers = new List<BallHandler>();

        // Setup tutorial message
        foreach (GameObject t in tutorial.Children()) {
            if (t.name == layout.tutorialID) {
                tutorialStage = t;
                tutorialStage.SetActive(true);

                // Set aim and create tutorial activity
                if (layout.tutorialID == "DragTiles")
                {
                    tutorialStage.FindChild("DragToCreate").SetActive(true);
                    tutorialStage.FindChild("TapToStart").SetActive(false);
                    tutorialStage.FindChild("DragToAim").SetActive(false);
                }
            } else {
                t.SetActive(false);
            }
        }

        // Fade atmos
        Sounds.Play("atmosphere", 0);
        // Starts a self-rescheduling loop of random volume fades; Destroy stops it.
        FadeAtmosphere();

        // Start animations
        MoleHole.StartAnimating(layout);

        // Default to edit mode
        StartEditing();
        // StartEditing above has already started this clip from 0 at speed 1; these lines replace
        // that with the clip frozen at the one-second mark, so the opening scene skips the
        // transition.
        background.Play("BGToEdit");
        background["BGToEdit"].time = 1f;
        background["BGToEdit"].speed = 0f;

        ShowLevelTitle();
    }

    /// <summary>
    /// True only while the pause popup is open.
    /// </summary>
    public bool paused
    {
        get
        {
            return pausePanelOpen;
        }
    }

    /// <summary>
    /// The back action first closes the top open overlay in this order: inventory tray, pause,
    /// confirm, help. Only when none of those is open does it act on the state. Editing quits the
    /// level, and any playing state returns to editing. Startup and Resetting do nothing.
    /// </summary>
    void OnBack()
    {
        ActionReplay.StopRecording();

        // Hide anything that is animated showing
        if (editor.inventory.trayOpen)
        {
            editor.inventory.HideTray();
        }
        else if (pausePanelOpen)
        {
            HidePause();
        }
        else if (confirmPanelOpen)
        {
            HideConfirm();
        }
        else if (helpView.isOpen)
        {
            helpView.Hide();
        }
        else 
        {
            // Decide what to do based on what the game is doing
            switch (state)
            {
                case State.Startup:
                    break;
                case State.EditingIdle:
                    QuitGame();
                    break;
                case State.PlayingAiming:
                    StartEditing();
                    break;
                case State.PlayingIdle:
                    StartEditing();
                    break;
                case State.PlayingSimulating:
                    StartEditing();
                    break;
                // A won level may have either results popup open; each Hide returns at once if its
                // popup is closed, so calling both is harmless.
                case State.PlayingWon:
                    HideLevelComplete();
                    HideTestComplete();
                    StartEditing();
                    break;
            }
        }
    }

    /// <summary>
    /// Dispatches on the clicked object's name; names with no case are ignored.
    /// </summary>
    void OnClick(GameObject button)
    {
        switch (button.name)
        {
            case "BtnBack":
                QuitGame();
                break;

            case "BtnEdit":
                StartEditing();
                if (layout.tutorialID == "DragTiles")
                    tutorialStage.SetActive(false);
                break;

            case "BtnPlay":
                StartPlaying();
                break;

            case "BtnWipe":
                ShowConfirm();
                break;

            case "BtnPause":
                ShowPause();
                break;

            case "BtnHelp":
                // Help opens from the pause popup, so the pause popup is hidden first and gameplay
                // is unpaused.
                HidePause();
                helpView.Show();
                break;

            case "BtnSFX":
                Sounds.audioMute = !Sounds.audioMute;
                break;
            
            case "BtnMusic":
                Sounds.musicMute = !Sounds.musicMute;
                break;
            
            case "BtnScreen":
                HidePause();
                break;

            case "BtnPauseClose":
                HidePause();
                break;

            // Wiping clears the player's placed tiles, and the inventory counts are then
            // recomputed to reflect the returned tiles.
            case "BtnConfirmOK":
                HideConfirm();
                layout.ClearUserTiles();
                editor.inventory.UpdateStyleAmounts();
                break;

            case "BtnConfirmCancel":
                HideConfirm();
                break;
            
            case "BtnConfirmScreen":
                HideConfirm();
                break;
            
            case "BtnConfirmClose":
                HideConfirm();
                break;

            // All three popups are closed before the retry; ResetPlaying then restarts play from
            // the tee.
            case "BtnRetry":
                HidePause();
                HideLevelComplete();
                HideTestComplete();
                ResetPlaying();
                break;

            case "BtnLevelSelect":
                HidePause();
                HideLevelComplete();
                QuitGame();
                break;


            case "BtnNextLevel":
                HidePause();
                HideLevelComplete();
                NextLevel();
                break;

            case "BtnActionReplay":
                ActionReplay.ShowReplay();
                break;


            case "BtnDone":
                HideTestComplete();
                App.LoadScene("UserLevelSelect");
                break;

            case "BtnEditLevel":
                HideTestComplete();
                App.LoadScene("LevelEdit");
                break;
        }
    }

    /// <summary>
    /// Chooses the scene to return to from the game mode; a mode not listed here loads no scene.
    /// </summary>
    void QuitGame()
    {
        ActionReplay.StopRecording();

        if (App.gameMode == App.GameMode.PlayingOriginal)
            App.LoadScene("LevelSelect");

        if (App.gameMode == App.GameMode.ProvingCustom)
            App.LoadScene("LevelEdit");

        if (App.gameMode == App.GameMode.PlayingCustom)
            App.LoadScene("UserLevelSelect");
    }

    /// <summary>
    /// Puts the level back into edit mode. It resets the layout and the ball, deletes multiballs
    /// and the generated collision mesh, and switches the UI to the editor. The early return stops
    /// the reset and the edit sounds from repeating when editing is already active.
    /// </summary>
    void StartEditing()
    {
        // Check we are not already there...
        if (state == State.EditingIdle)
            return;

        // Stop anything we're recording
        ActionReplay.StopRecording();

        // Stop fan
        Sounds.Stop("fan_loop");

        // Hide anything that might be open
        HideShotTitle();

        layout.ResetLevel();

        // Reset ball
        ballBody.isKinematic = true;
        // The ball rests 0.125 units above the tee's BallPos marker, with no rotation, velocity or
        // spin, matching ResetPlaying.
        ball.transform.position = layout.tee.clip.FindChild("BallPos").transform.position + 0.125f * Vector3.up;
        ball.transform.localRotation = Quaternion.identity;
        ballBody.velocity = Vector3.zero;
        ballBody.angularVelocity = Vector3.zero;

        // Remove multiballs
        foreach (BallHandler b in multiballHandlers)
            b.Destroy();
        // The list is cleared after destroying its balls so OnUpdate and pause handling no longer
        // touch them.
        multiballHandlers.Clear();

        // Remove action lasers
        collisionMesh.Clear();

        // Show UI
        editor.SetEnabled(true);
        editView.Show();
        playView.Hide();

        // Update work tray
        editor.inventory.UpdateStyleAmounts();

        // Do camera settling
        cameraHandler.StartEditing();

        // Sep16: Total hack to hide tutorial level field after first interaction
        if (layout.tutorialID == "TapToRotate") {
            tutorialStage.SetActive(false);
        }
        if (layout.tutorialID == "MudSlowsTheBall") {
            tutorialStage.SetActive(true);
        }
        if (layout.tutorialID == "PassTheObstacles") {
            tutorialStage.SetActive(true);
        }
        if (layout.tutorialID == "InvestigateMoleHoles") {
            tutorialStage.SetActive(true);
        }
        if (layout.tutorialID == "CompleteTheBridge") {
            tutorialStage.SetActive(true);
        }
        if (layout.tutorialID == "WhatHappensIfYouHitShirley") {
            tutorialStage.SetActive(true);
        }
        if (layout.tutorialID == "HitHayBalesHard") {
            tutorialStage.SetActive(false);
        }

        // Background
        background.Play("BGToEdit");
        // Unlike the constructor's frozen frame, this plays the edit transition from the start.
        background["BGToEdit"].time = 0f;
        background["BGToEdit"].speed = 1f;

        // Update state
        state = State.EditingIdle;

        // Play the back-to-edit sounds unless the level start sound is playing
        if (!Sounds.IsPlaying("level_start"))
        {
            Sounds.Play("back_to_edit");
            Sounds.Play("shaun");
        }
    }

    /// <summary>
    /// Enters play mode. It drops illegal tiles, stops if the layout is still illegal, and returns
    /// when already in a playing state. Otherwise it builds the collision mesh, gathers pigs, sets
    /// the shot count to zero, switches the UI and camera to play and starts recording a replay.
    /// Resetting counts as a non-playing state, which is why ResetPlaying can call it.
    /// </summary>
    void StartPlaying()
    {
        HideLevelTitle();

        // Disable the fragile tiles
        layout.RemoveIllegalTiles(false);
        // An illegal layout leaves the state unchanged, so the player stays in edit mode after the
        // level title has been hidden.
        if (!layout.IsLegal())
            return;

        // Do we need changing?
        switch (state)
        {
            case State.PlayingIdle:
            case State.PlayingAiming:
            case State.PlayingSimulating:
                return;

            default:

                // Flip the button
                playView.anim.Play("PlayModeTempShow");
                // Speed 0 with normalizedTime 1 holds the clip on its last frame instead of
                // animating it.
                playView.anim["PlayModeTempShow"].speed = 0f;
                playView.anim["PlayModeTempShow"].normalizedTime = 1f;

                // Generate collision mesh and hide default tiles
                collisionMesh.Generate();

                // Find pigs
                pigs = new List<Pig>();
                foreach (Tile t in layout.allTiles)
                    if (t.style == Tile.Style.Pig)
                        pigs.Add(t.clip.GetComponent<Pig>());

                // Reset shot count and UI
                shots = 0;

                // Update state
                state = State.PlayingIdle;
                editView.Hide();
                playView.Show();

                // Start with this level
                cameraHandler.StartPlaying();
                editor.SetEnabled(false);


                ShowShotTitle();

                // The touch sensor is moved onto the ball before the first shot, and OnUpdate
                // moves it again after each one.
                ballSensor.transform.position = ball.transform.position;

                // Sep16: Total hack to hide tutorial level field after first interaction
                if (layout.tutorialID == "DragTiles") {
                    tutorialStage.FindChild("DragToCreate").SetActive(false);
                    tutorialStage.FindChild("TapToStart").SetActive(false);
                    tutorialStage.FindChild("DragToAim").SetActive(true);
                }
                if (layout.tutorialID == "TapToRotate") {
                    tutorialStage.SetActive(false);
                }
                if (layout.tutorialID == "MudSlowsTheBall") {
                    tutorialStage.SetActive(false);
                }
                if (layout.tutorialID == "PassTheObstacles") {
                    tutorialStage.SetActive(false);
                }
                if (layout.tutorialID == "InvestigateMoleHoles") {
                    tutorialStage.SetActive(false);
                }
                if (layout.tutorialID == "CompleteTheBridge") {
                    tutorialStage.SetActive(false);
                }
                if (layout.tutorialID == "WhatHappensIfYouHitShirley") {
                    tutorialStage.SetActive(false);
                }
                if (layout.tutorialID == "HitHayBalesHard") {
                    tutorialStage.SetActive(true);
                }
                    
                
                // Reset time measurements
                levelStartTime = Time.realtimeSinceStartup;

                // Background
                background.Play("BGToPlay");
                background["BGToPlay"].time = 0f;
                background["BGToPlay"].speed = 1f;

                // Play the start sounds unless a start or replay sound is playing
                if (!Sounds.IsPlaying("level_start") && !Sounds.IsPlaying("play_again"))
                {
                    Sounds.Play("start_play");
                    Sounds.Play("shaun");
                }

                // Start fan
                Sounds.Play("fan_loop", 0);

                // Restart action replay for this attempt
                ActionReplay.StartRecording();
                break;
        }
    }

    /// <summary>
    /// Restarts play without going through edit mode. It resets the layout and ball as StartEditing
    /// does, then sets the state to Resetting. That state is not one of the playing states, so
    /// StartPlaying's switch carries on instead of returning early. Placed tiles are kept because
    /// only layout.ResetLevel is called, not ClearUserTiles.
    /// </summary>
    void ResetPlaying()
    {
        // Stop anything we're recording
        ActionReplay.StopRecording();

        // Stop fan
        Sounds.Stop("fan_loop");

        HideShotTitle();

        layout.ResetLevel();

        // Reset ball
        ballBody.isKinematic = true;
        ball.transform.position = layout.tee.clip.FindChild("BallPos").transform.position + 0.125f * Vector3.up;
        ball.transform.localRotation = Quaternion.identity;
        ballBody.velocity = Vector3.zero;
        ballBody.angularVelocity = Vector3.zero;

        // Update state
        state = State.Resetting;

        // The camera is sent back to the reset ball before play resumes.
        cameraHandler.MoveToBall(true);

        // Remove multiballs
        foreach (BallHandler b in multiballHandlers)
            b.Destroy();
        multiballHandlers.Clear();

        // Remove action lasers
        collisionMesh.Clear();

        // Play animation, audio and reset
        Sounds.Play("play_again");
        StartPlaying();

        Analytics.Track("PlayLevelAgain", new Dictionary<string, object>() {
            { "course", App.curLevel.GetMeta<string>("Course") },
            { "level", Analytics.SanitiseLevelID(App.curLevel.id) },
            { "hole", App.curHoleNum }
        });
    }

    /// <summary>
    /// Every touch closes the level and shot title popups, in any state. Some tutorial texts are
    /// switched off on any press; the drag-tiles hints are switched off only while waiting for a
    /// shot.
    /// </summary>
    void OnPress()
    {
        HideLevelTitle();
        HideShotTitle();

        // Switch off tutorial text
        if (layout.tutorialID == "PassTheObstacles") {
            tutorial.SetActive(false);
        }
        if (layout.tutorialID == "WhatHappensIfYouHitShirley") {
            tutorial.SetActive(false);
        }
        if (layout.tutorialID == "InvestigateMoleHoles") {
            tutorial.SetActive(false);
        }

        // Ignore presses that are not relevant
        if (state != State.PlayingIdle)
            return;

        if (layout.tutorialID == "DragTiles") {
            tutorialStage.FindChild("DragToCreate").SetActive(false);
            tutorialStage.FindChild("TapToStart").SetActive(false);
            tutorialStage.FindChild("DragToAim").SetActive(false);
        }
    }

    /// <summary>
    /// Fan volume goes up by 0.01 in each fixed step where Fan.inWind is true and down by 0.005
    /// otherwise, clamped to 0..1. From silence it needs 100 consecutive windy steps to reach full
    /// volume and 200 calm steps to fade back. The flag is cleared at the end of each step, so it
    /// has to be set again every step for the volume to keep rising.
    /// </summary>
    void OnFixedUpdate()
    {
        // Reset time dependant events
        if (state != State.PlayingSimulating)
            Fan.inWind = false;

        // Hook up the fan wind noise
        Fan.fanVolume += Fan.inWind ? 0.01f : -0.005f;
        Fan.fanVolume = Mathf.Clamp01(Fan.fanVolume);
        Fan.inWind = false;
    }

    /// <summary>
    /// The fan loop's volume follows the value computed in OnFixedUpdate every frame. During a
    /// simulation the method returns early each frame until the main ball, every multiball and
    /// every pig have stopped. Only then does it end the shot and judge the result.
    /// </summary>
    void OnUpdate()
    {
        Sounds.Volume("fan_loop", Fan.fanVolume);

        switch (state)
        {
            case State.PlayingAiming:
                break;
            case State.PlayingSimulating:
                // Wait for all the things to stop...

                if (!ballHandler.stopped)
                    return;
                    
                foreach (BallHandler b in multiballHandlers)
                    if (!b.stopped)
                        return;

                foreach (Pig p in pigs)
                    if (p.isAnimating)
                        return;

                // Did ball go into a hole?
                if (ballHandler.isOnFloor)
                {
                    // Reset to rest point
                    shots--;
                    ball.transform.position = resetPoint;
                }

                // Back in PlayingIdle the next shot can be aimed; the sensor moves to the ball's
                // resting place and multiballs stop being simulated.
                state = State.PlayingIdle;
                ballSensor.transform.position = ball.transform.position;

                cameraHandler.StopFollowingShot();

                foreach (BallHandler b in multiballHandlers)
                    b.SetPlaying(false);

                // Did ball near the goal?
                bool ballVeryClose = false, ballPassedClose = false, ballInHole = false;
                // Near-miss flags are combined across all goals; a goal counts as passed close
                // only when it was not also very close.
                foreach (Tile t in layout.goals) {
                    Goal g = t.clip.GetComponent<Goal>();
                    if (g.ballVeryClose)
                        ballVeryClose = true;
                    if (g.ballPassedClose && !g.ballVeryClose)
                        ballPassedClose = true;
                    if (g.ballInHole)
                        ballInHole = true;
                }

                // Prioritise close misses
                if (ballVeryClose)
                    ballPassedClose = false;

                if (ballInHole)
                {
                    // Show game won popup
                    tutorial.SetActive(false);
                    Sounds.Play("level_win");

                    // Proving a custom level opens the test results popup, which sets the par;
                    // every other mode records a normal win.
                    if (App.gameMode == App.GameMode.ProvingCustom)
                        TestComplete();
                    else
                        LevelWon();
                }
                else
                {
                    if (ballVeryClose)
                        Sounds.Play("shaun_quizzical");
                    if (ballPassedClose)
                        Sounds.Play("shaun_annoyed");

                    // Show another try
                    ShowShotTitle();
                }

                break;
        }
    }

    /// <summary>
    /// Spawns a translucent preview ball from the main ball's current position and launches it with
    /// the given aim. It is kept only until the next TakeShot, CancelShot or ClearGhostBalls.
    /// </summary>
    public void AddGhostBall(Vector3 shotDir, float shotPower)
    {
        // Clone ball prefab
        GameObject newBall = GameObject.Instantiate(Resources.Load("prefabs/Ball")) as GameObject;
        newBall.name = "Ball";
        newBall.transform.SetParent(ball.transform.parent, true);

        // Set transform to this one, launch
        newBall.transform.position = ball.transform.position;
        newBall.transform.localRotation = ball.transform.localRotation;

        BallHandler bh = newBall.GetComponent<BallHandler>();
        bh.Init();
        bh.SetStyle(BallHandler.Style.Ghost);
        bh.Launch(shotDir, shotPower);

        // Store it
        ghostBallHandlers.Add(bh);
    }

    /// <summary>
    /// Fires the real shot. It first clears preview balls and each goal's passed-close flag, then
    /// saves resetPoint, sets the state to PlayingSimulating and adds one to the shot count. After
    /// that it launches the ball, starts the camera following it and sets the multiballs moving.
    /// OnUpdate finishes the shot once everything has stopped.
    /// </summary>
    public void TakeShot(Vector3 shotDir, float shotPower)
    {
        if (layout.tutorialID == "DragTiles") {
            tutorialStage.FindChild("DragToCreate").SetActive(false);
            tutorialStage.FindChild("TapToStart").SetActive(false);
            tutorialStage.FindChild("DragToAim").SetActive(false);
        }

        ClearGhostBalls();

        // Reset goal near-miss flags
        foreach (Tile t in layout.goals) {
            Goal g = t.clip.GetComponent<Goal>();
            g.ballPassedClose = false;
        }

        // Set reset point to good ball position
        resetPoint = inst.ball.transform.position;

        // Actually take a shot
        state = State.PlayingSimulating;
        shots ++;
        ballHandler.Launch(shotDir, shotPower);
        cameraHandler.StartFollowingShot();

        // Start multiballs
        foreach (BallHandler b in multiballHandlers)
            b.SetPlaying(true);
    }

    /// <summary>
    /// Drops preview balls and returns to PlayingIdle without counting a shot.
    /// </summary>
    public void CancelShot()
    {
        ClearGhostBalls();
        inst.state = State.PlayingIdle;
    }

    public void ClearGhostBalls()
    {
        // Destroy and clear ghost balls
        foreach (BallHandler bh in ghostBallHandlers)
            bh.Destroy();
        ghostBallHandlers.Clear();
    }

    /// <summary>
    /// Registered for touch releases but does nothing.
    /// </summary>
    void OnRelease()
    {
    }

    /// <summary>
    /// Moves a ball from the mole hole it entered to the next one in layout order, wrapping around.
    /// With three holes, a hit on index 2 goes to (2 + 1) % 3 = 0. A tile missing from the list
    /// gives IndexOf -1 and so also goes to index 0.
    /// </summary>
    void OnMoleHoleHit(object tileBall)
    {
        Tile tile = ((TileBall)tileBall).tile;
        GameObject ball = ((TileBall)tileBall).ball;
        Vector3 velocity = ((TileBall)tileBall).velocity;

        // Find the next tile
        int idx = layout.moleHoles.IndexOf(tile);
        idx = (idx + 1) % layout.moleHoles.Count;
        Tile nextTile = layout.moleHoles[idx];
        MoleHole mh = nextTile.clip.GetComponentInChildren<MoleHole>();

        // Reposition the ball
        ball.transform.position = nextTile.clip.FindChild("Launcher").transform.position;

        // Launch the ball
        Rigidbody body = ball.GetComponent<Rigidbody>();
        // Keeps only the horizontal direction, scales it to 0.75 and sets a fixed upward speed of
        // 7. An incoming (3, -2, 4) becomes (0.45, 7, 0.6); with no horizontal motion the ball
        // goes straight up.
        velocity.y = 0;
        velocity = velocity.normalized * 0.75f;
        velocity.y = 7f;
        body.velocity = velocity;

        // Hide it until we know where it came out
        ball.GetComponent<BallHandler>().Hide();

        // Fire the new mole hole into life
        Delays.Invoke(mh.ActivateAfterAnim, ball.GetComponent<BallHandler>(), null, 0.5f);
    }

    /// <summary>
    /// Adds an extra ball during a simulation only; at any other time the call is ignored. The
    /// velocity serves as the launch direction and its length as the power, and the ball goes on
    /// the Multiball layer. StartEditing or ResetPlaying destroys it.
    /// </summary>
    public void AddMultiball(Vector3 position, Vector3 velocity)
    {
        if (state != State.PlayingSimulating)
            return;

        // Clone ball prefab
        GameObject newBall = GameObject.Instantiate(Resources.Load("prefabs/Ball")) as GameObject;
        newBall.name = "Multiball";
        newBall.transform.SetParent(ball.transform.parent, true);
        newBall.transform.position = position;
        newBall.SetLayer("Multiball");

        BallHandler bh = newBall.GetComponent<BallHandler>();
        bh.Init();
        bh.SetStyle(BallHandler.Style.Multiball);
        bh.Launch(velocity, velocity.magnitude);

        multiballHandlers.Add(bh);
    }

    // The level is done, show results
    public void TestComplete()
    {
        // The panel flag is set before the state check, so a second call returns at the first
        // test. The popup shows the shot count, at least 1, and a par slider for the level's
        // author.
        if (testPanelOpen)
            return;
        testPanelOpen = true;

        if (state == State.PlayingWon)
            return;

        state = State.PlayingWon;
        ActionReplay.StopRecording();

        playView.Hide();
        shots = Mathf.Max(1, shots);

        // Cancels a pending disable left over from an earlier hide, so it cannot switch off the
        // popup that is being shown now.
        Delays.Forget(DisableTestComplete);
        popupTestComplete.SetActive(true);

        Animation anim = popupTestComplete.GetComponent<Animation>();
        anim.Play("PopupPanelIn");

        // Weird anim bugs?
        anim["PopupPanelIn"].speed = 1f;
        anim["PopupPanelIn"].time = 0;

        // The par range starts one above the shots taken and defaults to three above. For 4 shots
        // the slider runs 5 to 14 and starts at 7.
        parSlider.maxValue = shots+10;
        parSlider.minValue = shots+1;
        parSlider.value = shots+3;
        parValue.text = Mathf.RoundToInt(parSlider.value).ToString();

        popupTestComplete.FindChild("XShots").GetComponent<LabelTranslate>().Refresh();
        popupTestComplete.FindChild("LevelTitle").GetComponent<Text>().text = App.curLevel.title.ToUpper();

        DevPanel.Log("Tested " + App.curLevel.id + " in " + shots + " shots with " + layout.userTiles.Count + " tiles");

        App.PopupOpened();


        Analytics.Track("TestComplete", new Dictionary<string, object>() {
            { "fixedTiles", layout.fixedTiles.Count },
            { "tilesUsed", layout.userTiles.Count },
            { "shots", shots },
        });
    }

    /// <summary>
    /// Responds only to the par slider, because the event is shared by all sliders. The detent
    /// pitch maps the slider's position in its range onto 0.8 to 1.2. For range 5 to 14 at value 7,
    /// t is 2/9 and the pitch is about 0.89.
    /// </summary>
    void OnParChanged(object sliderObj)
    {
        if (sliderObj != (object)parSlider)
            return;

        parValue.text = Mathf.RoundToInt(parSlider.value).ToString();
        Sounds.Play("par_detent").audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.InverseLerp(parSlider.minValue, parSlider.maxValue, parSlider.value));
    }

    /// <summary>
    /// Closing the test popup is what saves the chosen par, rounded to a whole number, and writes
    /// the levels to player prefs. The popup is switched off once the out animation has had time to
    /// play.
    /// </summary>
    void HideTestComplete()
    {
        if (!testPanelOpen)
            return;
        testPanelOpen = false;

        App.curLevel.SetPersistent("Par", Mathf.RoundToInt(parSlider.value));
        Levels.SaveToPlayerPrefs();

        popupTestComplete.GetComponent<Animation>().Play("PopupPanelOut");
        Delays.Invoke(DisableTestComplete, popupTestComplete.GetComponent<Animation>()["PopupPanelOut"].length);

        App.PopupClosed();
    }

    /// <summary>
    /// Called with a delay by HideTestComplete; TestComplete cancels it when the popup reopens.
    /// </summary>
    void DisableTestComplete()
    {
        popupTestComplete.SetActive(false);
    }



    // The level is done, show results
    public void LevelWon()
    {
        // Records a completed level and shows its results popup. Stars compare shots with the
        // stored par, which defaults to 5: 3 shots give 3 stars, 5 give 2 and 7 give 1. Shots are
        // raised to at least 1 first.
        if (levelCompleteOpen) 
            return;
        levelCompleteOpen = true;

        if (state == State.PlayingWon)
            return;
        
        state = State.PlayingWon;
        playView.Hide();

        shots = Mathf.Max(1, shots);
        int par = App.curLevel.GetPersistent("Par", 5);
        int numStars = 1;
        if (shots == par)
            numStars = 2;
        if (shots < par)
            numStars = 3;

        // Store replay
        ActionReplay.StopRecording();
        ActionReplay.SetMetaData(
            Translator.Str("CurCourseTitle"),
            App.curHoleNum,
            par,
            shots,
            numStars
        );

        App.curLevel.completed = true;
        App.curLevel.score = shots;
        App.curLevel.time = Time.realtimeSinceStartup - levelStartTime;
        App.curLevel.stars = numStars;
        // TilesUsed keeps the lowest count over all completions; with no stored value,
        // int.MaxValue makes the current count win.
        App.curLevel.SetPersistent("TilesUsed", Mathf.Min(App.curLevel.GetPersistent("TilesUsed", int.MaxValue), layout.userTiles.Count));
        Levels.SaveToPlayerPrefs();
        Courses.Update();

        Delays.Forget(DisableLevelCompletePanel);
        popupLevelComplete.SetActive(true);
    
        Animation anim = popupLevelComplete.GetComponent<Animation>();
        anim.Play("PopupPanelIn");

        // Weird anim bugs?
        anim["PopupPanelIn"].speed = 1f;
        anim["PopupPanelIn"].time = 0f;

        // Stars appear at 1.0, 1.5 and 2.0 seconds after the popup opens, one call for each star
        // earned.
        for (int i=1; i<=numStars; i++)
            if (numStars >= i)
                Delays.Invoke(AwardStar, i, 0.5f + i * 0.5f);

        // Shaun feedback
        string shaunAnim = "UnderPar";
        if (numStars == 2)
            shaunAnim = "Par";
        if (numStars == 1)
            shaunAnim = "OverPar";

        // The replay button is hidden when replays are not supported, and support is reported to
        // analytics either way.
        if (!ActionReplay.IsSupported())
        {
            popupLevelComplete.FindChild("BtnActionReplay").SetActive(false);
            Analytics.Track("Everyplay", new Dictionary<string,object>() {
                { "supported", false }
            });
        }
        else
        {
            Analytics.Track("Everyplay", new Dictionary<string,object>() {
                { "supported", true }
            });
        }

        shaun.In("Idle");
        // Shaun's reaction is timed to follow the last star, 0.75 + 0.5 per star: 2.25 seconds for
        // three stars, just after the third star at 2.0.
        Delays.Invoke(shaun.SetState, shaunAnim, 0.75f + numStars * 0.5f);

        // Debug
        DevPanel.Log("Completed " + App.curLevel.id + " in " + shots
            + " shots with " + layout.userTiles.Count + " tiles (par=" + par + ", stars=" + numStars + ")");

        App.PopupOpened();

        // Play success sound if music is muted
        if (Sounds.musicMute)
            Sounds.Play("success");

        // Log stats
        Analytics.Track("LevelComplete", new Dictionary<string, object>() {
            { "course", App.curLevel.GetMeta<string>("Course") },
            { "level", Analytics.SanitiseLevelID(App.curLevel.id) },
            { "hole", App.curHoleNum },
            { "tilesUsed", layout.userTiles.Count },
            { "seconds", Time.realtimeSinceStartup - levelStartTime },
            { "par", par },
            { "shots", shots },
            { "stars", numStars },
        });
    }

    /// <summary>
    /// Sends Shaun out, plays the popup's out animation and schedules DisableLevelCompletePanel for
    /// when it ends.
    /// </summary>
    void HideLevelComplete()
    {
        if (!levelCompleteOpen)
            return;
        levelCompleteOpen = false;

        shaun.SetState("Exit");

        popupLevelComplete.GetComponent<Animation>().Play("PopupPanelOut");
        Delays.Invoke(DisableLevelCompletePanel, popupLevelComplete.GetComponent<Animation>()["PopupPanelOut"].length);

        App.PopupClosed();
    }

    /// <summary>
    /// Stars are put back to their first frame and any pending AwardStar calls are cancelled, so
    /// the next win starts with no stars lit.
    /// </summary>
    void DisableLevelCompletePanel()
    {
        ResetStar(1);
        ResetStar(2);
        ResetStar(3);
        Delays.Forget(AwardStar);
        popupLevelComplete.SetActive(false);
    }

    /// <summary>
    /// Plays one star's animation from the start; each star plays the same sound passed to
    /// PitchShift with a different target note, C4, D4 or E4.
    /// </summary>
    void AwardStar(int starIdx)
    {
        Animation anim = popupLevelComplete.FindChild("Stars/Star" + starIdx).GetComponent<Animation>();
        anim.Play("StarOn");

        // Weird pause bugs :-P
        anim["StarOn"].speed = 1f;
        anim["StarOn"].time = 0;

        if (starIdx == 1)
            Sounds.PitchShift(Sounds.Play("star"), "C4", "C4");
        if (starIdx == 2)
            Sounds.PitchShift(Sounds.Play("star"), "C4", "D4");
        if (starIdx == 3)
            Sounds.PitchShift(Sounds.Play("star"), "C4", "E4");
    }

    /// <summary>
    /// Sample applies the frozen first frame at once, so the star looks unlit right away instead of
    /// on the next animation update.
    /// </summary>
    void ResetStar(int starIdx)
    {
        Animation anim = popupLevelComplete.FindChild("Stars/Star" + starIdx).GetComponent<Animation>();
        anim.Play("StarOn");
        anim["StarOn"].speed = 0f;
        anim["StarOn"].time = 0f;
        anim.Sample();
    }


    /// <summary>
    /// User-made levels return to the user level list. For built-in levels, a hole number equal to
    /// or above the course's level count ends the course through QuitGame. With 9 levels, hole 9
    /// quits and hole 8 moves to the next level and reloads the scene.
    /// </summary>
    void NextLevel()
    {
        // Exit if we're playing a user level
        if (App.curLevel.GetMeta<bool>("UserGenerated")) {
            Transition.To("UserLevelSelect");
        } else {
            // Exit if we have no more levels
            if (App.curLevel.GetMeta<int>("HoleNumber") >= App.curCourse.levels.Count)
            {
                QuitGame();
            }
            else
            {
                // Reload scene
                App.curLevel = App.curLevel.next;
                Transition.To("Reload");
            }
        }

        Analytics.Track("ContinueToNextLevel", new Dictionary<string, object>() {
            { "course", App.curLevel.GetMeta<string>("Course") },
            { "level", Analytics.SanitiseLevelID(App.curLevel.id) },
            { "hole", App.curHoleNum }
        });

    }

    /// <summary>
    /// Shows the level name popup and schedules it to hide itself after 3 seconds.
    /// </summary>
    void ShowLevelTitle()
    {
        if (levelPanelOpen)
            return;
        levelPanelOpen = true;

        Delays.Forget(DisableLevelTitle);
        popupLevelTitle.SetActive(true);
        popupLevelTitle.GetComponent<Animation>().Play("PopupPanelIn");
        App.PopupOpened();

        Delays.Invoke(HideLevelTitle, 3f);
    }

    /// <summary>
    /// Cancels the pending auto-hide so a hide caused by a touch or by StartPlaying is not repeated
    /// later.
    /// </summary>
    void HideLevelTitle()
    {
        if (!levelPanelOpen)
            return;
        levelPanelOpen = false;

        Delays.Forget(HideLevelTitle);


        Animation anim = popupLevelTitle.GetComponent<Animation>();
        anim.Play("PopupPanelOut");
        Delays.Invoke(DisableLevelTitle, anim["PopupPanelOut"].length);
        App.PopupClosed();
    }

    void DisableLevelTitle()
    {
        popupLevelTitle.SetActive(false);
    }



    /// <summary>
    /// Same pattern as the level title, but the popup hides itself after 2 seconds; OnUpdate calls
    /// it after every shot that does not win.
    /// </summary>
    void ShowShotTitle()
    {
        if (shotPanelOpen)
            return;
        shotPanelOpen = true;

        Animation anim = popupShotTitle.GetComponent<Animation>();

        Delays.Forget(DisableShotTitle);
        popupShotTitle.SetActive(true);
        anim.Play("PopupPanelIn");
        App.PopupOpened();

        Delays.Invoke(HideShotTitle, 2f);
    }

    /// <summary>
    /// Called by the 2-second timer, by touches, and when editing or a retry starts; the flag makes
    /// any call after the first do nothing.
    /// </summary>
    void HideShotTitle()
    {
        if (!shotPanelOpen)
            return;
        shotPanelOpen = false;
        Delays.Forget(HideShotTitle);

        Animation anim = popupShotTitle.GetComponent<Animation>();

        anim.Play("PopupPanelOut");
        Delays.Invoke(DisableShotTitle, anim["PopupPanelOut"].length);
        App.PopupClosed();
    }

    void DisableShotTitle()
    {
        popupShotTitle.SetActive(false);
    }

    /// <summary>
    /// Hides the title popups, then freezes the layout, every ball and all pending Delays timers,
    /// including the title auto-hides, until HidePause.
    /// </summary>
    void ShowPause()
    {
        if (pausePanelOpen)
            return;
        pausePanelOpen = true;

        if (levelPanelOpen)
            HideLevelTitle();
        if (shotPanelOpen)
            HideShotTitle();

        layout.Pause();
        ballHandler.Pause();
        foreach (BallHandler b in multiballHandlers)
            b.Pause();
        Delays.PauseAll();

        App.PopupOpened();

        Delays.Forget(DisablePause);
        popupPause.SetActive(true);
        popupPause.GetComponent<Animation>().Play("PopupPanelIn");
    }

    /// <summary>
    /// Undoes ShowPause in the same order, resuming timers before the popup's own disable is
    /// scheduled.
    /// </summary>
    void HidePause()
    {
        if (!pausePanelOpen)
            return;
        pausePanelOpen = false;

        layout.Unpause();
        ballHandler.Unpause();
        foreach (BallHandler b in multiballHandlers)
            b.Unpause();
        Delays.ResumeAll();
        
        popupPause.GetComponent<Animation>().Play("PopupPanelOut");
        Delays.Invoke(DisablePause, popupPause.GetComponent<Animation>()["PopupPanelOut"].length);
        App.PopupClosed();
    }

    void DisablePause()
    {
        popupPause.SetActive(false);
    }

    /// <summary>
    /// Confirmation before wiping placed tiles; unlike pause, it does not freeze gameplay.
    /// </summary>
    void ShowConfirm()
    {
        if (confirmPanelOpen)
            return;
        confirmPanelOpen = true;

        if (levelPanelOpen)
            HideLevelTitle();
        if (shotPanelOpen)
            HideShotTitle();

        App.PopupOpened();
        Delays.Forget(DisableConfirm);
        popupConfirm.SetActive(true);
        popupConfirm.GetComponent<Animation>().Play("PopupPanelIn");
    }

    /// <summary>
    /// Closed by OK, Cancel, Close or tapping the backdrop; only OK clears tiles, in OnClick.
    /// </summary>
    void HideConfirm()
    {
        if (!confirmPanelOpen)
            return;
        confirmPanelOpen = false;

        popupConfirm.GetComponent<Animation>().Play("PopupPanelOut");
        Delays.Invoke(DisableConfirm, popupConfirm.GetComponent<Animation>()["PopupPanelOut"].length);
        App.PopupClosed();
    }

    void DisableConfirm()
    {
        popupConfirm.SetActive(false);
    }

    /// <summary>
    /// For each audio button, exactly one of its On and Off icons is active, matching the mute
    /// flag; it also runs when the mute_changed event arrives.
    /// </summary>
    void UpdateAudioButtons()
    {
        popupPause.FindChild("BtnSFX/IconOn").SetActive(!Sounds.audioMute);
        popupPause.FindChild("BtnSFX/IconOff").SetActive(Sounds.audioMute);
        popupPause.FindChild("BtnMusic/IconOn").SetActive(!Sounds.musicMute);
        popupPause.FindChild("BtnMusic/IconOff").SetActive(Sounds.musicMute);
    }

    /// <summary>
    /// Fades the atmosphere sound towards a random volume from 0 to 1 over a random 1 to 5 seconds.
    /// It then calls itself again after that same time, so the loop keeps going until Destroy
    /// cancels it. A time of 2.5 means the fade takes 2.5 s and the next call comes 2.5 s later.
    /// </summary>
    void FadeAtmosphere() 
    {
        float time = Maths.RandomFloat(1f, 5f);
        Sounds.Fade("atmosphere", Maths.RandomFloat(0, 1), time);
        Delays.Invoke(FadeAtmosphere, time);
    }

    /// <summary>
    /// Tears the scene down. It cancels every delayed call this class may have scheduled so none of
    /// them reaches a destroyed object, destroys the helper modules and sets them to null, then
    /// removes the same event handlers the constructor added.
    /// </summary>
    public void Destroy()
    {
        // Stop action replay
        ActionReplay.StopRecording();

        Sounds.FadeOut("fan_loop", 0.2f);
        Sounds.FadeOut("atmosphere", 0.3f);
        Delays.Forget(FadeAtmosphere);
        Delays.Forget(QuitGame);
        Delays.Forget(HideLevelTitle);
        Delays.Forget(DisableLevelTitle);
        Delays.Forget(DisableShotTitle);
        Delays.Forget(DisableTestComplete);
        Delays.Forget(DisablePause);
        Delays.Forget(DisableLevelCompletePanel);
        Delays.Forget(DisableConfirm);
        Delays.Forget(HideShotTitle);
        Delays.Forget(AwardStar);
        Delays.Forget(shaun.In);
        Delays.Forget(shaun.SetState);

        MoleHole.StopAnimating();

        // Empty modules
        shaun.Destroy(); shaun = null;
        floor.Destroy(); floor = null;
        collisionMesh.Destroy(); collisionMesh = null;
        cameraHandler.Destroy(); cameraHandler = null;
        ballHandler.Destroy(); ballHandler = null;
        editor.Destroy(); editor = null;
        layout.Destroy(); layout = null;
        aimView.Destroy(); aimView = null;
        helpView.Destroy(); helpView = null;

        Events.Forget("events_fixed_update", OnFixedUpdate);
        Events.Forget("events_update", OnUpdate);
        Events.Forget("event_touch_press", OnPress);
        Events.Forget("event_touch_release", OnRelease);
        Events.Forget("EVENT_MOLEHOLE_HIT", OnMoleHoleHit);
        Events.Forget("mute_changed", UpdateAudioButtons);
        Events.Forget("events_ui_back", OnBack);
        Events.Forget("EVENT_SLIDER_VALUE_CHANGED", OnParChanged);
        // Cleared last so that Game.inst stays set while the modules above are destroyed.
        inst = null;
    }
}
