/*
 * Gathers the farm screen's GUI controllers and layers so other code can reach them through the
 * static instance.
 */
using UnityEngine;
using Toys;

public class FarmGUIController : MonoBehaviour
{
    //Controllers referrers

    public IAPGUIController IAP;

    public GameObject JoystickLayer = null;
    public GameObject NotificationLayer = null;
    public GameObject CinematicLayer = null;

    public FarmMenu FarmMenu;
    public ExitDialogue ExitDialogue;
    public ChoicesHudGUIController ChoicesHud;
    public ParentLockWindow ParentLock;
    [HideInInspector] public GUIParentLayerController Parents;
    public MapGUIController Map;
    public UnlockPopupGUIController UnlockPopup;

    public PartyIslandHud PartyIslandHud;

    public CountingHudNumber CountingNumber;

    public DeviceInputWarning deviceInputWarning;

    public Camera guiCamera = null;
    /// <summary>
    /// Claimed by the first object to run Start; later ones leave it unchanged and it is never
    /// cleared.
    /// </summary>
    public static FarmGUIController instance = null;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Shows the joystick layer only while cinematic mode is off; it reads the flag once, so it
    /// must run again after GameSettings.CinematicMode changes.
    /// </summary>
    void ToggleCinematicMode()
    {
        JoystickLayer.SetActive(!GameSettings.CinematicMode);
    }
}
