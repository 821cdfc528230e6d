using System;
using UnityEngine;


/// <summary>
/// Keeps picking animations from a list and playing them until every finished condition is met.
/// </summary>
public class RepeatAnimationsStoryAction : StoryAction
{
	[Serializable]
	public class Animation
	{
		public string animParamName;
		public bool animParamIsBool;
		public EmoteIDs animEmote;
		/// <summary>
		/// How long this animation runs before the pause and the next pick.
		/// </summary>
		public float animTime;
	}

	// Public fields
	public StoryCondition[] finishedConditions;
	public bool actorIsPlayer;
	public Animator actorAnimator;
	public GameObject actorObject;
	public float waitBetweenAnimations = 1f;
	public Animation[] animations;

	// State
    private bool hasExecuted;
    private bool isExecuting;
	/// <summary>
	/// -1 means nothing is playing, so there is nothing to abort.
	/// </summary>
	private int currentAnimation = -1;
    private float animTimer;
    private PlayerAnimationControl playerAnim;


	// Public methods

	/// <summary>
	/// Initializes the action. Sets its Animator to be that of the player, if applicable.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
        hasExecuted = false;
        isExecuting = false;

        // If Player, set Animator to player one.
        if (actorIsPlayer)
        {
            PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // The player's object overwrites any actor set in the inspector on every initialize.
            actorObject = characterInfo.characterObject;
			actorAnimator = actorObject.GetComponentInChildren<Animator>();
            playerAnim = actorObject.GetComponentInChildren<PlayerAnimationControl>();
		}

		if (actorAnimator == null && actorObject == null)
		{
			Debug.LogWarning("RepeatAnimationsStoryAction doesn't have an actor set up.", this);
		}

		// Warn if a condition is null
		for (int i = 0; i < finishedConditions.Length; i++)
		{
			if (finishedConditions[i] == null)
			{
				Debug.LogWarning("RepeatAnimationsStoryAction has finished condition set to null at index " + i, this);
			}
		}
	}

	/// <summary>
	/// Starts repeating the animations, looking up the animation components on the actor if needed.
	/// </summary>
	public override void ExecuteAction()
	{
        hasExecuted = true;
        isExecuting = true;
        // Starting the timer at the full wait delays the first animation by waitBetweenAnimations.
        animTimer = waitBetweenAnimations;
		// currentAnimation is passed by ref to Random, which writes back the picked index.
		currentAnimation = -1; //Guarantees a different one in Update

        // Look up the player animation control on the actor if missing.
        if (playerAnim == null && actorObject != null)
        {
            playerAnim = actorObject.GetComponentInChildren<PlayerAnimationControl>();
        }

		if (actorAnimator == null && actorObject != null){
			actorAnimator = actorObject.GetComponentInChildren<Animator>();

			if (actorAnimator == null){
				Debug.LogWarning("RepeatAnimationsStoryAction couldn't find animator on actor object.", this);
			}
		}
	}

	/// <summary>
	/// Turns off animation after time, so that they repeat.
	/// </summary>
	protected void Update()
	{
		if (ActionActive && hasExecuted && isExecuting)
		{
			animTimer -= Time.deltaTime;
			// The previous animation is always cancelled before a new one is chosen, so two never
			// overlap.
			if (animTimer <= 0)
			{
				AbortCurrentAnimation();

				Animation newAnim = animations.Random(ref currentAnimation);
				// Total cycle time. For animTime 2 and wait 1, a new animation is picked every 3
				// s.
				animTimer = newAnim.animTime + waitBetweenAnimations;

				// Emotes take priority when the actor has a PlayerAnimationControl. Otherwise the
				// Animator parameter is used.
				if (playerAnim != null && newAnim.animEmote != EmoteIDs.Undefined)
				{
					// Only the dancing emote loops. Other emotes play once inside their time slot.
					bool loop = newAnim.animEmote == EmoteIDs.Dancing;
					playerAnim.PerformEmote(newAnim.animEmote, loop);
				}
				else if (actorAnimator != null)
				{
					if (newAnim.animParamIsBool)
					{
						// We don't need to turn off trigger, since animator parameters don't disappear
						actorAnimator.SetBool(newAnim.animParamName, true);
					}
					else
					{
						// Sets trigger value. turns to false automatically once picked up by animation controller
						actorAnimator.SetTrigger(newAnim.animParamName); 
					}
				}
			}
		}
	}

	private void AbortCurrentAnimation()
	{
		// A bool parameter is switched back off and a trigger is reset, so a trigger that hasn't
		// been consumed can't fire late.
		if (currentAnimation != -1)
		{
			Animation anim = animations[currentAnimation];
			if (playerAnim != null && anim.animEmote != EmoteIDs.Undefined)
			{
				playerAnim.CancelEmote();
			}
			else if (actorAnimator != null)
			{
				if (anim.animParamIsBool)
				{
					actorAnimator.SetBool(anim.animParamName, false);
				}
				else
				{
					actorAnimator.ResetTrigger(anim.animParamName);
				}
			}
		}
	}

	/// <summary>
	/// Used as a condition to know whether or not the action is done.
	/// Should be called after ExecuteAction().
	/// </summary>
	/// <returns>
	/// True if the action is done and will terminate.
	/// </returns>
	public override bool IsActionDone()
	{
        // Check if we have executed before continuing
        if (hasExecuted)
		{
			// Check if all conditions are met
			bool done = true;
			// Null conditions are skipped. An empty array counts as met, so the action finishes on
			// its first check.
			for (var i = 0; i < finishedConditions.Length; i++)
			{
				if (finishedConditions[i] != null && !finishedConditions[i].IsConditionMet())
				{
					done = false;
					break;
				}
			}
			// Finishing stops the cycle inside this query, so IsActionDone has side effects and
			// must be polled after execution.
			if (done)
			{
				// Stop the repeating animation command
				isExecuting = false;
				AbortCurrentAnimation();
				currentAnimation = -1;
			}

			// Returns whether the animation is done according to our conditions.
			return done;
		}
		return false;
	}

	public override void DeinitializeAction(bool reset = false)
	{
        hasExecuted = false;
        isExecuting = false;
        base.DeinitializeAction(reset);
	}
}
