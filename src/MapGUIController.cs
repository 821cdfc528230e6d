/*
 * Drives the map screen. It shows or hides the map button depending on game state, colours and
 * enables teleport buttons from what the Map reports, and places the player marker over the
 * current area. A tap on an area becomes either a teleport or a purchase. UpdateVisuals fills the
 * ownAreas and unlockedAreas flags, which UpdateVisualsAfter and the bump animation then read, so
 * it must run first. Teleport buttons are registered as action buttons only while the window is
 * open and on top.
 */
using Calm;
using System;
using System.Collections;
using UnityEngine;

public class MapGUIController : MonoBehaviour
{
	public GUIWindow window;
	public Button mapButton;
	public MapPlayerMarker playerMarker;   
	public Button[] teleportButtons;
    public AudioClip unableToTeleportAudio;

    // used for the main game flow.
    [HideInInspector]
    public bool mapButtonIsContinue = false;

    /// <summary>
    /// Full colour is used for areas visible on the map, and dimmed grey for the rest.
    /// </summary>
    private static Color unlockedColor = Color.white;
    private static Color lockedColor = new Color(0.7f, 0.7f, 0.7f, 0.7f);

    public bool IsOpen
    {
        get { return window.isOpen; }
    }
    
    void Awake()
    {
        mapButton.Hide(false);
        // When no global manager exists, map stays null, and UpdateVisuals, UpdateVisualsAfter and
        // OnMapAreaPress then do nothing.
        if (GlobalFarmManagers.instance != null)
            map = GlobalFarmManagers.instance.map;
    }

    void Start()
    {
        UpdateVisuals();
    }

    void OnEnable()
    {
        // Bumps the teleport buttons every 2 seconds, after a 2 second delay; OnDisable cancels
        // it.
        InvokeRepeating("AnimateButtons", 2.0f, 2.0f);
    }

    void OnDisable()
    {
        // Cancels every Invoke on this component, not only AnimateButtons.
        CancelInvoke();
        UnregisterActionButtons();
    }

    void Update()
    {
        // Registration follows the window: it is turned on when the window is open and topmost,
        // and turned off as soon as the window closes or another window covers it.
        if (!buttonsRegistered && window.isOpen && GUIWindow.IsWindowTop(window))
        {
            RegisterActionButtons();
            buttonsRegistered = true;
        }
        else if ((buttonsRegistered && !GUIWindow.IsWindowTop(window)) || 
                 (!window.isOpen && buttonsRegistered))
        {
            UnregisterActionButtons();
            buttonsRegistered = false;
        }

        PlayerActionArea currentArea = Map.CurrentArea;
        StoryActionArea story = currentArea as StoryActionArea;
        PartyActionArea party = currentArea as PartyActionArea;

        // The map button is shown only when all of these hold: an area is current and idle, no
        // teleport is running, the choices and parent options windows are closed, a story stage
        // does not hide area controls, and a party area allows the map button.
        if ((currentArea != null && !currentArea.IsBusy) &&
            (map == null || !map.IsTeleporting) &&
            !FarmGUIController.instance.ChoicesHud.choicesWindow.isOpen &&
            !FarmGUIController.instance.Parents.parentOptions.isOpen && 
            (story == null || !story.CurrentStage.hideAreaControlButtons) &&
            (party == null || party.allowMapButton))
        {
            if (!mapButtonVisible)
            {
                mapButtonVisible = true;
                mapButton.Show(true);
            }

            busyFrames = 0;
        }
        else
        {
            if (currentArea != null)
            {
                // Hiding waits until the conditions fail for MinReqBusyFrames frames in a row.
                // With 3, the first two busy frames return early and the third hides the button.
                // Any frame that passes resets the count.
                if (++busyFrames < MinReqBusyFrames)
                    return;
            }
            else
            {
                // With no current area there is nothing to wait for, so the button hides this
                // frame.
                busyFrames = 0;
            }

            if (mapButtonVisible)
            {
                mapButtonVisible = false;
                mapButton.Hide(true);
            }
        }
    }
    
    /// <summary>
    /// Refreshes the map without opening it; pass false to skip the marker and button-state pass.
    /// </summary>
    public void ReloadVisuals(bool updateVisualsAfter = true)
    {
        UpdateVisuals();

        if (updateVisualsAfter)
        {
            UpdateVisualsAfter();
        }
    }
    
    private void RegisterActionButtons()
    {
        for (int i = 0; i < teleportButtons.Length; ++i)
        {
            // Only buttons that are currently shown become action buttons, while unregistering
            // goes over every button.
            if (teleportButtons[i].isShown)
            {
                teleportButtons[i].RegisterActionButton();
            }
        }
    }

    private void UnregisterActionButtons()
    {
        for (int i = 0; i < teleportButtons.Length; ++i)
        {
            teleportButtons[i].UnregisterActionButton();
        }
    }

    private void UpdateVisuals()
    {
        ownAreas = null;
        unlockedAreas = null;

        if (map != null)
        {
            // Both arrays are index-aligned with teleportButtons. Every flag starts false and
            // stays false for null buttons.
            ownAreas = new bool[teleportButtons.Length];
            unlockedAreas = new bool[teleportButtons.Length];

            for (int i = 0; i < teleportButtons.Length; ++i)
            {
                ownAreas[i] = false;
                unlockedAreas[i] = false;

                if (teleportButtons[i] != null)
                {
                    // Every button is shown here, including the one under the player marker, which
                    // UpdateVisualsAfter hides again.
                    teleportButtons[i].Show(true);
                    string buttonData = teleportButtons[i].buttonData;
                    Map.Area mapArea = map.GetAreaByKey(buttonData);

                    SpriteRenderer sprite = teleportButtons[i].GetComponent<SpriteRenderer>();

                    // ownAreas means the map allows a teleport there; unlockedAreas means the area
                    // is visible on the map. A button bumps only when both are true.
                    ownAreas[i] = (mapArea != null && map.CanTeleportTo(mapArea));
                    unlockedAreas[i] = (mapArea != null && map.CanSeeOnMap(mapArea));

                    if (sprite != null)
                    {
                        if (map.CanSeeOnMap(mapArea))
                        {
                            sprite.color = unlockedColor;
                            teleportButtons[i].Enable();
                        }
                        else
                        {
                            sprite.color = lockedColor;

                            // A hidden area the player owns is disabled. A hidden area that is not
                            // owned stays enabled, so tapping it can lead to PurchaseArea.
                            if (mapArea != null && mapArea.IsOwned)
                                teleportButtons[i].Disable();
                            else
                                teleportButtons[i].Enable();
                        }
                    }
                }
            }
        }
    }

    private void UpdateVisualsAfter()
    {
        if (map != null)
        {
            // Placing the marker needs a teleport button whose buttonData equals the area key; if
            // none matches, the marker is left where it was.
            Map.Area playerMapArea = map.GetCurrentPlayerArea();

            Button teleportButtonUnderPlayerMarker = null;
            if (playerMapArea != null)
            {
                teleportButtonUnderPlayerMarker = GetTeleportButton(playerMapArea.areaKey);
                if (teleportButtonUnderPlayerMarker != null)
                {
                    // Set the current character for the player marker.
                    var charInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
                    if (charInfo != null)
                    {
                        // The character type name is lowercased so that it matches a
                        // CharacterMarker id in MapPlayerMarker.
                        playerMarker.SetCurrentCharacter(charInfo.characterType.ToString().ToLower());
                    }

                    playerMarker.transform.localPosition = teleportButtonUnderPlayerMarker.transform.localPosition;
                    // The marker takes this button's place, so the loop below skips this button.
                    teleportButtonUnderPlayerMarker.Hide(false);
                    playerMarker.Show(true);
                }
            }
            else
            {
                playerMarker.Hide(false);
            }

            for (int i = 0; i < teleportButtons.Length; ++i)
            {
                if (teleportButtons[i] != null)
                {
                    string buttonData = teleportButtons[i].buttonData;
                    Map.Area mapArea = map.GetAreaByKey(buttonData);
                    if (mapArea != null)
                    {
                        bool unlocked = map.CanSeeOnMap(mapArea);
                        bool canTeleport = map.CanTeleportTo(mapArea);
                        if (unlocked)
                        {
                            if (teleportButtons[i] != teleportButtonUnderPlayerMarker)
                            {
                                teleportButtons[i].Show(true);
                                // Reads the flags from the last UpdateVisuals call, not the values
                                // just queried.
                                if (unlockedAreas[i] && ownAreas[i])
                                {
                                    teleportButtons[i].guiAnimation.QueueBump(0.1f, 2.0f);
                                }

                                if (teleportButtons[i].stateInactive != null)
                                {
                                    // The inactive overlay shows on visible areas that cannot be
                                    // teleported to, and on hidden areas that are not owned.
                                    teleportButtons[i].stateInactive.SetActive(!canTeleport);
                                }
                            }
                        }
                        else
                        {
                            if (teleportButtons[i].stateInactive != null)
                            {
                                teleportButtons[i].stateInactive.SetActive(!mapArea.IsOwned);
                            }
                        }
                    }
                }
            }
        }
    }

    void AnimateButtons()
    {
        // Skips the bump while the window is closed or this object is inactive in the hierarchy.
        if (gameObject.activeInHierarchy && window.isOpen)
        {
            for (int i = 0; i < teleportButtons.Length; ++i)
            {
                if (teleportButtons[i] != null && teleportButtons[i].gameObject.activeInHierarchy && teleportButtons[i].isShown && teleportButtons[i].enabled)
                {
                    if (unlockedAreas[i] && ownAreas[i])
                    {
                        teleportButtons[i].guiAnimation.QueueBump(0.1f, 2.0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first button whose buttonData equals the key, or null if none does.
    /// </summary>
    private Button GetTeleportButton(string areaKey)
    {
        for (int i = 0; i < teleportButtons.Length; ++i)
        {
            if (teleportButtons[i].buttonData == areaKey)
                return teleportButtons[i];
        }

        return null;
    }

    public void Toggle()
    {
        if (window.isOpen)
        {
            Hide();
        }
        else
        {
            // When mapButtonIsContinue is set, the button sends NextAreaButton to the area
            // controls instead of opening the map.
            if (!mapButtonIsContinue)
            {
                Show();
            }
            else
            {
                AreaControlsGUIController.instance.SendMessage("NextAreaButton");
            }
        }
    }

    public void Show()
    {
        // Buttons are refreshed before the window opens. The marker pass then runs afterwards so
        // it can hide the button the first pass showed.
        UpdateVisuals();

        window.SetOpen(true);

        UpdateVisualsAfter();
    }

    public void Hide()
    {
        window.SetOpen(false);
    }

    private void OnMapAreaPress(Button.Event ev)
    {
        string modifiedMarker = ev.data;

        if (map != null)
        {
            // Tapping the player marker teleports back to the current area.
            if(modifiedMarker == "PlayerMarker")
            {
                modifiedMarker = Map.CurrentArea.areaID.key;
            }


            Map.Area area = map.GetAreaByKey(modifiedMarker);
            if (area != null)
            {
                if (map.CanTeleportTo(area))
                {
                    bool arrowsEnabled = true;
                    // Safe teleports save the player and camera positions first and pass false for
                    // arrowsEnabled.
                    if(area.safeTeleporting)
                    {
                        // Save the player and camera position.
                        GlobalFarmManagers.instance.map.SavePlayerPos();
                        GlobalFarmManagers.instance.map.SaveCameraPos();
                        arrowsEnabled = false;
                    }

                    if (map.Teleport(area,  false, false,
                                     arrowsEnabled, null))
                    {
                        Hide();
                    }
                    else
                    {
                        // A refused teleport keeps the map open and plays the optional failure
                        // sound.
                        if(unableToTeleportAudio != null)
                            GlobalCustomSound.Play2DClip(unableToTeleportAudio, 
                                                         Vector3.zero, 1f, 
                                                         "global");
                    }
                }
                else
                {
                    // An area that cannot be teleported to goes to the purchase flow instead.
                    StartCoroutine(PurchaseArea(modifiedMarker));
                }
            }
            else
            {
                Debug.LogWarning("Unable to find map area by key: " + modifiedMarker);
            }
        }
    }

    private void ParentOptionsButton(Button.Event ev)
    {
        FarmGUIController farmHUD = FarmGUIController.instance;
        ParentLockWindow parentLock = farmHUD.ParentLock;
        GUIParentLayerController parents = farmHUD.Parents;

        // Opens parent options only when neither the parent lock nor the options window is already
        // open.
        if (!parentLock.isOpen && !parents.parentOptions.isOpen)
        {
            ParentLockComplete();
        }
    }

    private void ParentLockComplete()
    {
        FarmGUIController farmHUD = FarmGUIController.instance;
        GUIParentLayerController parents = farmHUD.Parents;

        if (!parents.parentOptions.isOpen)
        {
            parents.Open(string.Empty);
        }
    }

    IEnumerator PurchaseArea(string areaKey)
    {
        Map.Area mapArea = map.GetAreaByKey(areaKey);
        if (mapArea != null)
        {
            ActionAreaDatabase areaDB = GlobalFarmManagers.instance.actionAreaDB;
            FarmGUIController gui = FarmGUIController.instance;
            ActionAreaDatabase.ProductGroup[] products = 
                areaDB.FindProductsContainingArea(mapArea.areaID);
            
            if (products != null && products.Length > 0)
            {
                // Only the first product group that contains the area is considered.
                string productID = products[0].productID;
                bool playerOwnProduct = areaDB.IsProductPurchased(productID);
                if (playerOwnProduct)
                {
                    // If the product is already bought, this teleports straight to the area by key
                    // and closes the map on success.
                    if (map.TeleportKey(areaKey, false, false, true, null))
                    {
                        Hide();
                    }
                }
                else
                {
                    gui.IAP.BuyProduct(productID);

                    while (gui.IAP.PurchaseProductWindow.isOpen) yield return null;
                    while (gui.ParentLock.isOpen) yield return null;
                    while (gui.Parents.parentOptions.isOpen) yield return null;

                    // Refreshes both passes so that a newly bought area shows its new state.
                    UpdateVisuals();
                    UpdateVisualsAfter();
                }
            }
        }
    }
    
    // Service vars:
    private const int MinReqBusyFrames = 3;
    /// <summary>
    /// Tracks the map button's state so that Show and Hide are called only when it changes.
    /// </summary>
    private bool mapButtonVisible = false;
    /// <summary>
    /// Counts consecutive frames in which the map button conditions failed while an area was
    /// current; it is compared with MinReqBusyFrames.
    /// </summary>
    private int busyFrames = 0;
    private Map map;

    /// <summary>
    /// These arrays are null until UpdateVisuals runs with a map. AnimateButtons and
    /// UpdateVisualsAfter index them by button.
    /// </summary>
    private bool[] ownAreas;
    private bool[] unlockedAreas;

    /// <summary>
    /// Records whether teleport buttons are currently registered as action buttons; Update keeps it
    /// in step with the window.
    /// </summary>
    private bool buttonsRegistered = false;
}
