/*
 * Connects the player's choice of character to the game by turning a scanned toy, a pressed
 * button, a tapped object or a random pick into a toy type. It passes that type to the menu event
 * receiver as a "StartPlaying" message. Two flags track whether the menu or play mode is active.
 * While either flag is set, Update polls the spawn manager for scanned toys and allows taps only
 * at the start area; otherwise taps stay paused. Each path into StartPlaying first sets
 * selectedToyType, which StartPlaying reads.
 */
using UnityEngine;

public class FarmMenu : MonoBehaviour
{
    public Button playButton;
    public Button connectToyButton;
    public GameObject toySelectButtons;
    public float toyConnectAnimSpeed = 1f;
    public bool selectRandomCharacterOnStartup = true;

    public GUIFlower toyConnectFlower;

    /// <summary>
    /// Set together by the state changes: StartPlaying sets play mode, while OnPlayPress and
    /// SelectCharacterState set menu mode.
    /// </summary>
    private bool inMenu;
    private bool isPlaying;
    /// <summary>
    /// A value of 0 means no character has been chosen; StartPlaying then picks a random playable
    /// one. The comparisons against this field keep the same character from being sent twice.
    /// </summary>
    private Toys.ToyType selectedToyType;
    private GUITapLayer tapLayer;

    private void Start()
    {
        tapLayer = GetComponent<GUITapLayer>();
    }

    private void Update()
    {
        if (inMenu || isPlaying)
        {
            tapLayer.paused = !GlobalFarmManagers.instance.map.IsAtStart;

            // If we scanned a new toy here, attach that toy!
            ToySpawnManager spawnManager = ToySpawnManager.instance;
            if (spawnManager != null && spawnManager.PollScannedToys())
            {
                // The scanned toy is popped before the check, so a non-character toy or the
                // current character is used up without switching.
                Toys.ToyType toyType = spawnManager.PopScannedToy(true);
                if (ToysHelper.IsToyCharacter(toyType) && toyType != selectedToyType)
                {
                    selectedToyType = toyType;
                    StartPlaying();
                }
            }
        }
        else
        {
            tapLayer.paused = true;
        }
    }

    public void SelectCharacterState()
    {
        inMenu = true;
        isPlaying = false;

        // Auto-start happens only while nothing is selected, so returning to this state after a
        // choice leaves the current character alone.
        if (selectRandomCharacterOnStartup && selectedToyType == 0)
        {
            StartPlaying();
        }
    }

    private void StartPlaying()
    {
        inMenu = false;
        isPlaying = true;
        connectToyButton.Hide(true);

        if (selectedToyType == 0)
        {
            // The integer overload of Random.Range excludes its upper bound, so the index always
            // falls inside PlayableCharacters.
            int characterIndex = Random.Range(0, ToysHelper.PlayableCharacters.Length);
            selectedToyType = ToysHelper.PlayableCharacters[characterIndex];
        }

        // SendMessage calls every method named StartPlaying on the receiver object's components,
        // such as MenuEventReceiver.StartPlaying, and passes the toy type to it.
        GlobalFarmManagers.instance.menuEventReceiver.SendMessage("StartPlaying", selectedToyType);
    }

    public void SetToyButtonsVisible(bool visible)
    {
        PlayerManager.SpawnedCharacterInfo charInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        // Each button's buttonData is compared with the lowercased enum name, so the active
        // character's own button is hidden. With no active character the name is null, and every
        // button shows when visible is true.
        string currentCharacterName = charInfo != null ? charInfo.characterType.ToString().ToLower() : null;

        Button[] buttons = toySelectButtons.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            if (visible && buttons[i].buttonData != currentCharacterName)
            {
                buttons[i].Show(true, false);
            }
            else
            {
                buttons[i].Hide(true);
            }
        }
    }

    private void OnConnectToyPress(Button.Event ev)
    {
        PlayerManager.SpawnedCharacterInfo charInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        // The press does nothing while a character is active. With none, it clears the selection
        // so StartPlaying chooses at random.
        if (charInfo != null)
            return;

        selectedToyType = 0;
        StartPlaying();
    }

    private void OnPlayPress(Button.Event ev)
    {
        inMenu = true;
        isPlaying = false;
        playButton.Hide(true);
        connectToyButton.Show(true, false);
    }

    private void OnSelectToy(Button.Event ev)
    {
        if (GlobalFarmManagers.instance.map.IsBusy)
        {
            Debug.LogWarning("The player is currently busy to select a new toy!");
            return;
        }

        // The button's data string is parsed as a ToyType name, case-insensitively.
        selectedToyType = (Toys.ToyType)System.Enum.Parse(typeof(Toys.ToyType), ev.data.ToUpper(), true);
        StartPlaying();
    }

    private void OnGUIHit(GameObject obj)
    {
        Toys.ToyType toyType = 0;
        
        FarmPlayer farmPlayer = obj.GetComponent<FarmPlayer>();
        
        if (farmPlayer != null) //If the character was scanned in
        {
            string toyName = farmPlayer.avatar.current.name.ToUpper();
            toyType = (Toys.ToyType)System.Enum.Parse(typeof(Toys.ToyType), toyName, true);
        }
        else //If it was the character that was stored in the PREFAB
        {
            string toyName = obj.name.ToUpper();

            // A prefab object whose name is not a ToyType name makes Enum.Parse throw, and the tap
            // is then ignored.
            try
            {
                toyType = (Toys.ToyType)System.Enum.Parse(typeof(Toys.ToyType), toyName, true);
            }
            catch
            {
                return;
            }
        }
        
        if (toyType != selectedToyType)
        {
            selectedToyType = toyType;
            StartPlaying();
        }
    }
}
