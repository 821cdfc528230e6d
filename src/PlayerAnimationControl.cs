using UnityEngine;

/// <summary>
/// Drives a character model's animator for the player: idle, walk and run (bools "walk" and
/// "run"), slide, sit and fly (bools "slide", "sit", "fly") and emotes (a trigger named after the
/// emote in lower case, bool "emoteLoop", trigger "cancelEmote").
/// </summary>
public class PlayerAnimationControl : MonoBehaviour
{
	private const float RunningSpeedTreshold = 1.8f;
	private const float SpeedReturnThreshold = 0.1f;
	private const float KeepSpeedTime = 0.1f;
	private const float MinMovementSpeed = 0.25f;
	private const float MinRunScale = 0.65f;
	private const float MaxRunScale = 1.5f;

	private const string WalkParamName = "walk";
	private const string RunParamName = "run";
	private const string SlideParamName = "slide";
	private const string SitParamName = "sit";
	private const string FlyParamName = "fly";
	private const string EmoteLoopParamName = "emoteLoop";
	private const string CancelEmoteParamName = "cancelEmote";

	/// <summary>
	/// When not set, the first Animator on this object or its children is used.
	/// </summary>
	public Animator animator;

	private AnimationSettings animSettings;
	private bool moveIsRunning;
	private float keptRunTime;
	private float keptWalkTime;
	private float scale = 1f;
	private string emoteTrigger;

	/// <summary>
	/// True while the run animation is chosen over the walk.
	/// </summary>
	public bool running
	{
		get { return moveIsRunning; }
	}

	public bool sitting { get; private set; }

	/// <summary>
	/// True while sliding with smoke, so landings start the sliding particles and sound.
	/// </summary>
	public bool slidingSmoke { get; private set; }

	/// <summary>
	/// Playback speed of the animator.
	/// </summary>
	public float animationScale
	{
		get { return scale; }
		set
		{
			scale = value;
			if (Anim != null)
			{
				Anim.speed = value;
			}
		}
	}

	private Animator Anim
	{
		get
		{
			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
			}
			return animator;
		}
	}

	public void Idle()
	{
		moveIsRunning = false;
		keptRunTime = 0f;
		keptWalkTime = 0f;
		SetMoveBools(false, false);
		animationScale = 1f;
	}

	public void Walk()
	{
		moveIsRunning = false;
		SetMoveBools(true, false);
	}

	public void Run()
	{
		moveIsRunning = true;
		SetMoveBools(false, true);
	}

	/// <summary>
	/// Starts the walk/run choice of Moving as running or walking, as if the speed had already
	/// been there.
	/// </summary>
	public void SetMoveIsRunning(bool isRunning)
	{
		moveIsRunning = isRunning;
		keptRunTime = 0f;
		keptWalkTime = 0f;
	}

	/// <summary>
	/// Picks idle, walk or run by speed (units per second). The switch point sits 0.1 away from the
	/// current choice (run down to 1.7, walk up to 1.9) and must be passed for more than 0.1 s
	/// before the choice flips; under 0.25 the character idles.
	/// </summary>
	public void Moving(float speed, float dt)
	{
		if (speed <= MinMovementSpeed)
		{
			Idle();
			return;
		}

		float limitTo = moveIsRunning ? RunningSpeedTreshold - SpeedReturnThreshold : RunningSpeedTreshold + SpeedReturnThreshold;
		if (speed >= limitTo)
		{
			if (!moveIsRunning)
			{
				keptRunTime += dt;
				if (keptRunTime > KeepSpeedTime)
				{
					moveIsRunning = true;
				}
			}
			else
			{
				keptRunTime = 0f;
			}

			keptWalkTime -= dt;
			if (keptWalkTime < 0f)
			{
				keptWalkTime = 0f;
			}
		}
		else
		{
			if (moveIsRunning)
			{
				keptWalkTime += dt;
				if (keptWalkTime > KeepSpeedTime)
				{
					moveIsRunning = false;
				}
			}
			else
			{
				keptWalkTime = 0f;
			}

			keptRunTime -= dt;
			if (keptRunTime < 0f)
			{
				keptRunTime = 0f;
			}
		}

		SetMoveBools(!moveIsRunning, moveIsRunning);
		UpdateAnimScaleBySpeed(speed);
	}

	/// <summary>
	/// Scales playback to the speed against the base velocities in AnimationSettings ("walk",
	/// "run"; 1 when not set). Running is clamped to 0.65 to 1.5 times.
	/// </summary>
	public void UpdateAnimScaleBySpeed(float speed)
	{
		if (animSettings == null)
		{
			animSettings = GetComponentInChildren<AnimationSettings>();
		}

		float baseVelocity = 1f;
		string paramName = moveIsRunning ? RunParamName : WalkParamName;
		if (animSettings == null || !animSettings.GetBaseAnimationVelocity(paramName, out baseVelocity))
		{
			baseVelocity = 1f;
		}

		float scaleToSpeed = speed / baseVelocity;
		if (moveIsRunning)
		{
			scaleToSpeed = Mathf.Clamp(scaleToSpeed, MinRunScale, MaxRunScale);
		}
		animationScale = scaleToSpeed;
	}

	public void Slide(bool smoke)
	{
		slidingSmoke = smoke;
		SetBool(SlideParamName, true);
	}

	public void StopSlide()
	{
		slidingSmoke = false;
		SetBool(SlideParamName, false);
	}

	public void Sit()
	{
		sitting = true;
		SetBool(SitParamName, true);
	}

	public void StopSitting()
	{
		sitting = false;
		SetBool(SitParamName, false);
	}

	public void Fly()
	{
		SetBool(FlyParamName, true);
	}

	public void StopFlying()
	{
		SetBool(FlyParamName, false);
	}

	/// <summary>
	/// Plays the emote once, or over and over with loop until CancelEmote.
	/// </summary>
	public void PerformEmote(EmoteIDs emote, bool loop = false)
	{
		if (Anim == null)
		{
			return;
		}

		if (emoteTrigger != null)
		{
			Anim.ResetTrigger(emoteTrigger);
		}
		emoteTrigger = emote.ToString().ToLower();
		Anim.SetBool(EmoteLoopParamName, loop);
		Anim.SetTrigger(emoteTrigger);
	}

	/// <summary>
	/// Stops a looping emote, and drops an emote that has not started yet.
	/// </summary>
	public void CancelEmote()
	{
		if (Anim == null)
		{
			return;
		}

		if (emoteTrigger != null)
		{
			Anim.ResetTrigger(emoteTrigger);
			emoteTrigger = null;
		}
		Anim.SetBool(EmoteLoopParamName, false);
		Anim.SetTrigger(CancelEmoteParamName);
	}

	private void SetMoveBools(bool walk, bool run)
	{
		SetBool(WalkParamName, walk);
		SetBool(RunParamName, run);
	}

	private void SetBool(string paramName, bool value)
	{
		if (Anim != null)
		{
			Anim.SetBool(paramName, value);
		}
	}
}
