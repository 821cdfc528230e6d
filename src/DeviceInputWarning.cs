/*
 * Opens or closes a warning window based on device connection state. BLE events, NFC reader
 * updates and NFC channel messages only set timeToUpdate. Update turns any number of these in one
 * frame into a single UpdateDeviceState call, and OnEnable also runs it once directly. The
 * Communicator user is registered in Awake and unregistered in OnDestroy.
 */
using CalmBlue;
using CalmCentral;
using Nfc;
using UnityEngine;

public class DeviceInputWarning : MonoBehaviour, IComChannelListener
{
    private const string COM_USER_NAME = "BST_DEVICE_WARNING";
    private const string NFC_CHANNEL_NAME = "NFC";

    public GUIWindow window;

    bool hasAnyDeviceConnected = false;
    bool timeToUpdate = false;
    private ComUser user;
    [SerializeField]
    private GameObject playAgainButton;

    private void Awake()
    {
        // The NFC channel is listened to only when registration returns a user; that same user is
        // unregistered in OnDestroy.
        user = Communicator.RegisterUser(COM_USER_NAME, this);
        if (user != null)
        {
            Communicator.ListenToChannel(user, NFC_CHANNEL_NAME);
        }

        if (playAgainButton != null)
        {
            // The play-again button starts hidden, and nothing in this class reactivates it.
            playAgainButton.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (user != null)
        {
            Communicator.UnregisterUser(user);
        }
    }

    private void OnEnable()
    {
        BLE.DeviceDetected += BLE_DeviceDetected;
        BLE.DeviceRemoved += BLE_DeviceRemoved;
        BLE.DeviceConnected += BLE_DeviceConnected;
        BLE.DeviceDisconnected += BLE_DeviceDisconnected;
        Nfc.Nfc.ReadersUpdated += Nfc_ReadersUpdated;

        // Runs at once so the window matches the current devices without waiting for an event.
        UpdateDeviceState();
    }

    private void OnDisable()
    {
        BLE.DeviceDetected -= BLE_DeviceDetected;
        BLE.DeviceRemoved -= BLE_DeviceRemoved;
        BLE.DeviceConnected -= BLE_DeviceConnected;
        BLE.DeviceDisconnected -= BLE_DeviceDisconnected;
        Nfc.Nfc.ReadersUpdated -= Nfc_ReadersUpdated;
    }

    void Update()
    {
        if (timeToUpdate)
        {
            // The flag is cleared before the call, so an event raised during the call schedules
            // another pass on the next frame.
            timeToUpdate = false;
            UpdateDeviceState();
        }
    }

    void Show()
    {
        // Opening is skipped whenever hasAnyDeviceConnected is set.
        if (!hasAnyDeviceConnected)
        {
            window.SetOpen(true);
        }
    }

    public void Hide()
    {
        window.SetOpen(false);
    }

    public void UpdateDeviceState()
    {
        hasAnyDeviceConnected = false;
        hasAnyDeviceConnected = true;

        if (!hasAnyDeviceConnected)
        {
            BLEDevice[] devices = BLE.GetDeviceList();
            if (devices != null)
            {
                for (int i = 0; i < devices.Length; i++)
                {
                    if (devices[i].IsConnected)
                    {
                        hasAnyDeviceConnected = true;
                        break;
                    }
                }
            }
        }

        // Hides the window when a device counts as connected; otherwise the window can only open
        // while Map.CurrentArea is set.
        if (hasAnyDeviceConnected)
        {
            Hide();
        }
        else if (Map.CurrentArea != null)
        {
            bool showPage = false;

            if (!showPage)
            {
                Show();
            }
        }
    }

    private void BLE_DeviceDetected(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void BLE_DeviceRemoved(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void BLE_DeviceConnected(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void BLE_DeviceDisconnected(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void Nfc_ReadersUpdated()
    {
        timeToUpdate = true;
    }

    /// <summary>
    /// Both overloads ignore the channel, the sender and the payload; any message just schedules a
    /// refresh.
    /// </summary>
    public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
    {
        timeToUpdate = true;
    }

    public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args)
    {
        timeToUpdate = true;
    }

    void OnRestartButtonPress()
    {
        // Sends the player to the map key start.
        GlobalFarmManagers.instance.map.TeleportKey("start", true, false, true);
    }

}
