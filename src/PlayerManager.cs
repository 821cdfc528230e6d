/*
 * Tracks the characters spawned from scanned toys and which one the player currently controls.
 * Start polls once per frame until the ToySpawnManager singleton exists, then registers this
 * manager with it. A scan either instantiates PlayerPrefab and records it under its toy type, or
 * reactivates the character already recorded for that type. The previously active character is
 * switched to AI, and the camera is retargeted when an explicit spawn location is given.
 * spawnedPlayers and currentActivePlayer are the shared state that other components read through
 * GetCurrentActiveCharacter and GetClosestCharacter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//logic to keep track of which players are active (scanned in)
public class PlayerManager : MonoBehaviour 
{
    //the prefab to spawn for each new player
    public GameObject PlayerPrefab;

    //a list of spawn points
    public Transform[] PlayerSpawnPoints;

    public PlayerActionArea StartingArea;
    public FarmCamera FarmCamera;

	/// <summary>
	/// Marked Serializable so that Unity can serialize the public spawnedPlayers list of these
	/// entries and show it in the Inspector.
	/// </summary>
	[Serializable]
	public class SpawnedCharacterInfo
	{
		public Toys.ToyType characterType;

		public GameObject characterObject;

		public SpawnedCharacterInfo(Toys.ToyType type, GameObject character)
		{
			this.characterType = type;
			this.characterObject = character;
		}
	}
	/// <summary>
	/// Null until a character is spawned or scanned; SetCurrentActiveCharacter sets it back to null
	/// when no entry has the requested toy type.
	/// </summary>
	private SpawnedCharacterInfo currentActivePlayer = null;
	/// <summary>
	/// Entries are only appended here, never removed. Lookups by toy type return the first matching
	/// entry.
	/// </summary>
	public List<SpawnedCharacterInfo> spawnedPlayers = new List<SpawnedCharacterInfo>();

    /// <summary>
    /// Runs as a coroutine so registration waits for the spawn manager instance instead of
    /// depending on which component starts first.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        while (ToySpawnManager.instance == null)
        {
            yield return null;
        }

        ToySpawnManager.instance.PlayerManager = this;
    }

    /// <summary>
    /// Linear scan that returns the entry whose object is nearest to position, or null when the
    /// list is empty. Only a strictly smaller distance replaces the best so far, so ties keep the
    /// earlier index: distances 5, 3, 3 select index 1.
    /// </summary>
    public SpawnedCharacterInfo GetClosestCharacter(Vector3 position)
    {
       
        if (spawnedPlayers.Count == 0)
        {
            return null;
        }

        SpawnedCharacterInfo closestChar;
        int currentIndex = 0;

        // Seeded with element 0, which is why the loop starts at index 1.
        float currentDist = Vector3.Distance(spawnedPlayers[0].characterObject.transform.position, position);

        for (int i = 1; i < spawnedPlayers.Count; ++i)
        {
            float tempDist = Vector3.Distance(spawnedPlayers[i].characterObject.transform.position, position);

            if (tempDist < currentDist)
            {
                currentIndex = i;
                currentDist = tempDist;
            }
        }

        closestChar = spawnedPlayers[ currentIndex ];


        return closestChar;
    }

	public SpawnedCharacterInfo GetCurrentActiveCharacter()
	{
		return currentActivePlayer;
	}

    public void SetCurrentActiveCharacter(Toys.ToyType toyType)
    {
        SpawnedCharacterInfo scInfo = GetPlayerWithCharacter(toyType);
        if (scInfo != null)
        {
            currentActivePlayer = scInfo;
        }
        else
        {
            currentActivePlayer = null;
        }
    }

    private SpawnedCharacterInfo GetPlayerWithCharacter(Toys.ToyType toyType)
    {
        for (int i = 0; i < spawnedPlayers.Count; ++i)
        {
            if (spawnedPlayers[i].characterType == toyType)
            {
                return spawnedPlayers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Records a character created elsewhere and makes it active without checking for an existing
    /// entry of the same type. The camera is then given this character as its single target.
    /// </summary>
    public void OnCharacterToySpawned(Toys.ToyType type, GameObject character)
    {
        SpawnedCharacterInfo sc = new SpawnedCharacterInfo(type, character);
        spawnedPlayers.Add(sc);
        currentActivePlayer = sc;

        // Initial camera.
        this.FarmCamera.Targets = new [] {
            new FarmCamera.CameraTarget(character.transform, 1)
        };
    }

    /// <summary>
    /// Spawns or reactivates the character for toyType. A new character goes to spawnLocation when
    /// one is given, otherwise to a random entry of PlayerSpawnPoints, or to the world origin if
    /// none are set. Only a non-null spawnLocation triggers PlayerSpawned and the camera retarget
    /// below.
    /// </summary>
    public void OnCharacterToyScanned(Toys.ToyType toyType, GameObject characterToyPrefab, Transform spawnLocation = null)
	{
		SpawnedCharacterInfo scInfo = GetPlayerWithCharacter(toyType);
        // Captured before any change so that the old character can be handed to AI once the new
        // one is active.
        SpawnedCharacterInfo prevActivePlayer = currentActivePlayer;

		if (scInfo == null)
		{
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;

            if (spawnLocation == null)
            {
                int spawnIndex = 0;

                if (PlayerSpawnPoints != null && PlayerSpawnPoints.Length > 0)
                {
                    //randomize the start position
                    spawnIndex = UnityEngine.Random.Range(0, PlayerSpawnPoints.Length);

                    Transform t = PlayerSpawnPoints[spawnIndex];

                    pos = t.position;
                    rot = t.rotation;
                }
            }
            else
            {
                pos = spawnLocation.position;
                rot = spawnLocation.rotation;
            }

            GameObject newPlayer = GameObject.Instantiate<GameObject>(PlayerPrefab, pos, rot);

			// The avatar component is optional; when it is present, it is told which toy prefab to
			// display.
			RenvoVex.PlayerAvatar avatar = newPlayer.GetComponent<RenvoVex.PlayerAvatar>();
			if (avatar != null)
			{
				avatar.Select(characterToyPrefab);
			}
			SpawnedCharacterInfo sc = new SpawnedCharacterInfo(toyType, newPlayer);
			spawnedPlayers.Add(sc);
			currentActivePlayer = sc;
		}
        else
        {
            //we must be entering the farm world because we're coming from the story player so just make this the new character
            currentActivePlayer = scInfo;

            // A character that went on AI when another was scanned takes back its input and
            // becomes the active player again.
            FarmPlayer scannedAvatar = scInfo.characterObject.GetComponent<FarmPlayer>();
            if (scannedAvatar != null)
            {
                scannedAvatar.DisableAI();
            }
        } 

        if (currentActivePlayer != null)
        {
            FarmPlayer avatar = currentActivePlayer.characterObject.GetComponent<FarmPlayer>();

            if (avatar != null)
            {
                if (spawnLocation != null)
                {
                    avatar.PlayerSpawned(spawnLocation.position);
                    
                    // Initial camera.
                    this.FarmCamera.Targets = new [] {
                        new FarmCamera.CameraTarget(currentActivePlayer.characterObject.transform, 1)
                    };

                }

                // Only a different previous character goes to AI, so rescanning the toy that is
                // already active leaves it under player control.
                if (prevActivePlayer != null && prevActivePlayer != currentActivePlayer)
                {
                    FarmPlayer prevAvatar = prevActivePlayer.characterObject.GetComponent<FarmPlayer>();

                    if (prevAvatar != null)
                    {
                        prevAvatar.EnableAI();
                    }
                }

                // Re-enters the starting area as a non-teleport entry; this only happens when the
                // active character has a FarmPlayer component.
                if (this.StartingArea != null) {
                    this.StartingArea.EnterArea(false);
                }
            }
        }
    }
}
