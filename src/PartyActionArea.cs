/*
 * Runs the party island area: on entry it hands the active player to the walk trail or to free
 * movement, sets a zoo-style camera on the rail, spawns prefabs for newly unlocked rewards,
 * notifies each animal group and raises the music volume. On exit it undoes the HUD, music and
 * movement changes and destroys the letter creatures. Letter and joker-disk scans create or poke
 * one creature per letter, tracked in instantiatedNemies. While a word prompt is running, a
 * matching letter also flags that creature to complete the prompt. Update, only while playerInArea
 * is set, keeps the HUD in step with open menus, hands surplus creatures to the despawn jet and
 * fades the music after a delay. alreadyUnlocked outlives each visit, so ResolveUnlockables spawns
 * only unlocks not seen before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PartyActionArea : PlayerActionArea
{
	#region Parameters
	public override bool IsMajor { get { return true; } }

    //Music
    const string		MusicSoundGroup = "music";
	/// <summary>
	/// When false, the volume change on entry, the delayed fade in Update and the restore on exit
	/// are all skipped; the SetMusic calls still run either way.
	/// </summary>
	public bool			overrideMusicVolume;
	/// <summary>
	/// Target volume and seconds used on entry; musicInterpolateTime is also used when restoring
	/// standardMusicVolume on exit.
	/// </summary>
	public float		musicVolume = 1.0f;
	public float		musicInterpolateTime = 1.0f;

    //The time it takes for the party music to start fading out.
    public float        partyMusicFadeOutDelay = 10.0f;
    //The target volume for the fading out music.
    public float        partyMusicFadeOutVolume = 0.15f;
    //The time the music will take to fade out.
    public float        partyMusicFadeOutInterpolateTime = 30.0f;

    //Allowing the player to go to another zone.
    public bool CanTransitionAway { get { return allowContinueButton; } }
	public bool			allowMapButton = true;
	public bool			allowContinueButton = true;

	//Island animals
	public WalkTrail	walkTrail;
	public WordPromptStoryAction wordPromptAction;
	/// <summary>
	/// Passed to the camera configuration by both InitializeCamera and SetZooCamera.
	/// </summary>
	[SerializeField] float cameraHeight = 1.2f;
	[SerializeField] float cameraDistance = 4.0f;
	/// <summary>
	/// Used only when entering by teleport: the camera is placed at cameraPoint and, if
	/// cameraLookAt is set, turned to face it.
	/// </summary>
	public Transform	cameraPoint;
	public Transform	cameraLookAt;
	/// <summary>
	/// Control nodes handed to the camera in zoo mode.
	/// </summary>
	[SerializeField] Transform[] cameraRail;
	/// <summary>
	/// Set by InitializePlayer; InitializeCamera targets its transform, so it must be set before
	/// that call.
	/// </summary>
	private FarmPlayer currentPlayer;

	//Group stuff(Object)
	public PartyAnimalGroup[] animalGroups;
	public UnlockableReward[] unlockableRewards;
	/// <summary>
	/// Per reward id, how many unlocks have already been spawned; ResolveUnlockables spawns only
	/// the difference from the current unlocked count, so the calls from PrepareArea and
	/// OnEnterArea don't spawn the same reward twice.
	/// </summary>
	private Dictionary<string, int> alreadyUnlocked = new Dictionary<string, int>();
	/// <summary>
	/// Every reward clone made by RewardUnlocked is added here; exit does not destroy them.
	/// </summary>
	private List<GameObject> spawnedRewards = new List<GameObject>();

	//Nemies
	public Transform[] nemieSpawnPoints;
	/// <summary>
	/// Its Idle state gates the removal of surplus creatures in Update, and it is reset on exit.
	/// </summary>
	public NemieDespawnJet nemieJet;   
	public Transform nemieContainerRoot;
	/// <summary>
	/// Where the player is placed when arriving by teleport.
	/// </summary>
	public Transform playerPoint;
	/// <summary>
	/// Handed to each spawned creature as its randomMovementSpheres.
	/// </summary>
	public SphereCollider[] nemieMovementSpheres;

	/// <summary>
	/// Played as 2D clips in the global group when a scan matches or misses the running word
	/// prompt.
	/// </summary>
	[SerializeField] private AudioClip correctNemiePromptSound;
	[SerializeField] private AudioClip incorrectNemiePromptSound;

	/// <summary>
	/// Entries whose first character marks a letter whose creature moves on the ground.
	/// </summary>
	public string[] walkingNemies;
	#endregion

	#region Spawn Animals

	/// <summary>
	/// One kind of reward: its prefab is cloned once per unlock at a random spawn point, and
	/// freeSpawnPoints shrinks as points are used.
	/// </summary>
	[System.Serializable]
	public class UnlockableReward
	{
		public string	id;
		public GameObject	prefab;
		public Transform[]	spawnPoints;
        /// <summary>
        /// If set, clones are parented under this group and, if they carry a PartyIslandAnimal,
        /// added as members; Start also takes spawn points from it when spawnPoints is empty.
        /// </summary>
        public PartyAnimalGroup groupSpawnParent;
		/// <summary>
		/// Built in Start from spawnPoints; each spawned clone removes its point, and nothing in
		/// this class refills the list.
		/// </summary>
		[HideInInspector] public List<Transform> freeSpawnPoints;
	}

	/// <summary>
	/// Resolves spawn points before any unlock is processed: a reward with no spawn points but a
	/// group parent takes every child of the group's SpawnPoints transform, in child order, or of
	/// the group's own transform when SpawnPoints is null.
	/// </summary>
	private void Start()
	{
		//Fill empty spawn points through reference parents
		for (int a = 0; a < unlockableRewards.Length; a++)
		{
			if (unlockableRewards[a].spawnPoints.Length == 0 && unlockableRewards[a].groupSpawnParent != null)
			{
				var spawnPoint = unlockableRewards[a].groupSpawnParent.SpawnPoints;
				var parent = spawnPoint != null ? spawnPoint : unlockableRewards[a].groupSpawnParent.transform;
				int spawnPointCount = parent.childCount;
				unlockableRewards[a].spawnPoints = new Transform[spawnPointCount];
				for (int b = 0; b < spawnPointCount; b++)
				{
					unlockableRewards[a].spawnPoints[b] = parent.GetChild(b);
				}
			}
			// A separate list, so removing used points leaves spawnPoints intact.
			unlockableRewards[a].freeSpawnPoints = new List<Transform>(unlockableRewards[a].spawnPoints);
		}
	}

	/// <summary>
	/// Spawns only unlocks gained since the last call. Example: if 2 of a reward were spawned
	/// earlier and the unlockables now report 5, startIndex is 2, count is 3, RewardUnlocked uses
	/// material indices 2, 3 and 4, and the stored count becomes 5. If the reported count drops,
	/// count is zero or below, nothing spawns and the stored count stays at the higher value.
	/// </summary>
	private void ResolveUnlockables()
	{
		Unlockables unlockables = GlobalFarmManagers.instance.unlockables;
		for (int i = 0; i < unlockableRewards.Length; i++)
		{
			UnlockableReward reward = unlockableRewards[i];
			int startIndex;
			// An id never seen before starts from zero.
			if (!alreadyUnlocked.TryGetValue(reward.id, out startIndex))
			{
				startIndex = 0;
			}
			int unlockedCount = unlockables.GetItemUnlockedCount(reward.id);
			int count = unlockedCount - startIndex;
			if (count > 0)
			{
				RewardUnlocked(reward, startIndex, count);
				alreadyUnlocked[reward.id] = unlockedCount;
			}
		}
	}

	/// <summary>
	/// Clones the prefab count times. Each clone takes a random free spawn point, which is then
	/// removed from the list. startIndex + i picks the material, so each unlock keeps its own
	/// material index across calls.
	/// </summary>
	private void RewardUnlocked(UnlockableReward reward, int startIndex, int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (reward.freeSpawnPoints.Count > 0)
			{
				Transform spawn = Utility.Random<Transform>(reward.freeSpawnPoints);
				reward.freeSpawnPoints.Remove(spawn);
				GameObject clone = Instantiate(reward.prefab, spawn.position, spawn.rotation);
                // Unity object truthiness: a destroyed group counts as missing here.
                if (reward.groupSpawnParent)
                {
                    clone.transform.parent = reward.groupSpawnParent.transform;
                    
                    PartyIslandAnimal islandAnimal = clone.GetComponent<PartyIslandAnimal>();

                    if(islandAnimal != null)
                    {
                        reward.groupSpawnParent.AddGroupMember(islandAnimal);
                    }

                }
                spawnedRewards.Add(clone);
				PartyAnimalMaterials materials = clone.GetComponent<PartyAnimalMaterials>();
				if (materials != null)
				{
					materials.SetMaterial(startIndex + i);
				}
			}
			else
			{
				// No free point left: the clone keeps the prefab's own transform and is not
				// parented to the group or added as a member.
				GameObject clone = Instantiate(reward.prefab);
				spawnedRewards.Add(clone);
				PartyAnimalMaterials materials = clone.GetComponent<PartyAnimalMaterials>();
				if (materials != null)
				{
					materials.SetMaterial(startIndex + i);
				}

				Debug.LogWarning("Reward [" + reward.id + "] was spawned with no spawn points left.", this);
			}
		}
	}
	#endregion

	#region Enter, Exit, Update Area

	/// <summary>
	/// Seconds since the last entry; Update keeps adding to it while the player is away, but
	/// OnEnterArea resets it to zero.
	/// </summary>
	float elapsedTime;
    /// <summary>
    /// Set at the end of OnEnterArea and cleared on exit or a forced leave; Update does its work
    /// only while it is set.
    /// </summary>
    bool playerInArea;

	private void Update()
	{
		elapsedTime += Time.deltaTime;

		if (playerInArea)
		{
            FarmGUIController farmGUI = FarmGUIController.instance;
            MapGUIController map = farmGUI.Map;
            PartyIslandHud partyHud = farmGUI.PartyIslandHud;

            // Checked every frame: the party HUD is hidden while the parent options or the map is
            // open, and its last bar is shown again once both are closed.
            if (farmGUI.Parents.parentOptions.isOpen || map.IsOpen)
            {
                partyHud.HideAll(true);
            }
            else
            {
                partyHud.ShowLastActiveBar();
            }

			//In order to secure everything is being despawned correctly. If theres more then 3 nemies we clear up 3 of them.
			if (instantiatedNemies.Count > 3 && nemieJet.CurrentState == NemieDespawnJet.State.Idle)
			{
				RemoveSpawnedNemies(3);
			}

			//Fades out the music after delay
			if (overrideMusicVolume && elapsedTime > partyMusicFadeOutDelay && !fadedOutMusic)
			{
				SoundGroup.InterpolateSetGroupVolume(MusicSoundGroup, partyMusicFadeOutVolume, partyMusicFadeOutInterpolateTime);
				fadedOutMusic = true;
			}
		}
	}

	/// <summary>
	/// Music group volume read on entry and restored on exit.
	/// </summary>
	float standardMusicVolume;
	bool fadedOutMusic;
	/// <summary>
	/// On teleport the player is moved to playerPoint before the base entry runs. After the base
	/// entry, the camera's smoothing is reset and the camera is placed at cameraPoint.
	/// </summary>
	public override void EnterArea(bool teleported)
	{
        if (teleported)
		{
			var player = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			if (player != null)
			{
				var charObj = player.characterObject;
				var farmPlayer = charObj.GetComponent<FarmPlayer>();
				if (farmPlayer != null && playerPoint != null)
				{
					farmPlayer.transform.position = playerPoint.transform.position;
					farmPlayer.transform.rotation = playerPoint.transform.rotation;
				}
			}
		}

		base.EnterArea(teleported);

		if (teleported)
		{
			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			farmCamera.ResetSmoothingParameters();

			if (cameraPoint != null)
			{
				farmCamera.transform.position = cameraPoint.position;

				if (cameraLookAt != null)
				{
					farmCamera.transform.rotation = Quaternion.LookRotation(cameraLookAt.position - cameraPoint.position);
				}
			}
		}
	}

	/// <summary>
	/// Order matters: InitializePlayer sets currentPlayer, which InitializeCamera targets and
	/// OnPlayerEnter passes to every animal group. ResolveUnlockables runs before the groups are
	/// told, so members added by new unlocks already exist when the groups are notified.
	/// </summary>
	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
		InitializePlayer();
		InitializeCamera();

		ResolveUnlockables();
		OnPlayerEnter();

		fadedOutMusic = false;
		elapsedTime = 0.0f;
		if (overrideMusicVolume)
		{
			// Stores the current unscaled group volume so exit can restore it.
			standardMusicVolume = SoundGroup.GetGroupUnscaledVolume(MusicSoundGroup);
			SoundGroup.InterpolateSetGroupVolume(MusicSoundGroup, musicVolume, musicInterpolateTime);
		}

        GlobalFarmManagers.instance.backgroundMusic.SetMusic("Party");

		// Makes the map button act as a continue button while the player is here; exit sets it
		// back to false.
		FarmGUIController.instance.Map.mapButtonIsContinue = true;
        FarmGUIController.instance.PartyIslandHud.SetHUDState(true);
        FarmGUIController.instance.PartyIslandHud.ShowSpawnBar();
        playerInArea = true;
	}

	/// <summary>
	/// Lets another area spawn pending rewards ahead of entry; alreadyUnlocked keeps the later call
	/// in OnEnterArea from spawning them again.
	/// </summary>
	public override void PrepareArea()
	{
		ResolveUnlockables();
	}

	/// <summary>
	/// Undoes the entry: it releases the player from movement and the trail, restores the HUD, map
	/// button and music, resets the jet, tells the groups, and destroys all creatures. It finishes
	/// in a single step.
	/// </summary>
	protected override IEnumerator OnExitArea(bool toNext)
	{
        if(currentPlayer != null)
        {
            currentPlayer.DisablePlayerControlledMovement();

            if(walkTrail != null)
            {
                walkTrail.DeinitializePlayer(currentPlayer);
            }
        }
		FarmGUIController.instance.Map.mapButtonIsContinue = false;
        FarmGUIController.instance.PartyIslandHud.HideAll(false);
        FarmGUIController.instance.PartyIslandHud.SetHUDState(false);
        if (overrideMusicVolume)
		{
			SoundGroup.InterpolateSetGroupVolume(MusicSoundGroup, standardMusicVolume, musicInterpolateTime);
		}
		GlobalFarmManagers.instance.backgroundMusic.SetMusic("Original");
		nemieJet.ResetJet();
		OnPlayerLeave();
		DestroyInstantiatedNemies();

		playerInArea = false;
		yield break;
	}

	/// <summary>
	/// Clears playerInArea so Update stops touching the HUD, creatures and music, then defers to
	/// the base class.
	/// </summary>
	protected override void OnForceLeaveArea(bool toNext, bool reset)
	{
		playerInArea = false;
		base.OnForceLeaveArea(toNext, reset);
	}
	#endregion

    //Zone to Zone camera functions
    
    public void SetFeedingCamera(Transform target, Transform point)
    {
        // Switches the camera to a single fixed point focusing on target, with zero height and
        // offset; SetZooCamera switches back to the rail.
        FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;

        GameSettings.CameraSetting = GameSettings.CameraMode.SET_POINT;

        FarmCamera.CameraConfiguration cameraConfig = new FarmCamera.CameraConfiguration();
        cameraConfig.CameraHeight = 0;
        cameraConfig.CameraSmoothMovement = true;
        cameraConfig.CameraSmoothRotation = true;
        cameraConfig.CameraRotationSpeed = 35;                                          //Set camera rotation speed
        cameraConfig.CameraMovementTime = 1;
        cameraConfig.CameraTargetHeightOffset = 0;
        farmCamera.OverrideSettings(cameraConfig);

        farmCamera.CameraControlNodes = new Transform[] { point };
        farmCamera.OverrideControlNodes = false;
        farmCamera.SetCameraFocus(target, 3);
    }

    /// <summary>
    /// Same configuration as InitializeCamera, but it clears the focus instead of setting the
    /// camera targets.
    /// </summary>
    public void SetZooCamera()
    {
        FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;

        GameSettings.CameraSetting = GameSettings.CameraMode.ZOO;

        FarmCamera.CameraConfiguration cameraConfig = new FarmCamera.CameraConfiguration();
        cameraConfig.CameraDistance = cameraDistance;
        cameraConfig.CameraHeight = cameraHeight;
        cameraConfig.CameraSmoothMovement = true;
        cameraConfig.CameraSmoothRotation = true;
        cameraConfig.CameraRotationSpeed = 35;                                          //Set camera rotation speed
        cameraConfig.CameraMovementTime = 1;
        farmCamera.OverrideSettings(cameraConfig);

        farmCamera.CameraControlNodes = cameraRail;
        farmCamera.OverrideControlNodes = false;
        farmCamera.SetCameraFocus(null, 3);
    }

    /// <summary>
    /// Zoo mode on cameraRail, with currentPlayer as the single camera target.
    /// </summary>
    private void InitializeCamera()
    {
        FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;

        GameSettings.CameraSetting = GameSettings.CameraMode.ZOO;

        FarmCamera.CameraConfiguration cameraConfig = new FarmCamera.CameraConfiguration();
        cameraConfig.CameraDistance = cameraDistance;
        cameraConfig.CameraHeight = cameraHeight;
        cameraConfig.CameraSmoothMovement = true;
        cameraConfig.CameraSmoothRotation = true;
        cameraConfig.CameraRotationSpeed = 35;                                          //Set camera rotation speed
        cameraConfig.CameraMovementTime = 1;
        farmCamera.OverrideSettings(cameraConfig);

        farmCamera.CameraControlNodes = cameraRail;
        farmCamera.OverrideControlNodes = false;
        farmCamera.Targets = new FarmCamera.CameraTarget[1];
        farmCamera.Targets[0] = new FarmCamera.CameraTarget(currentPlayer.transform, 1.0f);
    }

    /// <summary>
    /// With a walk trail, movement is enabled along it and the trail registers the player; without
    /// one, free movement is enabled. If there is no active character or it has no FarmPlayer,
    /// currentPlayer keeps its previous value.
    /// </summary>
    private void InitializePlayer()
    {
        PlayerManager.SpawnedCharacterInfo player = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (player != null)
        {
            GameObject charObj = player.characterObject;
            FarmPlayer farmPlayer = charObj.GetComponent<FarmPlayer>();
            if (farmPlayer != null)
            {
                currentPlayer = farmPlayer;

                if (walkTrail != null)
                {
                    currentPlayer.EnablePlayerControlledMovement(walkTrail);
                    walkTrail.InitializePlayer(currentPlayer);
                }
                else
                {
                    farmPlayer.EnablePlayerControlledMovement();
                }
            }
        }
    }


    /// <summary>
    /// Picks where to go when leaving. After a plain teleport it goes back to the last area,
    /// skipping it unless that area was done or is a transition. After a prompt teleport it goes
    /// back without skipping. In every other case it goes to the "start" area with skipping left
    /// on. If no area is found, it opens the map instead.
    /// </summary>
    public override void EnterNextArea(bool fastForward)
	{
		Map.Area area = null;
		bool skipArea = true;

		switch (Map.LastAreaLeave)
		{
			//Teleporting Zone
			case Map.LeaveType.Teleport:
				area = Map.LastArea;
				if (Map.LastAreaDone)
				{
					skipArea = false;
				}
				else if (area != null && area.isTransition)
				{
					skipArea = false;
				}
				break;
			//Teleport to Area
			case Map.LeaveType.PromptTeleport:
				area = Map.LastArea;
				skipArea = false;
				break;
			default:
				area = GlobalFarmManagers.instance.map.GetAreaByKey("start");
				break;
		}

		if (area != null)
		{
			GlobalFarmManagers.instance.map.TeleportNoCheck(area, false, skipArea, OnTeleportFinished);
		}
		else
		{
			Debug.LogWarning("Unable to find area to teleport back to. Opening map.", this);
			FarmGUIController.instance.Map.Show();
		}
	}

	/// <summary>
	/// Runs once the teleport completes, to reset the player and camera positions.
	/// </summary>
	private void OnTeleportFinished(PlayerActionArea area)
	{
        GlobalFarmManagers.instance.map.ResetPlayerPos();
        GlobalFarmManagers.instance.map.ResetCameraPos();
	}

	private void OnPlayerEnter()
	{
		for (int i = 0; i < animalGroups.Length; i++)
		{
			animalGroups[i].OnPlayerEnter(currentPlayer);
		}
	}

	private void OnPlayerLeave()
	{
		for (int i = 0; i < animalGroups.Length; i++)
		{
			animalGroups[i].OnPlayerLeave();
		}
	}

	#region Nemies
	/// <summary>
	/// A scan counts as good when a word prompt has started, isn't done and its word contains the
	/// letter. A creature is made, or an existing one for that letter interacts, on a good scan or
	/// when no prompt has started. Once a prompt has started, any scan that isn't good, including
	/// every scan after the prompt is done, only plays the miss sound. Example: on a good scan with
	/// the letter at index 2, the creature is flagged to complete at index 2 and its spawn time is
	/// quartered, e.g. 2.0 to 0.5.
	/// </summary>
	public void LetterScanned(char letter)
	{
		// The lookup compares the upper-cased first character of each creature's letter, so case
		// doesn't matter; destroyed entries are skipped.
		Nemie existingNemie = instantiatedNemies.Find((Nemie e) => { return e != null && char.ToUpper(e.nemieCharacter[0]) == char.ToUpper(letter); });
		int letterIndex = 0;
		bool goodPromptScan = wordPromptAction.ActionWasExecuted && !wordPromptAction.IsActionDone() && wordPromptAction.Word.ContainsLetter(letter, true, out letterIndex);
		bool makeNemie = goodPromptScan || !wordPromptAction.ActionWasExecuted;

		if (makeNemie)
		{
			if (existingNemie != null)
			{
				existingNemie.DoInteract(true);
			}
			else
			{
				// Can return null when a prefab is missing, which the flagging below checks for.
				existingNemie = InstantiateNemie(letter);
			}
		}

		if (goodPromptScan)
		{
			if (correctNemiePromptSound != null)
			{
				GlobalCustomSound.Play2DClip(correctNemiePromptSound, Vector3.zero, 1.0f, "global");
			}
			if (existingNemie != null)
			{
				existingNemie.completeAfterStart = true;
				existingNemie.completeAfterStartIndex = letterIndex;
				existingNemie.simulateCenterTime = 3.0f;
				existingNemie.spawnTime *= 0.25f;
			}
		}
		else if (wordPromptAction.ActionWasExecuted)
		{
			GlobalCustomSound.Play2DClip(incorrectNemiePromptSound, Vector3.zero, 1.0f, "global");
		}
	}

	/// <summary>
	/// During a running prompt the joker acts as a good scan of the word's first letter, at index
	/// 0. Otherwise it fakes activation of every group currently in its hungry state, and if there
	/// is none, leaves through EnterNextArea.
	/// </summary>
	public void JokerDiskScanned()
	{
		if (wordPromptAction.ActionWasExecuted && !wordPromptAction.IsActionDone())
		{
			char letter = wordPromptAction.Word.Letters [0];
			Nemie existingNemie = instantiatedNemies.Find((Nemie e) => { return e != null && char.ToUpper(e.nemieCharacter[0]) == char.ToUpper(letter); });

			if (existingNemie != null)
			{
				existingNemie.DoInteract(true);
			}
			else
			{
				existingNemie = InstantiateNemie(letter);
			}

			if (correctNemiePromptSound != null)
			{
				GlobalCustomSound.Play2DClip(correctNemiePromptSound, Vector3.zero, 1.0f, "global");
			}
			if (existingNemie != null)
			{
				existingNemie.completeAfterStart = true;
				existingNemie.completeAfterStartIndex = 0;
				existingNemie.simulateCenterTime = 3.0f;
				existingNemie.spawnTime *= 0.25f;
			}
		}
		else
		{
			bool activatedHungryState = false;
			for (int i = 0; i < animalGroups.Length; i++)
			{
				if (animalGroups[i] != null && animalGroups [i].IsHungryState())
				{
					PartyGroupHungryState hungry = (PartyGroupHungryState)animalGroups [i].CurrentState;
					if (hungry != null)
					{
						hungry.FakeActivate();
						activatedHungryState = true;
					}
				}
			}

			if (!activatedHungryState) {
				EnterNextArea(false);
			}
		}
	}

	/// <summary>
	/// Same case-insensitive lookup as the scans; destroyed creatures don't count.
	/// </summary>
	public bool IsNemieSpawned(char letter)
	{
		Nemie existingNemie = instantiatedNemies.Find((Nemie e) => { return e != null && char.ToUpper(e.nemieCharacter[0]) == char.ToUpper(letter); });
		return existingNemie != null;
	}

	private List<Transform> availableNemieSpawnPoints = new List<Transform>();
	/// <summary>
	/// Creatures in spawn order, oldest first, which is where RemoveSpawnedNemies takes from;
	/// destroyed entries are pruned by CleanUpNemies before each spawn.
	/// </summary>
	private List<Nemie> instantiatedNemies = new List<Nemie>();

	private void FillAvailableSpawnPoints()
	{
		availableNemieSpawnPoints.Clear();
		availableNemieSpawnPoints.AddRange(nemieSpawnPoints);
	}

	/// <summary>
	/// Removes destroyed entries in place; the index advances only when nothing was removed, so
	/// adjacent destroyed entries are all caught.
	/// </summary>
	private void CleanUpNemies()
	{
		for (int i = 0; i < instantiatedNemies.Count; )
		{
			if (instantiatedNemies[i] == null)
			{
				instantiatedNemies.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	/// <summary>
	/// Builds a creature from the shared "Nemie" prefab plus a model for its letter, looked up with
	/// the upper-cased letter, so "a" looks for "Nemie-A". If either prefab is missing or there are
	/// no spawn points, nothing is kept and null is returned; a clone without a model is destroyed.
	/// </summary>
	private Nemie InstantiateNemie(char letter)
	{
		CleanUpNemies();
		GameObject nemiePrefab = PrefabRegister.Find("Nemie");

		if (nemiePrefab != null && nemieSpawnPoints.Length > 0)
		{
			GameObject clone = Instantiate(nemiePrefab);

			Nemie cloneNemieComponent = clone.GetComponent<Nemie>();
			cloneNemieComponent.nemieCharacter = letter.ToString();

			if (nemieContainerRoot != null)
			{
				clone.transform.parent = nemieContainerRoot;
			}

			GameObject model = PrefabRegister.Find(string.Format("Nemie-{0}", char.ToUpper(letter)));
			if (model != null)
			{
				GameObject cloneModel = Instantiate(model);
				cloneModel.transform.parent = clone.transform;
				cloneModel.transform.localPosition = Vector3.zero;

				Nemie nemieComp = clone.GetComponent<Nemie>();
				nemieComp.settings.maxSpeed = 1.1f;
				nemieComp.settings.acceleration = 1.0f;
				nemieComp.spawnTime = 2.0f;
				nemieComp.randomMovement = true;
				nemieComp.randomMoveInCameraView = true;
				nemieComp.randomMovementSpheres = nemieMovementSpheres;

				nemieComp.randomMoveOnGround = false;
				// This match compares the raw scanned letter, so unlike the creature lookups it is
				// case-sensitive; empty entries are skipped.
				for (int i = 0; i < walkingNemies.Length; i++)
				{
					if (walkingNemies[i].Length > 0 && walkingNemies[i][0] == letter)
					{
						nemieComp.randomMoveOnGround = true;
						break;
					}
				}

				MoveNemieToSpawnPoint(nemieComp);

				instantiatedNemies.Add(nemieComp);
				return nemieComp;
			}
			else
			{
				GameObject.Destroy(clone);
			}
		}
		return null;
	}

	/// <summary>
	/// Looks only at the first removeCount entries and takes those that aren't busy, turning off
	/// their physics collision and forcing them busy. If the jet accepts them, they leave the list
	/// and the letter buttons refresh; if it refuses, physics and the busy flag are restored.
	/// Example: with 5 creatures and entry 1 busy, a call with 3 hands entries 0 and 2 to the jet.
	/// </summary>
	private void RemoveSpawnedNemies(int removeCount)
	{
		List<Nemie> needToRemove = new List<Nemie>();

		int removableCount = Mathf.Min(instantiatedNemies.Count, removeCount);
		for (int i = 0; i < removableCount; i++)
		{
			if(!instantiatedNemies[i].IsBusy)
			{
				instantiatedNemies [i].PhysicsActiveNoCollision = false;
				instantiatedNemies [i].forceBusy = true;
				needToRemove.Add(instantiatedNemies[i]);
			}
		}

		if (nemieJet != null && needToRemove.Count > 0)
		{
			if (nemieJet.Initialize(needToRemove.ToArray()))
			{
				for (int i = 0; i < needToRemove.Count; i++)
				{
					instantiatedNemies.Remove(needToRemove[i]);
				}

                FarmGUIController.instance.PartyIslandHud.nemieSpawnBar.SetLetterButtonState();
            }
            else
			{
				for (int i = 0; i < needToRemove.Count; i++)
				{
					needToRemove[i].PhysicsActive = true;
					needToRemove[i].forceBusy = false;
				}
			}
		}
	}

	/// <summary>
	/// Places the creature at the point returned by GetRandomPositionInsideCameraView(3, 10),
	/// facing along the line from the main camera to it, so it faces away from the camera.
	/// </summary>
	private void MoveNemieToSpawnPoint(Nemie nemie)
	{

		Vector3 randomPos = nemie.GetRandomPositionInsideCameraView(3.0f, 10.0f);
		Vector3 lookDir = randomPos - Camera.main.transform.position;

		nemie.transform.position = randomPos;
		nemie.transform.rotation = Quaternion.LookRotation(lookDir);
	}

	/// <summary>
	/// Destroys every live creature and empties the list; exit calls it after the jet has been
	/// reset.
	/// </summary>
	private void DestroyInstantiatedNemies()
	{
		foreach (Nemie nemie in instantiatedNemies)
		{
			if (nemie != null)
			{
				GameObject.Destroy(nemie.gameObject);
			}
		}
		instantiatedNemies.Clear();
	}
	#endregion
}
