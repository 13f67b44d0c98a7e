/*
 * Turns a touch-drag that starts on the ball into a slingshot-style shot. A press near the
 * on-screen aim block, which OnLateUpdate keeps over the ball, switches the game to PlayingAiming.
 * Each late update then maps the finger to a point on a horizontal plane through the ball and
 * eases it into aimCurrent. From that it derives shotDir, shotFrac and shotPower, and updates the
 * arrow, the power label, the ghost-ball previews and the aim_loop sound. OnFixedUpdate fades that
 * sound by how fast the aim is still moving, and release takes or cancels the shot using the
 * values left by the last late update.
 */
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib;
using com.draritec.lib.components;

public class AimView
{
    /// <summary>
    /// Aim radii are in the aim block's unscaled UI units: a press must land within minRadius of
    /// the block, and drags between minRadius and maxRadius map to 0-100% power.
    /// </summary>
    const float minRadius = 50;
    const float maxRadius = 250;
    /// <summary>
    /// Holds shorter than this many seconds are cancelled on release, and the first ghost ball
    /// waits this long.
    /// </summary>
    const float minAimTime = 0.25f;

    public GameObject view;
    public GameObject aimBlock;

    Camera cam;

    float aimStartTime;
    Vector3 aimStart;
    /// <summary>
    /// Smoothed world-space aim point on aimPlane; it starts at aimStart and eases toward the
    /// finger's projected target.
    /// </summary>
    Vector3 aimCurrent;
    Plane aimPlane;
    float aimRadius;
    /// <summary>
    /// Time at which the next ghost ball is launched; it keeps being pushed ahead while the finger
    /// is inside minRadius.
    /// </summary>
    float ghostLaunchTime;

    Vector3 shotDir;
    float shotPower;

    GameObject aimArrow;
    GameObject aimArrowHead;
    GameObject aimArrowBody;
    GameObject aimArrowTail;
    GameObject aimArrowTailMarker;
    GameObject clampedPoint;
    GameObject power;

    /// <summary>
    /// Vertex colour arrays read once from the arrow meshes; SetArrowColour overwrites them and
    /// writes them back.
    /// </summary>
    Color[] bodyColours;
    Color[] headColours;
    Color[] tailColours;

    Animation aimAnim;

    float shotFrac;
    /// <summary>
    /// diff is the gap between the target and aimCurrent from the last late update; OnFixedUpdate
    /// reads its size to drive volume.
    /// </summary>
    Vector3 diff;
    float volume;
    Sounds.SoundInfo aimLoop;

    public AimView(GameObject view)
    {
        this.view = view;
        cam = Game.inst.uiCamera;

        // The arrow lives in the level's world hierarchy, while the aim block, clamped point and
        // power label are UI children of view.
        aimBlock = view.FindChild("AimBlock");
        aimArrow = Game.inst.level.FindChild("AimArrow");
        aimArrowHead = aimArrow.FindChild("Head");
        aimArrowBody = aimArrow.FindChild("Body");
        aimArrowTail = aimArrow.FindChild("Tail");
        aimArrowTailMarker = aimArrow.FindChild("Body/TailMarker");
        clampedPoint = view.FindChild("ClampedPoint");
        power = clampedPoint.FindChild("Power");
        aimAnim = aimBlock.GetComponent<Animation>();
        aimArrow.SetActive(false);
        power.SetActive(false);

        // MeshFilter.mesh gives each arrow part its own mesh instance, so recolouring the arrow
        // leaves the shared mesh asset alone.
        headColours = aimArrowHead.GetComponent<MeshFilter>().mesh.colors;
        bodyColours = aimArrowBody.GetComponent<MeshFilter>().mesh.colors;
        tailColours = aimArrowTail.GetComponent<MeshFilter>().mesh.colors;

        // Each of these five listeners is removed again in Destroy.
        Events.Listen("EVENT_GAMESTATE_CHANGED", OnStateChanged);
        Events.Listen("events_fixed_update", OnFixedUpdate);
        Events.Listen("events_late_update", OnLateUpdate);
        Events.Listen("event_touch_press", OnPress);
        Events.Listen("event_touch_release", OnRelease);
    }

    void OnStateChanged()
    {
        switch (Game.inst.state)
        {
            case Game.State.Startup:
                view.SetActive(false);
                break;

            case Game.State.EditingIdle:
                view.SetActive(false);
                // Forgetting PlayAimAnim drops the AimIn/AimAttract calls queued for PlayingIdle,
                // so they can't reopen the block after it is hidden here.
                Delays.Forget(PlayAimAnim);
                aimBlock.SetActive(false);
                break;

            case Game.State.PlayingIdle:
                view.SetActive(true);
                // AimIn and then AimAttract are queued with delays; a press, or leaving play,
                // forgets them.
                Delays.Invoke(PlayAimAnim, "AimIn", 1);
                Delays.Invoke(PlayAimAnim, "AimAttract", 1.5f);
                break;

            case Game.State.PlayingAiming:
                view.SetActive(true);
                break;

            case Game.State.PlayingSimulating:
                view.SetActive(false);
                Delays.Forget(PlayAimAnim);
                aimBlock.SetActive(false);
                break;

            case Game.State.PlayingWon:
                view.SetActive(false);
                break;
        }
    }

    void PlayAimAnim(string anim)
    {
        aimBlock.SetActive(true);
        aimAnim.Play(anim);
        // Resetting time and speed after Play restarts the clip from its first frame at normal
        // speed, even if it was mid-play.
        aimAnim[anim].time = 0;
        aimAnim[anim].speed = 1;
    }

    void OnPress()
    {
        if (Game.inst.state != Game.State.PlayingIdle) { return; }

        // Only the first finger aims.
        TouchClone t = Touches.fingers[0];
        if (t == null) { return; }

        Vector2 pos;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(view.transform as RectTransform, t.position, cam, out pos)) { return; }
        // The finger's distance from the aim block is divided by the block's scale. For example, a
        // block scaled 2 with the finger 80 units away gives 40, which is under minRadius, so
        // aiming starts.
        aimRadius = (aimBlock.transform.localPosition - (Vector3)pos).magnitude / aimBlock.transform.localScale.x;
        if (aimRadius > minRadius) { return; }

        Game.inst.state = Game.State.PlayingAiming;

        aimStartTime = Time.time;
        // The aim plane is horizontal through the ball sensor, so later finger rays land at the
        // ball's height.
        aimStart = Game.inst.ballSensor.transform.position;
        aimPlane = new Plane(Vector3.up, aimStart);
        aimCurrent = aimStart;
        ghostLaunchTime = Time.time + minAimTime;

        aimArrow.transform.position = Game.inst.ball.transform.position;
        // The arrow and power label stay hidden until the finger drags past minRadius in
        // OnLateUpdate.
        aimArrow.SetActive(false);
        power.SetActive(false);

        Delays.Forget(PlayAimAnim);
        PlayAimAnim("AimHold");

        Game.inst.playView.anim.Play("PlayModeTempHide");
        Game.inst.playView.anim["PlayModeTempHide"].speed = 1;
        Game.inst.playView.anim["PlayModeTempHide"].time = 0;

        Sounds.Play("swoosh");
        // The loop's handle is kept so OnLateUpdate can set its pitch.
        aimLoop = Sounds.Play("aim_loop", 0);
    }

    void OnRelease()
    {
        if (Game.inst.state != Game.State.PlayingAiming) { return; }

        Sounds.FadeOut("aim_loop", 0.2f);

        Game.inst.playView.anim.Play("PlayModeTempShow");
        Game.inst.playView.anim["PlayModeTempShow"].speed = 1;
        Game.inst.playView.anim["PlayModeTempShow"].time = 0;

        // A release cancels when other fingers are down, the hold was shorter than minAimTime, the
        // finger ended inside minRadius, or the arrow never appeared.
        bool cancel = false;

        if (Touches.touchCount > 1) { cancel = true; }
        if (Time.time - aimStartTime < minAimTime) { cancel = true; }
        if (aimRadius < minRadius) { cancel = true; }
        if (!aimArrow.activeSelf) { cancel = true; }

        aimArrow.SetActive(false);
        power.SetActive(false);

        if (cancel)
        {
            Delays.Forget(PlayAimAnim);
            PlayAimAnim("AimOut");
            Sounds.Play("swoosh");
            Game.inst.CancelShot();
        }
        else
        {
            // shotDir, shotPower and shotFrac are whatever the last late update computed.
            Game.inst.TakeShot(shotDir, shotPower);

            // The sound tier follows shotFrac; for example, 0.8 falls in [0.75, 0.9) and plays
            // ball_shot3.
            if (shotFrac < 0.33f) { Sounds.Play("ball_shot1"); }
            if (shotFrac >= 0.33f && shotFrac < 0.75f) { Sounds.Play("ball_shot2"); }
            if (shotFrac >= 0.75f && shotFrac < 0.9f) { Sounds.Play("ball_shot3"); }
            if (shotFrac >= 0.9f) { Sounds.Play("ball_shot4"); }
        }
    }

    void OnFixedUpdate()
    {
        // Volume climbs 0.01 per fixed step while the smoothed aim trails its target by more than
        // 2 world units and the arrow shows, and otherwise drops 0.05. From 0 it takes 100 steps
        // to reach 1 and 20 steps to fall back.
        if (diff.magnitude > 2 && aimArrow != null && aimArrow.activeSelf)
        {
            volume += 0.01f;
        }
        else
        {
            volume -= 0.05f;
        }
        volume = Mathf.Clamp01(volume);
    }

    void OnLateUpdate()
    {
        switch (Game.inst.state)
        {
            case Game.State.Startup:
            case Game.State.EditingIdle:
            case Game.State.PlayingSimulating:
            case Game.State.PlayingWon:
                return;

            case Game.State.PlayingIdle:
                // While idle, the aim block tracks the ball's screen position so that presses are
                // measured from it.
                aimBlock.transform.localPosition = Coords.CameraToUI(Game.inst.ball, Game.inst.camera, cam, view);
                break;

            case Game.State.PlayingAiming:
                // Loop volume is capped at a third. Pitch rises from 0.4 at no power to 1.8 at
                // full, so a shotFrac of 0.5 gives 1.1.
                Sounds.Volume("aim_loop", volume / 3);
                aimLoop.audioSource.pitch = Mathf.Lerp(0.4f, 1.8f, shotFrac);

                aimBlock.transform.localPosition = Coords.CameraToUI(Game.inst.ball, Game.inst.camera, cam, view);

                TouchClone t = Touches.fingers[0];
                // If the finger vanished without a release event, it is treated as released.
                if (t == null) { OnRelease(); return; }

                Vector2 pos;
                // A finger outside the rect skips the frame and leaves the previous aim in place.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(view.transform as RectTransform, t.position, cam, out pos)) { return; }
                aimRadius = (aimBlock.transform.localPosition - (Vector3)pos).magnitude / aimBlock.transform.localScale.x;
                // The clamped point lies on the block-to-finger line at a radius kept within
                // 50..250. A block at (0,0) and a finger at (0,400) give direction (0,-1) and a
                // clamped point at (0,250).
                float aimRadiusClamped = Mathf.Clamp(aimRadius, minRadius, maxRadius);
                Vector3 diffNorm = (aimBlock.transform.localPosition - (Vector3)pos).normalized;
                Vector2 diffNormClampedOffset = aimBlock.transform.localPosition - diffNorm * aimRadiusClamped;
                clampedPoint.transform.localPosition = diffNormClampedOffset;
                Vector2 newScreenPos = Coords.UIToScreenPos(clampedPoint, cam);

                float rayDist;
                // The clamped UI point is cast from the main camera onto aimPlane to get a world
                // target; a ray that misses the plane skips the frame.
                Ray allowedAimVec = Camera.main.ScreenPointToRay(newScreenPos);
                if (!aimPlane.Raycast(allowedAimVec, out rayDist)) { return; }
                Vector3 extendedAimPos = allowedAimVec.origin + allowedAimVec.direction * rayDist;

                Vector3 projected = extendedAimPos - Game.inst.ball.transform.position;
                // ballDist is the world distance from the ball less 0.375, never negative, and it
                // sets the arrow body's length.
                float ballDist = Mathf.Max(0, projected.magnitude - 0.375f);
                projected = projected.normalized;
                // The target is then placed aimRadiusClamped world units from the ball in that
                // direction.
                extendedAimPos = Game.inst.ball.transform.position + aimRadiusClamped * projected;

                diff = extendedAimPos - aimCurrent;
                // aimCurrent covers 20% of the remaining gap on each late update, so a 10-unit gap
                // becomes 8, then 6.4, easing the arrow.
                aimCurrent += 0.2f * diff;

                // Dragging back inside minRadius hides the arrow once and clears the ghost balls.
                // It also keeps pushing ghostLaunchTime 0.1 s ahead, so ghosts resume 0.1 s after
                // the finger leaves the zone.
                if (aimRadius < minRadius)
                {
                    if (aimArrow.activeSelf)
                    {
                        Game.inst.ClearGhostBalls();
                        aimArrow.SetActive(false);
                        power.SetActive(false);
                        Delays.Forget(PlayAimAnim);
                        PlayAimAnim("AimCancel");
                        Sounds.Play("pop1", 0.3f);
                    }
                    ghostLaunchTime = Time.time + 0.1f;
                }
                else
                {
                    // On the first frame past minRadius the arrow and power label appear, and
                    // Sample applies PowerIn's first frame at once.
                    if (!aimArrow.activeSelf)
                    {
                        aimArrow.SetActive(true);
                        power.SetActive(true);
                        Delays.Forget(PlayAimAnim);
                        PlayAimAnim("AimDrag");
                        Animation anim = clampedPoint.GetComponent<Animation>();
                        anim.Play("PowerIn");
                        anim["PowerIn"].speed = 1;
                        anim["PowerIn"].time = 0;
                        anim.Sample();
                        Sounds.Play("pop5", 0.3f);
                    }
                }

                // The shot points opposite the drag, from the smoothed point back through the
                // start.
                shotDir = -1 * (aimCurrent - aimStart);
                // Mathf.InverseLerp clamps its result, so aimRadius 150 gives 0.5, 300 gives 1 and
                // 40 gives 0. Power is then interpolated between the game's minimum and maximum.
                shotFrac = Mathf.InverseLerp(minRadius, maxRadius, aimRadius);
                shotPower = Mathf.Lerp(Game.inst.minShotPower, Game.inst.maxShotPower, Mathf.Clamp01(shotFrac));
                // The label rounds up, so a shotFrac of 0.501 shows 51%.
                power.GetComponent<Text>().text = string.Format("{0}%", Mathf.CeilToInt(shotFrac * 100));
                SetArrowColour(shotFrac);
                aimArrow.transform.forward = shotDir;
                aimArrowBody.transform.localScale = new Vector3(1, 1, ballDist);
                // The tail snaps to a marker inside the scaled body, so it follows the body's
                // length.
                aimArrowTail.transform.position = aimArrowTailMarker.transform.position;

                if (Time.time > ghostLaunchTime)
                {
                    // Adding to the schedule instead of to Time.time keeps a 0.35 s cadence even
                    // when a frame runs late.
                    ghostLaunchTime += 0.35f;
                    Game.inst.AddGhostBall(shotDir, shotPower);
                }
                break;
        }
    }

    void SetArrowColour(float powerFrac)
    {
        Color headCol = Curves.inst.shotPowerHead.Evaluate(powerFrac);
        Color tailCol = Curves.inst.shotPowerTail.Evaluate(powerFrac);

        // All head vertices take the head colour. Body vertices 2 and 3 take the head colour and 0
        // and 1 the tail colour, so the body mesh needs at least four vertices and blends between
        // the two.
        for (int c = 0; c < headColours.Length; ++c)
        {
            headColours[c] = headCol;
        }
        bodyColours[2] = headCol;
        bodyColours[3] = headCol;

        bodyColours[0] = tailCol;
        bodyColours[1] = tailCol;
        for (int c = 0; c < tailColours.Length; ++c)
        {
            tailColours[c] = tailCol;
        }

        // The cached arrays must be assigned back before the meshes show the new colours.
        aimArrowHead.GetComponent<MeshFilter>().mesh.colors = headColours;
        aimArrowBody.GetComponent<MeshFilter>().mesh.colors = bodyColours;
        aimArrowTail.GetComponent<MeshFilter>().mesh.colors = tailColours;
    }

    public void Destroy()
    {
        // Stops the loop and removes each listener the constructor registered; after this, view is
        // null and the instance shouldn't be used.
        Sounds.Stop("aim_loop");
        view = null;
        Delays.Forget(PlayAimAnim);
        Events.Forget("EVENT_GAMESTATE_CHANGED", OnStateChanged);
        Events.Forget("events_late_update", OnLateUpdate);
        Events.Forget("events_fixed_update", OnFixedUpdate);
        Events.Forget("event_touch_press", OnPress);
        Events.Forget("event_touch_release", OnRelease);
    }
}
