/*
 * Drives the area navigation buttons each frame from the current map area. It shows or hides the
 * left arrow, right arrow, reset button and start button. It also routes button presses to area
 * travel, word prompts or continue conditions. Update shows controls only while the area is idle,
 * no teleport is running and the map GUI is closed. Controls are hidden only after several busy
 * frames in a row. Visibility flags record what was last shown, so Show and Hide are called only
 * when the state changes. A shared static instance points to the first controller that wakes.
 */
using System.Collections.Generic;
using UnityEngine;


public class AreaControlsGUIController : MonoBehaviour
{
    /// <summary> A minimum amount of frames must pass before setting busy to false. </summary>
    const int MinReqBusyFrames = 3;

    public Button leftArrow;
    public Button rightArrow;
    public Button resetButton;

    public Button startButton;

    public MapGUIController mapGUI;

    /// <summary>
    /// The availability flags say whether a control may appear. The private visible flags track
    /// what is actually on screen.
    /// </summary>
    public bool resetButtonAvailable;

    public bool startButtonAvailable;

    public bool leftArrowAvailable = true;
    public bool rightArrowAvailable = true;

    public bool pulsateRightArrow;
    public float pulsateScale = 0.06f;
    public float pulsateDuration = 1f;

    // Keep track on number of frames busy is true. Some animations do not have
    // enough time to finish. Thus, we only set false after X frames have passed
    // with no busy.
    private int busyFrames;

    private bool leftVisible;
    private bool rightVisible;
    private bool resetButtonVisible;

    private Map map;

    //ARROW TO PUSH TO PROCEED IN STORY
    public bool continueButton = false;

    /// <summary>
    /// Any value above zero makes the right arrow act as a continue button. Nothing in this class
    /// changes the count.
    /// </summary>
    public int extraContinueCount = 0;


    public static AreaControlsGUIController instance;

    /// <summary>
    /// The first controller to wake keeps the static instance. Later ones do not replace it.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
            instance = this;

        // Both arrows start hidden, which matches leftVisible and rightVisible defaulting to
        // false.
        leftArrow.Hide(false);
        rightArrow.Hide(false);

        // map can stay null, and every check treats a null map as not teleporting.
        if (GlobalFarmManagers.instance != null)
            map = GlobalFarmManagers.instance.map;
    }

    private void Update()
    {
        // The start button follows startButtonAvailable every frame, whatever the area state.
        if(startButtonAvailable && (!startButton.isShown))
        {
            startButton.Show();
        }

        if (!startButtonAvailable && startButton.isShown)
        {
            startButton.Hide();
        }

        bool isContinue = continueButton || extraContinueCount > 0;

        // Continue mode is suppressed while teleporting or while the map GUI is open.
        if((map != null && map.IsTeleporting) || mapGUI.IsOpen)
            isContinue = false;

        PlayerActionArea currentArea = Map.CurrentArea;

        if (currentArea != null && (!currentArea.IsBusy && !mapGUI.IsOpen))
        {
            if (map == null || !map.IsTeleporting)
            {
                PlayerTransitionArea transitionArea = currentArea as PlayerTransitionArea;

                PartyActionArea partyArea = currentArea as PartyActionArea;


                // For non-transition areas, these default to not in transition and forward.
                bool isInTransition = transitionArea != null ? transitionArea.IsInTransition : false;
                bool isTransitionForward = transitionArea != null ? transitionArea.IsTransitionForward : true;


                // During a transition, the direction of travel counts as a reachable area even
                // when PreviousArea or NextArea is null.
                bool hasPrevArea = currentArea.PreviousArea != null || (isInTransition && !isTransitionForward);
                bool hasNextArea = currentArea.NextArea != null || (isInTransition && isTransitionForward);


                // A party area that can transition away enables the right arrow even without a
                // next area.
                hasNextArea = hasNextArea || (partyArea != null ? partyArea.CanTransitionAway : false);


                bool animateLeftArrow = !leftVisible && leftArrowAvailable && hasPrevArea;
                // && binds tighter than ||, so continue mode shows the right arrow even when it is
                // unavailable or there is no next area.
                bool animateRightArrow = !rightVisible && rightArrowAvailable && hasNextArea || (isContinue && !rightVisible);

                bool hideLeftArrow = (leftVisible && !hasPrevArea)
                     || (!leftArrowAvailable && leftVisible);

                // The right arrow is never hidden while continue mode is active.
                bool hideRightArrow = ((rightVisible && !hasNextArea)
                     || (!rightArrowAvailable && rightVisible)) && !isContinue;

                bool animateReset = !resetButtonVisible && resetButtonAvailable;
                bool hideReset = resetButtonVisible && !resetButtonAvailable;



                if (animateLeftArrow)
                {
                    leftVisible = true;
                    leftArrow.Show();
                }

                if (hideLeftArrow)
                {
                    leftVisible = false;
                    leftArrow.Hide();
                }

                if (animateRightArrow)
                {
                    rightVisible = true;
                    rightArrow.Show();
                }

                if (hideRightArrow)
                {
                    rightVisible = false;
                    rightArrow.Hide();
                }

                if (animateReset)
                {
                    resetButtonVisible = true;
                    resetButton.Show();
                }

                if (hideReset)
                {
                    resetButtonVisible = false;
                    resetButton.Hide();
                }

                // A bump plays only while the arrow is not pressed and no scaling animation runs,
                // so pulses do not stack.
                if((rightArrowAvailable || isContinue))
                {
                    if (pulsateRightArrow
                    && !rightArrow.pressed
                    && !rightArrow.guiAnimation.IsPlaying(GUIAnimation.AnimationCategory.Scaling))
                        rightArrow.guiAnimation.PlayBump(pulsateScale, pulsateDuration, false);
                }

                // An idle frame resets the busy counter and returns early, skipping the hide logic
                // below.
                busyFrames = 0;
                return;
            }
        }

        if (currentArea != null)
        {
            // While the area stays busy, frames 1 and 2 return early. On the third consecutive
            // busy frame the controls hide. With no current area, they hide at once and the
            // counter resets.
            if ((busyFrames = busyFrames + 1) < MinReqBusyFrames)
            {
                return;
            }
        }
        else
        {
            busyFrames = 0;
        }

        // If we get here, we should set to hidden.
        if (leftVisible)
        {
            leftVisible = false;
            leftArrow.Hide();
        }

        if (rightVisible)
        {
            rightVisible = false;
            rightArrow.Hide();
        }

        if (resetButtonVisible)
        {
            resetButtonVisible = false;
            resetButton.Hide();
        }
    }

    /// <summary>
    /// Returns null when no character is active. GlobalFarmManagers.instance must exist.
    /// </summary>
    private FarmPlayer GetPlayer()
    {
        PlayerManager.SpawnedCharacterInfo activePlayerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (activePlayerInfo == null)
            return null;

        return activePlayerInfo.characterObject.GetComponent<FarmPlayer>();
    }

    /// <summary>
    /// For any area that is not a StoryActionArea, completeArea is true. So the party, word-prompt
    /// and continue branches are reached only for a story area that is neither done nor
    /// auto-forwarding, and they are checked in that order.
    /// </summary>
    private void NextAreaButton()
    {
        PlayerActionArea currentArea = Map.CurrentArea;
        StoryActionArea storyArea = currentArea as StoryActionArea;
        PartyActionArea partyArea = currentArea as PartyActionArea;


        bool completeArea = (storyArea != null && (storyArea.AreaDone || storyArea.canAutoForward)) || storyArea == null;

        if (completeArea)
        {
            if (currentArea != null && !currentArea.IsBusy)
            {
                if (map == null || !map.IsTeleporting)
                {
                    PlayerTransitionArea transitionArea = currentArea as PlayerTransitionArea;

                    FarmPlayer player = GetPlayer();

                    // A backward transition is reversed in place rather than leaving the area. The
                    // method returns even if the rail state is missing.
                    if (transitionArea != null
                        && transitionArea.IsInTransition
                        && player != null
                        && !transitionArea.IsTransitionForward)
                    {
                        FarmPlayerRail railState = player.GetState<FarmPlayerRail>();
                        if (railState != null)
                        {
                            railState.MoveForward = true;
                            transitionArea.IsTransitionForward = true;
                        }

                        return;
                    }

                    bool hideImmediately;


                    // Transitions and auto-forwarding story areas hide the controls immediately.
                    hideImmediately = transitionArea != null || (storyArea != null && storyArea.canAutoForward);

                    currentArea.EnterNextArea(hideImmediately);
                }
            }
        }
        else if (partyArea != null && partyArea.CanTransitionAway)
        {
            partyArea.EnterNextArea(true);
        }
        else if (continueButton)
        {
            WordPromptStoryAction currentWordPrompt = WordPromptStoryAction.ActiveWordPrompt;
            // continueButton is cleared only when the prompt allows completion, so a blocked press
            // leaves continue mode on.
            if (currentWordPrompt != null && currentWordPrompt.AllowCompletion)
            {
                currentWordPrompt.CatchAllLetters();
                continueButton = false;
            }
        }
        else if (extraContinueCount > 0)
        {
            // Every skipQueuing condition completes on one press, but only the first of the rest
            // does. For [A(skip), B, C], A and B complete and C waits for the next press.
            ContinueStoryCondition[] continueConditions = StoryCondition.GetActiveAndReadyConditions<ContinueStoryCondition>();

            if (continueConditions.Length > 0)
            {
                List<ContinueStoryCondition> validConditions = new List<ContinueStoryCondition>();
                for (int i = 0; i < continueConditions.Length; i++)
                {
                    if (continueConditions[i].skipQueuing)
                    {
                        continueConditions[i].SetAsDone();
                    }
                    else
                    {
                        validConditions.Add(continueConditions[i]);
                    }
                }

                if (validConditions.Count > 0)
                {
                    validConditions[0].SetAsDone();
                }
            }
            else
            {
                Debug.LogWarning("Something went extremely wrong. No continue story conditions found active and ready, but were still registered.", this);
            }
        }
    }

    /// <summary>
    /// Mirrors NextAreaButton. A forward transition is reversed in place, and otherwise transition
    /// areas force the move back.
    /// </summary>
    private void PreviousAreaButton()
    {
        PlayerActionArea currentArea = Map.CurrentArea;
        if (currentArea != null && !currentArea.IsBusy)
        {
            if (map == null || !map.IsTeleporting)
            {
                PlayerTransitionArea transitionArea = currentArea as PlayerTransitionArea;
                FarmPlayer player = GetPlayer();

                if (transitionArea != null
                    && transitionArea.IsInTransition
                    && player != null
                    && transitionArea.IsTransitionForward)
                {
                    FarmPlayerRail railState = player.GetState<FarmPlayerRail>();
                    if (railState != null)
                    {
                        railState.MoveForward = false;
                        transitionArea.IsTransitionForward = false;
                    }
                    return;
                }

                bool shouldForce = transitionArea != null;

                currentArea.EnterPreviousArea(shouldForce);
            }
        }
    }

    /// <summary>
    /// Teleports to the current story area's own ID. It looks the map up fresh instead of using the
    /// cached field.
    /// </summary>
    private void ResetStoryButton()
    {
        StoryActionArea storyArea = Map.CurrentArea as StoryActionArea;
        if (storyArea != null)
        {
            Map map = GlobalFarmManagers.instance.map;
            if (map != null)
            {
                map.TeleportID(storyArea.areaID.ID, true, false, true, null);
            }
        }
    }

    /// <summary>
    /// Starting uses the same routing as pressing the right arrow.
    /// </summary>
    private void StartGameButton()
    {
        NextAreaButton();
    }
}
