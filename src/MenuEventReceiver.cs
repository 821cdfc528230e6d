/*
 * Receives the "StartPlaying" message sent by FarmMenu and makes the chosen toy the active player.
 * toyTypes and toys are parallel arrays: entry i of each describes the same toy. The first
 * selection of a toy spawns the player prefab and reparents the toy under it; later selections
 * reuse that player. When switching, the previous toy gets its idle behaviour back and walks home
 * to its recorded start pose. SetPlayerAnimations and ResetPlayerAnimations toggle the toy between
 * played and idle behaviour.
 */
using UnityEngine;
using Analytics;

using System.Collections;

public class MenuEventReceiver : MonoBehaviour
{
    private const string AnalyticSelectCharacter = "Character";

    public Toys.ToyType[] toyTypes;
    public GameObject[] toys;
    public GameObject playerPrefab;
    public PlayerActionArea startArea;
    public Vector3[] startPositions;
    public Quaternion[] startRotations;

    private FarmMenu farmMenu;
    private FarmPlayer[] attachedPlayers;
    /// <summary>
    /// Index into toys of the toy currently played, or -1 before any selection.
    /// </summary>
    private int currentToyIndex = -1;

    private void Awake()
    {
        // The start poses are taken from the toys here, so values set in the inspector are
        // replaced. All three arrays are sized by toys.
        startPositions = new Vector3[toys.Length];
        startRotations = new Quaternion[toys.Length];
        attachedPlayers = new FarmPlayer[toys.Length];

        for (int i = 0; i < toys.Length; i++)
        {
            startPositions[i] = toys[i].transform.position;
            startRotations[i] = toys[i].transform.rotation;

            Shadow shadow = toys[i].GetComponent<Shadow>();

            if (shadow)
                shadow.DeactivateRealtime();

            GroundTracker tracker = toys[i].GetComponent<GroundTracker>();
            if (tracker != null)
            {
                // Idle toys use a ground raycast timer of 1, and SetPlayerAnimations lowers it to
                // 0.1 while a toy is played.
                tracker.raycastTimer = 1f;
            }
        }
    }

    private IEnumerator Start()
    {
        // Waits for the GUI controller singleton to exist before taking its menu;
        // OnFinishedCameraTrack waits on the resulting field.
        while (FarmGUIController.instance == null)
        {
            yield return null;
        }

        farmMenu = FarmGUIController.instance.FarmMenu;
    }

    private void StartPlaying(Toys.ToyType toyType)
    {
        // When another area is active, the selection is ignored unless the start area reports
        // itself busy.
        if (Map.CurrentArea != null && Map.CurrentArea != startArea)
        {
            if (!startArea.IsBusy)
            {
                return;
            }
        }

        GameObject toy = null;
        int toyIndex = -1;
        for (int i = 0; i < toyTypes.Length; i++)
        {
            if (toyTypes[i] == toyType)
            {
                toy = toys[i];
                toyIndex = i;
                break;
            }
        }

        if (toy == null)
        {
            Debug.LogWarning("Unable to start playing with non-existant toy: " + toyType);
            return;
        }

        // Start leaving our start area
        if (Map.CurrentArea != null) {
            Map.CurrentArea.LeaveArea(true, true);
        }
        
        //Disable the toy animations on last toy
        if (currentToyIndex != -1 && currentToyIndex != toyIndex)
        {
            ResetPlayerAnimations(toys[currentToyIndex]);

            Vector3 currentToyStartPos = startPositions[currentToyIndex];
            Quaternion currentToyStartRot = startRotations[currentToyIndex];
            FarmPlayerIdle newState = new FarmPlayerIdle(currentToyStartRot);

            attachedPlayers[currentToyIndex].stateMachine.SetNewState(new FarmPlayerPathFind(currentToyStartPos, newState,true));
        }

        // Analytics
        string toyName = toyType.ToString().ToLower();
        var ev = AnalyticsAPI.GetEvent();
        ev.Add("event", "Select");
        ev.Add("toyType", toyName);

        AnalyticsAPI.SendEvent(AnalyticSelectCharacter, ev);
        // End analytics

        currentToyIndex = toyIndex;

        // The first time a toy is chosen, a player is spawned for it. Later choices of the same
        // toy take the else branch and reuse the stored FarmPlayer.
        if (attachedPlayers[toyIndex] == null)
        {
            // Spawn our prefab on and attach it to the toy.
            GameObject playerObject = Instantiate(playerPrefab, toy.transform.position, toy.transform.rotation);

            // Set toy to be a child of our player.
            toy.transform.parent = playerObject.transform;

            GroundTracker tracker = playerObject.GetComponent<GroundTracker>();

            if (tracker != null)
            {
                UnitWalkEvents walkEvents = toy.GetComponent<UnitWalkEvents>();
                walkEvents.groundTracker = tracker;
            }

            //Play a sound
            PlayerSounds playerSounds = toy.GetComponent<PlayerSounds>();
            if (playerSounds != null && playerSounds.selectSound != null)
            {
                GlobalCustomSound.PlayClipAtPoint(playerSounds.selectSound, toy.transform.position, 1f, 10f, 250f, 93f, 1f, "global");
            }
            SetPlayerAnimations(toy);

            FarmPlayer farmPlayer = playerObject.GetComponent<FarmPlayer>();
            attachedPlayers[toyIndex] = farmPlayer;

            farmPlayer.avatar.current = toy;
            farmPlayer.OnAvatarAttach();

            PlayerManager playerMgr = GlobalFarmManagers.instance.playerManager;
            FarmCamera farmCam = GlobalFarmManagers.instance.farmCamera;
            playerMgr.OnCharacterToySpawned(toyType, playerObject);

            farmCam.enabled = true;
        }
        else {
            SetPlayerAnimations(toy);

            // Transition to our player avatar.
            FarmPlayer farmPlayer = attachedPlayers[toyIndex];
            PlayerManager playerMgr = GlobalFarmManagers.instance.playerManager;
            FarmCamera farmCam = GlobalFarmManagers.instance.farmCamera;

            // Checked before SetCurrentActiveCharacter changes it, so the attach and select sound
            // run only when a different character becomes active.
            bool characterChanged = playerMgr.GetCurrentActiveCharacter() == null || playerMgr.GetCurrentActiveCharacter().characterObject != farmPlayer.gameObject;
            playerMgr.SetCurrentActiveCharacter(toyType);

            farmCam.enabled = true;

            if (characterChanged)
            {
                farmPlayer.OnAvatarAttach();

                //Play a sound
                PlayerSounds playerSounds = toy.GetComponent<PlayerSounds>();
                if (playerSounds != null && playerSounds.selectSound != null)
                {
                    GlobalCustomSound.PlayClipAtPoint(playerSounds.selectSound, toy.transform.position, 1f, 10f, 250f, 93f, 1f, "global");
                }
            }
        }

        // The start area is entered last, after the old area was left above.
        startArea.EnterArea(false);
    }

    /// <summary>
    /// Waits until Start has found the menu, then puts it into the character-selection state.
    /// </summary>
    private IEnumerator OnFinishedCameraTrack(TrackCamera trackCam)
    {
        while (farmMenu == null)
        {
            yield return null;
        }

        farmMenu.SelectCharacterState();
    }

    /// <summary>
    /// Switches a toy to player control by turning off its random idle animation and sound. It
    /// makes sure a PlayerAnimationControl is present and bound to the Animator, switches the
    /// shadow to realtime, speeds up ground tracking and unpauses the parent's TapLayer.
    /// </summary>
    private void SetPlayerAnimations(GameObject toy)
    {
        ToyRandomAnimation toyAnim = toy.GetComponent<ToyRandomAnimation>();
        if (toyAnim != null)
        {
            toyAnim.enabled = false;
        }
        ToyRandomSound toySound = toy.GetComponent<ToyRandomSound>();
        if (toySound != null)
        {
            toySound.enabled = false;
        }
            
        PlayerAnimationControl control = toy.GetComponent<PlayerAnimationControl>();
        if (control == null)
        {
            control = toy.AddComponent<PlayerAnimationControl>();
            control.animator = toy.GetComponent<Animator>();
        }

        Shadow toyShadow = toy.GetComponent<Shadow>();

        if (toyShadow)
            toyShadow.ActivateRealtime();

        GroundTracker tracker = toy.GetComponent<GroundTracker>();
        if (tracker != null)
        {
            tracker.raycastTimer = 0.1f;
        }

        TapLayer taglayer = toy.transform.parent.GetComponent<TapLayer>();
        if (taglayer != null) {
            taglayer.paused = false;
        }
    }

    /// <summary>
    /// Reverses SetPlayerAnimations, except that an added PlayerAnimationControl stays on the toy.
    /// </summary>
    private void ResetPlayerAnimations(GameObject toy)
    {
        ToyRandomAnimation toyAnim = toy.GetComponent<ToyRandomAnimation>();
        if (toyAnim != null)
        {
            toyAnim.enabled = true;
        }

        ToyRandomSound toySound = toy.GetComponent<ToyRandomSound>();
        if (toySound != null)
        {
            toySound.enabled = true;
        }

        Shadow toyShadow = toy.GetComponent<Shadow>();

        if (toyShadow)
            toyShadow.DeactivateRealtime();

        GroundTracker tracker = toy.GetComponent<GroundTracker>();
        if (tracker != null)
        {
            tracker.raycastTimer = 1f;
        }

        TapLayer taglayer = toy.transform.parent.GetComponent<TapLayer>();
        if (taglayer != null)
        {
            taglayer.paused = true;
        }
    }
}
