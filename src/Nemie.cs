using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// The letter creature. It appears (growing in, or thrown in by SetFalling), walks its start path
/// and then wanders. A tap or a scan of its letter makes it react: when the running word prompt may
/// be completed and still needs its letter, it is caught, flies to the letter's slot in the word
/// prompt and fills it; otherwise it starts a special interaction or bounces.
/// </summary>
public class Nemie : MonoBehaviour
{
	[Serializable]
	public class Settings
	{
		public float maxSpeed = 1.5f;
		public float acceleration = 2.0f;
	}

	/// <summary>
	/// From when a Nemie may be caught: once it has grown in, or once it has walked its start path.
	/// nemieReadyDelay is added in both cases.
	/// </summary>
	public enum ReadyCondition
	{
		AfterSpawn,
		AfterStartPath
	}

	private enum Phase
	{
		Falling,
		Spawning,
		StartPath,
		Roaming,
		Bouncing,
		Caught
	}

	private const float BounceSpeed = 4.0f;
	private const float TurnSpeed = 360.0f;
	private const float WanderRadius = 3.0f;
	private const float ArriveDistance = 0.3f;
	private const float MaxWanderTime = 8.0f;
	private const float GroundProbeHeight = 5.0f;
	// Time to fly from where it was caught, or from the screen centre, into the letter slot.
	private const float CatchFlyTime = 1.0f;
	// Distances in front of the main camera of the screen centre and of the letter slots.
	private const float CenterDistance = 3.0f;
	private const float SlotDistance = 2.0f;
	// Kept a moment after snapping into the slot so its effects can play.
	private const float SnappedLifetime = 0.5f;
	private const string OverlayLayerName = "Overlay";
	private const string WalkOnGroundParam = "WalkOnGround";

	/// <summary>
	/// Every enabled Nemie, in the order they were enabled.
	/// </summary>
	private static List<Nemie> activeNemies = new List<Nemie>();

	public string nemieCharacter = "A";
	public string[] defines = new string[0];
	public Settings settings = new Settings();
	public ReadyCondition nemieReadyCondition = ReadyCondition.AfterSpawn;
	public float nemieReadyDelay = 0.0f;
	public float nemieSpawnSoundDelay = 0.0f;
	// Seconds to grow in.
	public float spawnTime = 1.0f;
	public PathConnector startPath;

	public bool randomMovement = true;
	public bool randomMoveInCameraView = false;
	public bool randomMoveOnGround = false;
	public SphereCollider[] randomMovementSpheres;

	/// <summary>
	/// Catches the Nemie for letter completeAfterStartIndex as soon as it has grown in and walked
	/// its start path, first showing it simulateCenterTime seconds in the middle of the screen.
	/// </summary>
	public bool completeAfterStart = false;
	public int completeAfterStartIndex = 0;
	public float simulateCenterTime = 0.0f;

	/// <summary>
	/// Set while something else moves the Nemie (the despawn jet); it then stops its own behaviour
	/// and ignores interaction.
	/// </summary>
	public bool forceBusy = false;

	public int StageIndex { get; set; }
	public PlayerActionArea ParentArea { get; set; }

	private Phase phase = Phase.Spawning;
	private bool started = false;
	private Rigidbody body;
	private Collider[] colliders = new Collider[0];
	private NemieSoundController sound;
	private NemieParticleController particles;
	private NemieOffset offset;
	private NemieSpecialInteraction specialInteraction;
	private Animator animator;
	private bool offsetInitialized = false;
	private bool wasDragged = false;

	private Vector3 baseScale = Vector3.one;
	private float aliveTime = 0.0f;
	private bool spawnSoundPlayed = false;
	private bool spawnDone = false;
	private bool startDone = false;
	private float readyTime = 0.0f;

	private float fallTime = 0.0f;
	private Vector3 fallVelocity;
	private Vector3 fallAngularVelocity;

	private Track path;
	private NemiePath nemiePath;
	private float pathS = 0.0f;
	private float pathDelay = 0.0f;
	private float pathSpeed = 0.0f;

	private Vector3 velocity = Vector3.zero;
	private Vector3 wanderOrigin;
	private Vector3 wanderTarget;
	private float wanderTimer = 0.0f;
	private float idleTimer = 0.0f;

	private float bounceBaseHeight = 0.0f;
	private float bounceHoldTimer = 0.0f;
	private bool bounceReturning = false;

	private int caughtIndex = -1;
	private StoryActionArea.StageWord caughtWord;
	private bool flyingToSlot = false;
	private Vector3 legStart;
	private float legTime = 0.0f;
	private float legDuration = 0.0f;

	public bool IsReady
	{
		get
		{
			return caughtIndex < 0 && !forceBusy && spawnDone
				&& (nemieReadyCondition == ReadyCondition.AfterSpawn || startDone)
				&& readyTime >= nemieReadyDelay;
		}
	}

	public bool IsBusy
	{
		get { return forceBusy || caughtIndex >= 0 || phase == Phase.Bouncing || phase == Phase.Falling; }
	}

	/// <summary>
	/// True while it bounces up after a tap and falls back.
	/// </summary>
	public bool IsBouncing
	{
		get { return phase == Phase.Bouncing; }
	}

	/// <summary>
	/// Simulated rigidbody with its colliders on; off, it is moved by this script only and its
	/// colliders are off.
	/// </summary>
	public bool PhysicsActive
	{
		get { return body != null && !body.isKinematic; }
		set
		{
			if (body != null)
			{
				body.isKinematic = !value;
			}
			for (int i = 0; i < colliders.Length; i++)
			{
				colliders[i].enabled = value;
			}
		}
	}

	/// <summary>
	/// Switches only the simulation; collisions are left as they are.
	/// </summary>
	public bool PhysicsActiveNoCollision
	{
		get { return body != null && !body.isKinematic; }
		set
		{
			if (body != null)
			{
				body.isKinematic = !value;
			}
		}
	}

	private char Letter
	{
		get { return string.IsNullOrEmpty(nemieCharacter) ? '\0' : nemieCharacter[0]; }
	}

	#region Lookups
	/// <summary>
	/// Prefers a Nemie that is not caught yet; returns a caught one only when no other has the
	/// letter.
	/// </summary>
	public static Nemie GetNemie(char letter, bool ignoreCase, Nemie exclude = null)
	{
		Nemie caught = null;
		for (int i = 0; i < activeNemies.Count; i++)
		{
			Nemie nemie = activeNemies[i];
			if (nemie == exclude || !nemie.IsLetter(letter, ignoreCase))
				continue;

			if (nemie.caughtIndex < 0)
				return nemie;

			if (caught == null)
				caught = nemie;
		}

		return caught;
	}

	/// <summary>
	/// Fills result with the Nemies, not caught, whose letter is one of letters.
	/// </summary>
	public static void GetNemies(List<Nemie> result, string letters, bool ignoreCase, bool onlyReady, Nemie exclude)
	{
		result.Clear();
		if (string.IsNullOrEmpty(letters))
			return;

		for (int i = 0; i < activeNemies.Count; i++)
		{
			Nemie nemie = activeNemies[i];
			if (nemie == exclude || nemie.caughtIndex >= 0 || (onlyReady && !nemie.IsReady))
				continue;

			for (int j = 0; j < letters.Length; j++)
			{
				if (nemie.IsLetter(letters[j], ignoreCase))
				{
					result.Add(nemie);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Fills result with one Nemie per letter from word.Progress on (null for a completed letter or
	/// a letter without one); a letter that appears twice needs two Nemies. notFoundIndex is the
	/// first letter without a Nemie, or -1.
	/// </summary>
	public static bool HasAllNemies(List<Nemie> result, StoryActionArea.StageWord word, out int notFoundIndex)
	{
		result.Clear();
		notFoundIndex = -1;

		for (int i = word.Progress; i < word.Letters.Length; i++)
		{
			Nemie nemie = null;
			if (!word.IsLetterCompleted(i))
			{
				nemie = FindNemieForLetter(word, i, result);
				if (nemie == null && notFoundIndex < 0)
					notFoundIndex = i;
			}
			result.Add(nemie);
		}

		return notFoundIndex < 0;
	}

	public static void GetAllNemies(List<Nemie> result, StoryActionArea.StageWord word)
	{
		int notFoundIndex;
		HasAllNemies(result, word, out notFoundIndex);
	}

	/// <summary>
	/// A Nemie caught for this letter is the one; otherwise the first free Nemie with the letter
	/// that is not in taken.
	/// </summary>
	private static Nemie FindNemieForLetter(StoryActionArea.StageWord word, int index, List<Nemie> taken)
	{
		char letter = word.Letters[index];
		Nemie free = null;
		for (int i = 0; i < activeNemies.Count; i++)
		{
			Nemie nemie = activeNemies[i];
			if (!nemie.IsLetter(letter, true))
				continue;

			if (nemie.caughtIndex >= 0)
			{
				if (nemie.caughtWord == word && nemie.caughtIndex == index)
					return nemie;
			}
			else if (free == null && !taken.Contains(nemie))
			{
				free = nemie;
			}
		}

		return free;
	}

	private static bool IsLetterClaimed(StoryActionArea.StageWord word, int index, Nemie except)
	{
		for (int i = 0; i < activeNemies.Count; i++)
		{
			Nemie nemie = activeNemies[i];
			if (nemie != except && nemie.caughtIndex == index && nemie.caughtWord == word)
				return true;
		}

		return false;
	}

	private bool IsLetter(char letter, bool ignoreCase)
	{
		if (string.IsNullOrEmpty(nemieCharacter))
			return false;

		if (ignoreCase)
			return char.ToUpperInvariant(nemieCharacter[0]) == char.ToUpperInvariant(letter);

		return nemieCharacter[0] == letter;
	}

	public bool HasDefine(string define)
	{
		return defines != null && Array.IndexOf(defines, define) >= 0;
	}
	#endregion

	void Awake()
	{
		body = GetComponent<Rigidbody>();
		colliders = GetComponents<Collider>();
	}

	void OnEnable()
	{
		if (!activeNemies.Contains(this))
			activeNemies.Add(this);
	}

	void OnDisable()
	{
		activeNemies.Remove(this);
	}

	void Start()
	{
		sound = GetComponentInChildren<NemieSoundController>();
		particles = GetComponentInChildren<NemieParticleController>();
		offset = GetComponent<NemieOffset>();
		specialInteraction = GetComponentInChildren<NemieSpecialInteraction>();
		animator = GetComponentInChildren<Animator>();
		baseScale = transform.localScale;
		started = true;

		if (body != null)
			body.useGravity = false;

		if (startPath != null)
		{
			path = startPath.GetRandomPath();
			nemiePath = path as NemiePath;
			pathDelay = nemiePath != null ? nemiePath.startAfterTime : 0.0f;
		}

		if (fallTime > 0.0f)
		{
			BeginFalling();
		}
		else
		{
			phase = Phase.Spawning;
			PhysicsActiveNoCollision = false;
			transform.localScale = spawnTime > 0.0f ? Vector3.zero : baseScale;
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;
		aliveTime += dt;

		if (!spawnSoundPlayed && aliveTime >= nemieSpawnSoundDelay)
		{
			spawnSoundPlayed = true;
			if (sound != null)
				sound.PlaySpawnSound();
		}

		if (forceBusy)
		{
			if (sound != null)
				sound.OnIdle();
			return;
		}

		switch (phase)
		{
		case Phase.Falling:
			UpdateFalling(dt);
			break;
		case Phase.Spawning:
			UpdateSpawning();
			break;
		case Phase.StartPath:
			UpdateStartPath(dt);
			break;
		case Phase.Roaming:
			UpdateRoaming(dt);
			break;
		case Phase.Bouncing:
			UpdateBouncing(dt);
			break;
		case Phase.Caught:
			UpdateCaught(dt);
			break;
		}

		if (spawnDone && (nemieReadyCondition == ReadyCondition.AfterSpawn || startDone))
			readyTime += dt;

		if (completeAfterStart && startDone)
		{
			completeAfterStart = false;
			SimulateCaught(completeAfterStartIndex);
		}

		UpdateFeedback();
	}

	/// <summary>
	/// Sounds and particles follow whether it is being carried to its slot; the body offset and
	/// the walk animation follow how it moves.
	/// </summary>
	private void UpdateFeedback()
	{
		bool dragged = phase == Phase.Caught;
		if (sound != null)
		{
			if (dragged)
				sound.OnDragged();
			else
				sound.OnIdle();
		}

		if (particles != null && dragged != wasDragged)
		{
			if (dragged)
				particles.OnDragged();
			else
				particles.OnIdle();
		}
		wasDragged = dragged;

		if (offset != null && !offsetInitialized)
		{
			// NemieOffset sets itself up in its Start, so its state is first set here.
			offsetInitialized = true;
			offset.SetState(CurrentOffsetState());
			offset.ForceTranslate();
		}

		if (animator != null)
			animator.SetBool(WalkOnGroundParam, randomMoveOnGround && phase == Phase.Roaming && velocity.sqrMagnitude > 0.01f);
	}

	#region Phases
	private void BeginFalling()
	{
		phase = Phase.Falling;
		transform.localScale = baseScale;
		PhysicsActive = true;
		if (body != null)
		{
			body.useGravity = true;
			body.velocity = fallVelocity;
		}
		velocity = fallVelocity;
		SetOffsetState(NemieState.Tossed);
	}

	private void UpdateFalling(float dt)
	{
		if (!PhysicsActive)
		{
			velocity += Physics.gravity * dt;
			transform.position += velocity * dt;
		}
		// Angular velocity in radians per second around world axes.
		transform.rotation = Quaternion.Euler(fallAngularVelocity * (Mathf.Rad2Deg * dt)) * transform.rotation;

		fallTime -= dt;
		if (fallTime <= 0.0f)
		{
			fallTime = 0.0f;
			velocity = Vector3.zero;
			if (body != null)
			{
				body.useGravity = false;
				body.velocity = Vector3.zero;
			}
			transform.rotation = Quaternion.Euler(0.0f, transform.rotation.eulerAngles.y, 0.0f);
			SetOffsetStateIfState(MoveState(), NemieState.Tossed);

			spawnDone = true;
			BeginStart();
		}
	}

	private void UpdateSpawning()
	{
		float t = spawnTime > 0.0f ? Mathf.Clamp01(aliveTime / spawnTime) : 1.0f;
		transform.localScale = baseScale * t;
		if (t >= 1.0f)
		{
			spawnDone = true;
			BeginStart();
		}
	}

	private void BeginStart()
	{
		if (path != null && path.path != null && path.path.Length > 0)
		{
			phase = Phase.StartPath;
			pathS = 0.0f;
			pathSpeed = 0.0f;
			PhysicsActiveNoCollision = false;
			SetOffsetState(MoveState());
		}
		else
		{
			FinishStart();
		}
	}

	/// <summary>
	/// Walks the start path at up to maxSpeed world units per second.
	/// </summary>
	private void UpdateStartPath(float dt)
	{
		if (pathDelay > 0.0f)
		{
			pathDelay -= dt;
			return;
		}

		float length = path.splinePathLength;
		pathSpeed = Mathf.MoveTowards(pathSpeed, settings.maxSpeed, settings.acceleration * dt);

		// Path positions are indexed by node, so the world length of the current node span
		// converts the speed.
		Vector3 here = path.GetWorldPositionAtIndex(pathS);
		float next = Mathf.Min(pathS + 1.0f, length);
		float span = next - pathS;
		float unitsPerIndex = span > 0.0f ? (path.GetWorldPositionAtIndex(next) - here).magnitude / span : 0.0f;
		pathS = unitsPerIndex > 0.0001f ? Mathf.Min(pathS + pathSpeed * dt / unitsPerIndex, length) : length;

		Vector3 position = path.GetWorldPositionAtIndex(pathS);
		Face(position - transform.position, dt);
		transform.position = position;

		if (pathS >= length)
			FinishStart();
	}

	private void FinishStart()
	{
		startDone = true;
		BeginRoaming();
	}

	private void BeginRoaming()
	{
		phase = Phase.Roaming;
		SetOffsetState(MoveState());
		PhysicsActive = true;
		velocity = Vector3.zero;
		wanderOrigin = transform.position;
		idleTimer = Random.Range(0.5f, 2.0f);
		PickWanderTarget();
	}

	private void UpdateRoaming(float dt)
	{
		Vector3 desired = Vector3.zero;
		if (randomMovement)
		{
			if (idleTimer > 0.0f)
			{
				idleTimer -= dt;
			}
			else
			{
				Vector3 toTarget = wanderTarget - transform.position;
				if (randomMoveOnGround)
					toTarget.y = 0.0f;

				wanderTimer += dt;
				if (toTarget.magnitude < ArriveDistance || wanderTimer > MaxWanderTime)
				{
					idleTimer = Random.Range(0.5f, 2.0f);
					PickWanderTarget();
				}
				else
				{
					desired = toTarget.normalized * settings.maxSpeed;
				}
			}
		}

		velocity = Vector3.MoveTowards(velocity, desired, settings.acceleration * dt);
		Face(velocity, dt);
		Move(dt);

		if (randomMoveOnGround && velocity.sqrMagnitude > 0.0f)
			transform.position = SnapToGround(transform.position);
	}

	private void Bounce()
	{
		phase = Phase.Bouncing;
		bounceBaseHeight = transform.position.y;
		bounceHoldTimer = 0.0f;
		bounceReturning = false;
		velocity = new Vector3(0.0f, BounceSpeed, 0.0f);
		SetOffsetState(NemieState.Tossed);
	}

	/// <summary>
	/// Up and back down under gravity; after NemieResetBouncing it holds still, then goes straight
	/// down at maxSpeed.
	/// </summary>
	private void UpdateBouncing(float dt)
	{
		if (bounceHoldTimer > 0.0f)
		{
			bounceHoldTimer -= dt;
			velocity = Vector3.zero;
			if (bounceHoldTimer <= 0.0f)
				bounceReturning = true;
		}
		else if (bounceReturning)
		{
			velocity = Vector3.down * settings.maxSpeed;
		}
		else
		{
			velocity += Physics.gravity * dt;
		}

		Move(dt);

		if (velocity.y < 0.0f && transform.position.y <= bounceBaseHeight)
		{
			Vector3 position = transform.position;
			position.y = bounceBaseHeight;
			transform.position = position;
			velocity = Vector3.zero;
			bounceReturning = false;
			SetOffsetStateIfState(MoveState(), NemieState.Tossed);
			phase = Phase.Roaming;
			idleTimer = Random.Range(0.5f, 2.0f);
		}
	}

	private void Catch(int letterIndex, float centerTime)
	{
		caughtIndex = letterIndex;
		caughtWord = WordPromptStoryAction.ActiveWord;
		completeAfterStart = false;
		phase = Phase.Caught;
		PhysicsActive = false;
		velocity = Vector3.zero;
		transform.localScale = baseScale;
		legStart = transform.position;
		legTime = 0.0f;
		flyingToSlot = centerTime <= 0.0f;
		legDuration = flyingToSlot ? CatchFlyTime : centerTime;
		SetOffsetState(NemieState.Dragged);
	}

	/// <summary>
	/// First to the screen centre when a centre time was given, then into the slot while
	/// shrinking away.
	/// </summary>
	private void UpdateCaught(float dt)
	{
		legTime += dt;
		float t = legDuration > 0.0f ? Mathf.Clamp01(legTime / legDuration) : 1.0f;
		float smooth = t * t * (3.0f - 2.0f * t);

		Vector3 target = flyingToSlot ? GetSlotPoint() : GetCenterPoint();
		transform.position = Vector3.Lerp(legStart, target, smooth);
		if (flyingToSlot)
			transform.localScale = Vector3.Lerp(baseScale, Vector3.zero, smooth);

		if (t >= 1.0f)
		{
			if (flyingToSlot)
			{
				CompleteLetter();
			}
			else
			{
				flyingToSlot = true;
				legStart = transform.position;
				legTime = 0.0f;
				legDuration = CatchFlyTime;
			}
		}
	}

	/// <summary>
	/// Fills the slot when the word it was caught for is still shown, tells the waiting Nemie
	/// conditions, and goes away.
	/// </summary>
	private void CompleteLetter()
	{
		char letter = Letter;
		if (caughtWord != null && caughtWord == WordPromptStoryAction.ActiveWord && caughtWord.GuessLetter(letter, caughtIndex))
		{
			if (WordPromptController.instance != null)
				WordPromptController.instance.SetLetterComplete(caughtIndex);
		}

		NemieStoryCondition[] conditions = StoryCondition.GetActiveAreaConditions<NemieStoryCondition>();
		for (int i = 0; i < conditions.Length; i++)
		{
			conditions[i].Activate(letter);
		}

		if (sound != null)
			sound.OnNemieSnapped();
		if (particles != null)
			particles.OnNemieSnapped();

		// Disabling takes it out of every lookup at once.
		enabled = false;
		Destroy(gameObject, SnappedLifetime);
	}
	#endregion

	#region Interaction
	/// <summary>
	/// A tap (scanned false) or a scan of its letter (scanned true).
	/// </summary>
	public void DoInteract(bool scanned)
	{
		if (forceBusy || caughtIndex >= 0 || !started)
			return;

		if (scanned)
		{
			if (sound != null)
				sound.OnNFCScanned();
			if (particles != null)
				particles.OnNFCScanned();
		}
		else if (sound != null)
		{
			sound.OnTapped();
		}

		if (IsReady && TryCatch())
			return;

		if (phase != Phase.Roaming)
			return;

		if (specialInteraction != null && specialInteraction.OnInteraction())
			return;

		Bounce();
	}

	/// <summary>
	/// Catches it for the first free letter of the active word that it matches, once the word
	/// prompt allows completing letters.
	/// </summary>
	private bool TryCatch()
	{
		WordPromptStoryAction prompt = WordPromptStoryAction.ActiveWordPrompt;
		if (prompt == null || !prompt.AllowCompletion || prompt.Word == null)
			return false;

		StoryActionArea.StageWord word = prompt.Word;
		for (int i = 0; i < word.Letters.Length; i++)
		{
			if (!word.IsLetterCompleted(i) && IsLetter(word.Letters[i], true) && !IsLetterClaimed(word, i, this))
			{
				Catch(i, 0.0f);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Caught without a tap, for the letter at letterIndex of the active word; ignored when another
	/// Nemie already goes to that letter.
	/// </summary>
	public void SimulateCaught(int letterIndex)
	{
		if (forceBusy || caughtIndex >= 0 || !started)
			return;

		StoryActionArea.StageWord word = WordPromptStoryAction.ActiveWord;
		if (word != null && IsLetterClaimed(word, letterIndex, this))
			return;

		Catch(letterIndex, simulateCenterTime);
	}

	/// <summary>
	/// Thrown in: simulated for time seconds from the given velocities before it starts.
	/// </summary>
	public void SetFalling(float time, Vector3 velocity, Vector3 angularVelocity)
	{
		fallTime = time;
		fallVelocity = velocity;
		fallAngularVelocity = angularVelocity;

		if (started && time > 0.0f && caughtIndex < 0)
			BeginFalling();
	}

	/// <summary>
	/// Stops a bounce for returnInSecs, after which it goes back down to where the bounce began.
	/// </summary>
	public void NemieResetBouncing(float returnInSecs)
	{
		if (phase != Phase.Bouncing)
			return;

		velocity = Vector3.zero;
		bounceHoldTimer = returnInSecs;
		bounceReturning = returnInSecs <= 0.0f;
	}

	/// <summary>
	/// Sent by the tap controls.
	/// </summary>
	void OnTouch(TouchEvent ev)
	{
		if (ev != null && ev.tap)
			DoInteract(false);
	}

	void OnCollisionEnter(Collision collision)
	{
		PlayerSounds playerSounds = collision.gameObject.GetComponent<PlayerSounds>();
		if (playerSounds != null)
			playerSounds.OnNemieCollision(this, collision.relativeVelocity);
	}
	#endregion

	#region Movement helpers
	/// <summary>
	/// A point in front of the main camera, minDist to maxDist away and well inside the view; on
	/// the ground for Nemies that walk.
	/// </summary>
	public Vector3 GetRandomPositionInsideCameraView(float minDist, float maxDist)
	{
		Camera cam = Camera.main;
		if (cam == null)
			return transform.position;

		Vector3 screenPoint = new Vector3(
			Random.Range(0.2f, 0.8f) * Screen.width,
			Random.Range(0.2f, 0.6f) * Screen.height,
			Random.Range(minDist, maxDist));
		Vector3 point = cam.ScreenToWorldPoint(screenPoint);

		if (randomMoveOnGround)
			point = SnapToGround(point);

		return point;
	}

	private void PickWanderTarget()
	{
		wanderTimer = 0.0f;

		List<SphereCollider> spheres = new List<SphereCollider>();
		if (randomMovementSpheres != null)
		{
			for (int i = 0; i < randomMovementSpheres.Length; i++)
			{
				if (randomMovementSpheres[i] != null)
					spheres.Add(randomMovementSpheres[i]);
			}
		}

		Vector3 target;
		if (spheres.Count > 0)
		{
			// A few tries for a point that is also in view when that is asked for.
			target = RandomPointInSphere(spheres[Random.Range(0, spheres.Count)]);
			for (int i = 0; i < 10 && randomMoveInCameraView && !IsInCameraView(target); i++)
			{
				target = RandomPointInSphere(spheres[Random.Range(0, spheres.Count)]);
			}
		}
		else if (randomMoveInCameraView)
		{
			target = GetRandomPositionInsideCameraView(3.0f, 10.0f);
		}
		else
		{
			Vector2 offset2D = Random.insideUnitCircle * WanderRadius;
			target = wanderOrigin + new Vector3(offset2D.x, 0.0f, offset2D.y);
		}

		if (randomMoveOnGround)
			target = SnapToGround(target);

		wanderTarget = target;
	}

	private static Vector3 RandomPointInSphere(SphereCollider sphere)
	{
		Vector2 flat = Random.insideUnitCircle;
		Vector3 local = new Vector3(flat.x, Random.Range(-0.5f, 0.5f), flat.y) * sphere.radius;
		return sphere.transform.TransformPoint(sphere.center + local);
	}

	private static bool IsInCameraView(Vector3 point)
	{
		Camera cam = Camera.main;
		if (cam == null)
			return true;

		Vector3 viewport = cam.WorldToViewportPoint(point);
		return viewport.z > 0.0f && viewport.x >= 0.0f && viewport.x <= 1.0f && viewport.y >= 0.0f && viewport.y <= 1.0f;
	}

	/// <summary>
	/// The ground below or above the point, not counting Nemies; the point itself when there is
	/// none.
	/// </summary>
	private static Vector3 SnapToGround(Vector3 point)
	{
		Ray ray = new Ray(point + Vector3.up * GroundProbeHeight, Vector3.down);
		RaycastHit[] hits = Physics.RaycastAll(ray, GroundProbeHeight * 2.0f, GameSettings.GroundMask);

		bool found = false;
		float closest = float.MaxValue;
		float height = point.y;
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider == null || hits[i].collider.GetComponentInParent<Nemie>() != null)
				continue;

			if (hits[i].distance < closest)
			{
				closest = hits[i].distance;
				height = hits[i].point.y;
				found = true;
			}
		}

		return found ? new Vector3(point.x, height, point.z) : point;
	}

	/// <summary>
	/// Through the rigidbody while it is simulated, else by moving the transform.
	/// </summary>
	private void Move(float dt)
	{
		if (PhysicsActive)
		{
			body.velocity = velocity;
		}
		else
		{
			transform.position += velocity * dt;
		}
	}

	private void Face(Vector3 direction, float dt)
	{
		direction.y = 0.0f;
		if (direction.sqrMagnitude > 0.0001f)
		{
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), TurnSpeed * dt);
		}
	}

	private Vector3 GetCenterPoint()
	{
		Camera cam = Camera.main;
		if (cam == null)
			return transform.position;

		return cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, CenterDistance));
	}

	/// <summary>
	/// The slot is drawn by the overlay camera, so its screen point is taken back into the world a
	/// little in front of the main camera.
	/// </summary>
	private Vector3 GetSlotPoint()
	{
		WordPromptController controller = WordPromptController.instance;
		Transform slot = controller != null ? controller.GetLetterTransform(caughtIndex) : null;
		Camera worldCamera = Camera.main;
		if (slot == null || worldCamera == null)
			return GetCenterPoint();

		GUICamera overlay = GUICamera.Find(OverlayLayerName);
		if (overlay == null || overlay.camera == null)
			return slot.position;

		Vector3 screenPoint = overlay.camera.WorldToScreenPoint(slot.position);
		screenPoint.z = SlotDistance;
		return worldCamera.ScreenToWorldPoint(screenPoint);
	}

	private NemieState MoveState()
	{
		if (phase == Phase.StartPath && nemiePath != null)
		{
			if (nemiePath.moveClimbing)
				return NemieState.Climbing;
			if (nemiePath.moveOnGround)
				return NemieState.Walking;
			return NemieState.Flying;
		}

		return randomMoveOnGround ? NemieState.Walking : NemieState.Flying;
	}

	private NemieState CurrentOffsetState()
	{
		switch (phase)
		{
		case Phase.Falling:
		case Phase.Bouncing:
			return NemieState.Tossed;
		case Phase.Caught:
			return NemieState.Dragged;
		default:
			return MoveState();
		}
	}

	private void SetOffsetState(NemieState state)
	{
		if (offset != null && offsetInitialized)
			offset.SetState(state);
	}

	private void SetOffsetStateIfState(NemieState state, NemieState ifState)
	{
		if (offset != null && offsetInitialized)
			offset.SetStateIfState(state, ifState);
	}
	#endregion
}
