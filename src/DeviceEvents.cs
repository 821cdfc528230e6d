/*
 * Shows a short-lived status icon for each BLE device type as devices come and go. Connect,
 * disconnect and removal events update the pen and reader lists. A type's icon is spawned only
 * when its first device connects or its last tracked device leaves. DisplayStatusSprite animates
 * out any icon of that type, takes a free slot from iconSpots and spawns the new icon there. Each
 * DeviceStatusIcon calls RemoveIcon when it is destroyed, which frees its slot.
 */
using UnityEngine;
using System.Collections.Generic;
using CalmBlue;
using CalmCentral;

public class DeviceEvents : MonoBehaviour
{
    [System.Serializable]
    public class DeviceSprites
    {
        public BLEDeviceType deviceType;
        public Sprite connectedSprite;
        public Sprite disconnectedSprite;
    }

    /// <summary>
    /// Searched by GetDeviceSprites; a device type with no entry here gets no icon at all.
    /// </summary>
    public DeviceSprites[] deviceSprites;
    public GameObject statusIconPrefab;
    public float iconSpacing = 120.0f;
    public float iconSpawnYOffset = 120.0f;
    /// <summary>
    /// An icon's x position is its slot index times iconSpacing. Null entries are free slots, and
    /// they are reused before the list grows.
    /// </summary>
    private List<DeviceStatusIcon> iconSpots = new List<DeviceStatusIcon>();

    //PenDevices, or Smart Pens
    private List<BLEDevice> connectedPens = new List<BLEDevice>();
    //Other Readers, or Tablets
    private List<BLEDevice> connectedReaders = new List<BLEDevice>();

    private void OnEnable()
    {
        BLE.DeviceConnected += BLE_DeviceConnected;
        BLE.DeviceDisconnected += BLE_DeviceDisconnected;
        // Removal goes through the disconnect handler, so a removed device is also dropped from
        // the lists.
        BLE.DeviceRemoved += BLE_DeviceDisconnected;
    }

    private void OnDisable()
    {
        BLE.DeviceConnected -= BLE_DeviceConnected;
        BLE.DeviceDisconnected -= BLE_DeviceDisconnected;
        BLE.DeviceRemoved -= BLE_DeviceDisconnected;
    }

    private void DisplayStatusSprite(BLEDeviceType type, Sprite sprite)
    {
        //Find and remove all devices of this type
        for(int i=0; i<iconSpots.Count; i++)
        {
            if (iconSpots[i] != null && iconSpots[i].DeviceType == type)
            {
                // The old icon keeps animating out, but its slot is freed at once so that the new
                // icon of the same type can take it.
                iconSpots[i].Remove();
                iconSpots[i] = null;
            }
        }

        int slotIndex = GetEmptySlotIndex();
        GameObject newGO = Instantiate(statusIconPrefab);
        newGO.transform.parent = this.transform;
        // The icon spawns iconSpawnYOffset below its slot and slides up to y 0. For example, slot
        // 2 with the default spacing of 120 gives x 240.
        newGO.transform.localPosition = new Vector3(iconSpacing * slotIndex, -iconSpawnYOffset, 0.0f);
        newGO.transform.localRotation = Quaternion.identity;
        newGO.transform.localScale = Vector3.one;
        
        Vector3 desiredPos = new Vector3(iconSpacing * slotIndex, 0.0f, 0.0f);

        DeviceStatusIcon statusIcon = newGO.GetComponent<DeviceStatusIcon>();
        if (statusIcon != null)
        {
            statusIcon.Init(this, type, desiredPos);
            // If the prefab has no DeviceStatusIcon, the slot stays null and is reused later.
            iconSpots[slotIndex] = statusIcon;
        }
 
        SpriteRenderer spriteRend = newGO.GetComponent<SpriteRenderer>();
        if (spriteRend != null)
        {
            spriteRend.sprite = sprite;
        }
    }

    private int GetEmptySlotIndex()
    {
        for (int i = 0; i < iconSpots.Count; i++)
        {
            if (iconSpots[i] == null)
            {
                return i;
            }
        }

        int newIndex = iconSpots.Count;
        iconSpots.Add(null);

        return newIndex;
    }

    private void BLE_DeviceConnected(BLEDevice device)
    {
        BLEDeviceType type = device.DeviceType;
        bool displayConnected = false;

        if (type == BLEDeviceType.PenDevice)
        {
            // Only the first pen triggers the connected icon; a second pen that connects while one
            // is already connected is added silently.
            displayConnected = connectedPens.Count == 0;
            connectedPens.Add(device);
        }
        else if (type == BLEDeviceType.OtherReader)
        {
            displayConnected = connectedReaders.Count == 0;
            connectedReaders.Add(device);
        }

        if (displayConnected)
        {
            DeviceSprites deviceSprite = GetDeviceSprites(device.DeviceType);
            if (deviceSprite != null)
            {
                DisplayStatusSprite(device.DeviceType, deviceSprite.connectedSprite);
            }
        }
    }

    private void BLE_DeviceDisconnected(BLEDevice device)
    {
        // The counts are read before removal, so removing an untracked device when none were
        // connected shows nothing.
        bool penWasConnected = connectedPens.Count > 0;
        bool readerWasConnected = connectedReaders.Count > 0;

        // The device is removed from both lists because its type is only checked afterwards;
        // Remove leaves a list unchanged when the device is absent.
        connectedPens.Remove(device);
        connectedReaders.Remove(device);

        BLEDeviceType type = device.DeviceType;
        bool displayDisconnected = false;
        if (type == BLEDeviceType.PenDevice)
        {
            displayDisconnected = (connectedPens.Count == 0 && penWasConnected);
        }
        else if (type == BLEDeviceType.OtherReader)
        {
            displayDisconnected = (connectedReaders.Count == 0 && readerWasConnected);
        }

        if (displayDisconnected)
        {
            DeviceSprites deviceSprite = GetDeviceSprites(device.DeviceType);
            if (deviceSprite != null)
            {
                DisplayStatusSprite(device.DeviceType, deviceSprite.disconnectedSprite);
            }
        }
    }

    private DeviceSprites GetDeviceSprites(BLEDeviceType type)
    {
        if (deviceSprites != null)
        {
            for (int i = 0; i < deviceSprites.Length; i++)
            {
                if (deviceSprites[i].deviceType == type)
                {
                    return deviceSprites[i];
                }
            }
        }

        return null;
    }

    public void RemoveIcon(DeviceStatusIcon icon)
    {
        for (int i = 0; i < iconSpots.Count; i++)
        {
            // The match is by reference, so a destroyed old icon cannot clear the slot of a newer
            // icon that now holds it.
            if (ReferenceEquals(iconSpots[i], icon))
            {
                iconSpots[i] = null;
                break;
            }
        }
    }
}
