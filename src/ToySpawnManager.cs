/*
 * Holds the configured toy table, spawns toys from it, and tracks the spawned instances per toy
 * type under a per-type limit. Lookups and spawn-location setters search ToyTypes by type.
 * SpawnToy enforces the limit and records each instance in SpawnedToys, while InstantiateToy picks
 * the spawn point and plays the effects. Character toys go to the player manager through
 * SpawnToyType instead of being instantiated here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton fed by RalvonexNFC: scans are queued by OnNFCInput and consumed by callers through
/// PollScannedToys and PopScannedToy.
/// </summary>
public class ToySpawnManager : RalvonexNFC
{
    public static ToySpawnManager instance;

    public PlayerManager PlayerManager;
    public GameObject SpawnEffect;


    /// <summary>
    /// Maximum number of live instances per toy type. At the limit, SpawnToy pokes the nearest
    /// existing instance instead of creating another.
    /// </summary>
    public int TotalSpawnLimit = 50;

    /// <summary>
    /// Scans waiting to be consumed, oldest first. UNKNOWN is never added.
    /// </summary>
    List<Toys.ToyType> scannedToys = new List<Toys.ToyType>();

    /// <summary>
    /// One configured toy: its prefab, sound, icon and display name, plus an optional spawnLocation
    /// that the setters can replace at run time.
    /// </summary>
    [System.Serializable]
    public class NFCToyType
    {
        public Toys.ToyType type;
        public GameObject toyPrefab;
        public AudioClip spawnSound;
        public ToysHelper.ProductType productType;
        public Sprite icon;

        public Transform spawnLocation;

        public string shortName = "???";

        public bool isCharacter => productType == ToysHelper.ProductType.Character;
    }
    public List<NFCToyType> ToyTypes = new List<NFCToyType>();

    public string[] CharacterToys
    {
        get
        {
            // Builds a new array of string names for the character entries on every read, in
            // ToyTypes order.
            List<string> list = new List<string>();
            for (int i = 0; i < ToyTypes.Count; i++)
            {
                if (ToyTypes[i].isCharacter) list.Add(ToysHelper.ToyTypeString(ToyTypes[i].type));
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// Holds the live instances of one toy type. Add ignores duplicates and Remove ignores missing
    /// objects, so Count is the number of distinct objects.
    /// </summary>
    public class SpawnCollection
    {
        public int Count => Spawned.Count;

        public List<GameObject> Spawned = new List<GameObject>();

        public void Remove(GameObject gameObject)
        {
            if (Spawned.Contains(gameObject))
            {
                Spawned.Remove(gameObject);
            }
        }
        public void Add(GameObject gameObject)
        {
            if (!Spawned.Contains(gameObject))
            {
                Spawned.Add(gameObject);
            }
        }

        /// <summary>
        /// Compares squared distances, which keep the same order as true distances without square
        /// roots. Returns null when empty, and the first nearest instance on ties.
        /// </summary>
        public GameObject GetClosest(Vector3 position)
        {
            if (Count > 0)
            {
                float lowestMagnitude = Vector3.SqrMagnitude(Spawned[0].transform.position - position);
                int index = 0;
                for (int i = 0; i < Count; i++)
                {
                    float magnitude = Vector3.SqrMagnitude(Spawned[i].transform.position - position);
                    if (magnitude < lowestMagnitude)
                    {
                        lowestMagnitude = magnitude;
                        index = i;
                    }
                }
                return Spawned[index];
            }
            return null;
        }
    }
    public Dictionary<Toys.ToyType, SpawnCollection> SpawnedToys = new Dictionary<Toys.ToyType, SpawnCollection>();

    /// <summary>
    /// The first instance to wake becomes the singleton and later ones leave it alone. OnDestroy
    /// clears it only for the owning instance.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Waits until PlayerManager is assigned, then selects the default character through
    /// SpawnToyType.
    /// </summary>
    IEnumerator Start()
    {
        while (PlayerManager == null)
        {
            yield return null;
        }
        SpawnToyType(Toys.ToyType.BamToyMary, ToysHelper.ProductType.Character);
    }
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Returns the first entry whose type matches, or null when the table has none.
    /// </summary>
    public NFCToyType GetToyInformation(Toys.ToyType type)
    {
        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type == type)
            {
                return ToyTypes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Both setters replace the spawnLocation of the first matching entry only. They do nothing
    /// when the type is not in the table.
    /// </summary>
    public void SetToySpawningParameters(Toys.ToyType type, Transform spawnLocation)
    {
        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type == type)
            {
                ToyTypes[i].spawnLocation = spawnLocation;
                return;
            }
        }
    }

    public void SetAnimalSpawnLocation(Toys.ToyType type, Transform location)
    {
        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type == type)
            {
                ToyTypes[i].spawnLocation = location;
                return;
            }
        }
    }

    /// <summary>
    /// Without a spawnLocation, the toy appears 3 units ahead and 1 unit up from the active player.
    /// Without a player it uses the character that PlayerManager.GetClosestCharacter returns for
    /// the main camera position. Without either it appears 2 units ahead and 1 up from the main
    /// camera. Rotation comes only from a spawnLocation and is identity otherwise.
    /// </summary>
    GameObject InstantiateToy(GameObject toyPrefab, Transform spawnLocation, AudioClip spawnSound = null)
    {
        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        // where should we spawn?
        if (spawnLocation != null)
        {
            // from a wall object
            position = spawnLocation.position;
            rotation = spawnLocation.rotation;
        }
        else
        {
            RenvoVex.PlayerOwner owner = null;
            // maybe there is currently a player?
            owner = RenvoVex.PlayerOwner.currentActivePlayer;
            if (owner != null)
            {
                // spawn in front of the player
                Transform character = owner.transform;
                position = character.position + character.forward * 3f + new Vector3(0f, 1f, 0f);
            }
            else
            {
                // attempt spawn in front of a character.
                PlayerManager.SpawnedCharacterInfo info = PlayerManager.GetClosestCharacter(Camera.main.transform.position);
                if (info != null)
                {
                    Transform character = info.characterObject.transform;
                    position = character.position + character.forward * 3f + new Vector3(0f, 1f, 0f);
                }
                else
                {
                    Transform randomPosition = Camera.main.transform;
                    position = randomPosition.position + randomPosition.forward * 2f + Vector3.up;
                }
            }
        }

        GameObject toy = Instantiate(toyPrefab, position, rotation);

        // effects
        if (SpawnEffect != null)
        {
            // Parenting the effect to the toy makes it move and be destroyed with the toy.
            GameObject effect = Instantiate(SpawnEffect, position, Quaternion.identity);
            effect.transform.parent = toy.transform;
        }
        if (spawnSound != null)
        {
            // The sound plays only if the spawned toy has its own AudioSource.
            if (toy.GetComponent<AudioSource>() != null)
            {
                toy.GetComponent<AudioSource>().PlayOneShot(spawnSound);
            }
        }
        return toy;
    }
    /// <summary>
    /// The first spawn of a type creates its collection. Example: with TotalSpawnLimit 50 and 50
    /// live instances, no new toy is made. The instance nearest the active player, or the main
    /// camera when there is no player, gets OnToyScanned instead, and nothing happens if it has no
    /// NFCToyBase.
    /// </summary>
    protected void SpawnToy(GameObject toyPrefab, Transform spawnLocation, Toys.ToyType type = Toys.ToyType.UNKNOWN, AudioClip spawnSound = null)
    {
        bool spawn = false;
        if (SpawnedToys.ContainsKey(type))
        {
            int count = SpawnedToys[type].Count;
            if (count < TotalSpawnLimit)
            {
                spawn = true;
            }
            else
            {
                // poke it!
                RenvoVex.PlayerOwner owner = RenvoVex.PlayerOwner.currentActivePlayer;
                Vector3 origin = owner != null ? owner.transform.position : Camera.main.transform.position;
                GameObject closest = SpawnedToys[type].GetClosest(origin);
                NFCToyBase toy = closest.GetComponent<NFCToyBase>();

                if (toy == null)
                {
                    return;
                }

                toy.OnToyScanned();
            }
        }
        else
        {
            spawn = true;
            SpawnedToys.Add(type, new SpawnCollection());
        }

        if (spawn)
        {
            GameObject toy = InstantiateToy(toyPrefab, spawnLocation, spawnSound);
            SpawnedToys[type].Add(toy);
        }
    }

    /// <summary>
    /// Returns the instances as a new array, or null when that type was never spawned.
    /// </summary>
    public GameObject[] GetToysOfType(Toys.ToyType type)
    {
        if (SpawnedToys.ContainsKey(type) == false) return null;
        SpawnCollection tileCollection = SpawnedToys[type];
        return tileCollection.Spawned.ToArray();
    }


    public void SpawnToyType(Toys.ToyType type, ToysHelper.ProductType productType)
    {
        if (type == Toys.ToyType.UNKNOWN) return;

        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type != type) continue;

            // Only character entries requested as characters act here; other product types pass
            // through the loop without effect.
            if (productType == ToysHelper.ProductType.Character && ToyTypes[i].isCharacter)
            {
                // cant select avatar that doesnt exist! wait for it to download.
                if (ToyTypes[i].toyPrefab == null)
                {
                    Debug.Log("Can't select avatar that doesn't exist (is null)");
                    return;
                }
                NotificationController.Notification.DisplayNotification(ToyTypes[i].icon, ToyTypes[i].shortName);

                // Build Spawn Characters differently.
                PlayerManager.OnCharacterToyScanned(ToyTypes[i].type, ToyTypes[i].toyPrefab, ToyTypes[i].spawnLocation);
            }
        }
    }

    /// <summary>
    /// Scans are only queued here; nothing spawns until a caller drains the queue.
    /// </summary>
    protected override void OnNFCInput(Toys.ToyType type)
    {
        if (type != Toys.ToyType.UNKNOWN)
        {
            scannedToys.Add(type);
        }
    }

    public bool PollScannedToys()
    {
        return scannedToys.Count > 0;
    }

    /// <summary>
    /// Returns the oldest scan and removes it unless remove is false, which only peeks. An empty
    /// queue returns UNKNOWN, which OnNFCInput never queues, so UNKNOWN here always means there is
    /// no scan.
    /// </summary>
    public Toys.ToyType PopScannedToy(bool remove = true)
    {
        if (scannedToys.Count > 0)
        {
            Toys.ToyType ret = scannedToys[0];
            if (remove)
            {
                scannedToys.RemoveAt(0);
            }
            return ret;
        }
        return Toys.ToyType.UNKNOWN;
    }
}
