/*
 * An action area that carries the active player along a Track to the next or previous area.
 * Entering calls StartTransition, which targets the camera on the player, starts the path and
 * picks track or rail camera mode. Update then polls the player each frame and, once its path is
 * done, enters the next area for a forward transition or the previous one otherwise. Exiting with
 * the path unfinished and no teleport in progress fades the screen out, drops the player onto the
 * ground at the matching path end and sets it idle. All three transition fields are reset on every
 * exit.
 */
using UnityEngine;
using System.Collections;

public class PlayerTransitionArea : PlayerActionArea
{
    public FarmCamera Camera;

    // The Track that al players will use to transition from this area to the next
    public Track TransitionAreaPath;

    public Track CameraPath;

    public AudioClip audioForward;
    public AudioClip audioBackward;

    /// <summary>
    /// Set by StartTransition and cleared in OnExitArea.
    /// </summary>
    FarmPlayer playerInArea;
    bool transitionStarted;
    public bool slide;
    /// <summary>
    /// Defaults to forward and is restored to true on every exit.
    /// </summary>
    private bool transitionForward = true;
    public bool IsInTransition
    {
        get
        {
            return transitionStarted;
        }
    }

    public bool IsTransitionForward { get { return transitionForward; } set { transitionForward = value; } }

    /// <summary>
    /// transitionStarted becomes true only when TransitionAreaPath is set, so without a path Update
    /// never advances areas; the direction sound still plays in that case.
    /// </summary>
    public void StartTransition(FarmPlayer player, bool transitionForward)
    {
        playerInArea = player;

        if (TransitionAreaPath != null)
        {
            Camera.Targets = new [] {
                new FarmCamera.CameraTarget(player.transform, 1, true)
            };

            player.SetPath(TransitionAreaPath, transitionForward, CameraPath, this.slide);

            if (CameraPath != null)
            {
                GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;
                // The camera restarts at the beginning of CameraPath, and its smoothing is reset
                // so that it does not ease in from its previous state.
                Camera.currentTrackPosition = 0.0f;
                Camera.currentTrack = CameraPath;
                Camera.ResetSmoothingParameters();
            }
            else
            {
                GameSettings.CameraSetting = GameSettings.CameraMode.RAIL;
            }

            transitionStarted = true;
            this.transitionForward = transitionForward;
        }

        if (transitionForward)
        {
            if (audioForward != null)
            {
                GlobalCustomSound.Play2DClip(audioForward);
            }
        }
        else
        {
            if (audioBackward != null)
            {
                GlobalCustomSound.Play2DClip(audioBackward);
            }
        }
    }

    /// <summary>
    /// On a teleport, the camera's smoothing is reset and it snaps to the first point of CameraPath
    /// when one exists.
    /// </summary>
    public override void EnterArea(bool teleported)
    {
        // Confusingly, this method and `OnEnterArea()` do different
        // things, `OnEnterArea()` does not call this method first.
        base.EnterArea(teleported);
        if (teleported == true) {
            FarmCamera camera = GlobalFarmManagers.instance.farmCamera;
            camera.ResetSmoothingParameters();
            if (this.CameraPath != null) {
                camera.transform.position =
                    this.CameraPath.GetWorldPositionAtIndex(0);
                camera.transform.rotation =
                    this.CameraPath.GetWorldRotationAtIndex(0);
            }
        }
    }

    /// <summary>
    /// fromPrevious is passed as the direction, so arriving from the previous area continues
    /// forward and arriving from the next area goes backward.
    /// </summary>
    protected override void OnEnterArea(bool fromPrevious, bool fastForward)
    {
        //teleport the player to the position along this path
        PlayerManager.SpawnedCharacterInfo charInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (charInfo != null)
        {
            FarmPlayer p = charInfo.characterObject.GetComponent<FarmPlayer>();
            if (p != null)
            {
                this.StartTransition(p, fromPrevious);
            }
        }
    }

    protected override System.Collections.IEnumerator OnExitArea(bool toNext)
    {
        if (playerInArea != null && transitionStarted)
        {
            // Presumably the reason for this check is that the transition was interrupted by a teleport
            if (playerInArea.CurrentPathDone() == false && GlobalFarmManagers.instance.map.IsTeleporting == false)
            {
                if (TransitionAreaPath != null)
                {
                    Vector3 endPosition;
                    // Push the Avatar out of the transition area by moving it to either the front
                    // or back of this transition path
                    if (toNext == true)
                    {
                        // A forward exit uses the last path node and a backward exit uses the
                        // first.
                        endPosition = TransitionAreaPath.path[TransitionAreaPath.path.Length - 1].position;
                    }
                    else
                    {
                        endPosition = TransitionAreaPath.path[0].position;
                    }

                    RaycastHit hitInfo;
                    // Casts from 3 units above the end point down for 6 units, so the ground must
                    // lie within 3 units above or below it. On a miss the player is not moved but
                    // is still set idle.
                    if (Physics.Raycast(endPosition + new Vector3(0f, 3f, 0f), Vector3.down, out hitInfo, 6, GameSettings.GroundMask))
                    {
                        // Retries FadeOut each frame until it returns true, then waits for the
                        // screen to report faded, so the position change happens while the screen
                        // is faded.
                        while (ScreenFade.FadeOut(1f) == false)
                        {
                            yield return null;
                        }
                        while (ScreenFade.IsFaded == false)
                        {
                            yield return null;
                        }

                        playerInArea.transform.position = hitInfo.point;

                        ScreenFade.FadeInAfterTime(.7f, 1f);
                    }
                }
                // The player is reset to idle whether or not the raycast found ground.
                playerInArea.stateMachine.SetNewState(new FarmPlayerIdle(null));
            }
        }

        playerInArea = null;
        transitionStarted = false;
        transitionForward = true;
    }

    IEnumerator FadeInScreen(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        ScreenFade.FadeIn(1f);
    }

    /// <summary>
    /// Advances to the adjacent area only while this area holds a player and a transition is
    /// running.
    /// </summary>
    void Update()
    {
        bool inTransition = IsInTransition;
        if (playerInArea != null && inTransition)
        {
            if (playerInArea.CurrentPathDone())
            {
                if (transitionForward)
                {
                    EnterNextArea(false);
                }
                else
                {
                    EnterPreviousArea(false);
                }
            }
        }
    }
}
