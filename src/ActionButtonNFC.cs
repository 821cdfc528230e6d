/*
 * Relays NFC toy readings to listener GameObjects through SendMessage("NFCAction", type). Incoming
 * types go to one of two listener lists: the regular list or the extended list. Listeners register
 * into either list and are removed from both at once. Any listener whose message call throws is
 * dropped from its list during the broadcast.
 */
using System.Collections.Generic;
using UnityEngine;
using Toys;

public class ActionButtonNFC : RalvonexNFC
{
    /// <summary>
    /// Regular and extended listeners are kept apart. AddListener skips duplicates within one list,
    /// but the same object can sit in both lists.
    /// </summary>
    List<GameObject> listeners = new List<GameObject>();
    List<GameObject> extendedListeners = new List<GameObject>();

    /// <summary>
    /// Types found here are always sent to regular listeners, even though IsExtendedAction also
    /// reports them as extended.
    /// </summary>
    ToyType[] actionButtonTypes = new ToyType[]
    {
        ToyType.In_a_Bark,
        ToyType.Button,
        ToyType.MeowMeow
    };

    ToyType[] extendedButtonTypes = new ToyType[]
    {
        ToyType.Jake_the_Dog,
        ToyType.Jay,
        ToyType.Ice_King,
        ToyType.Security_Card,
        ToyType.Wok_Star,
        ToyType.Fan_Club,
        ToyType.World_Map,
        ToyType.Treasure,
        ToyType.Guest_Pass,
        ToyType.Friendship,
    };

    public void AddListener(GameObject listener, bool extended = false)
    {
        if (!extended)
        {
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }
        else
        {
            if (!extendedListeners.Contains(listener))
            {
                extendedListeners.Add(listener);
            }
        }
    }

    public void RemoveListener(GameObject listener)
    {
        if (listeners.Contains(listener))
        {
            listeners.Remove(listener);
        }

        if (extendedListeners.Contains(listener))
        {
            extendedListeners.Remove(listener);
        }
    }

    /// <summary>
    /// None is ignored. Action types go to regular listeners and extended types go to extended
    /// listeners. Any other type also falls through to regular listeners. IsAction is checked
    /// first, so the action-type branch of IsExtendedAction never decides routing here.
    /// </summary>
    protected override void OnNFCInput(ToyType type)
    {

        if (type != ToyType.None)
        {
            if (IsAction(type))
            {
                SendActionEvent(type);
            }
            else if (IsExtendedAction(type))
            {
                SendExtendedActionEvent(type);
            }
            else
            {
                SendActionEvent(type);
            }
        }
    }

    /// <summary>
    /// A listener whose SendMessage throws is removed, and i steps back so the element that moves
    /// into slot i is not skipped. For example, with listeners [A, B, C], if B throws at i=1, B is
    /// removed, i becomes 0, and the next pass reaches C at index 1.
    /// </summary>
    void SendActionEvent(ToyType actionType)
    {
        for (int i = 0; i < listeners.Count; i++)
        {
            try
            {
                listeners[i].SendMessage("NFCAction", actionType);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Error when trying to broadcast: " + e.Message + "... removing listener.");
                listeners.RemoveAt(i);
                i--;
            }
        }
    }

    void SendExtendedActionEvent(ToyType actionType)
    {

        for (int i = 0; i < extendedListeners.Count; i++)
        {
            try
            {
                extendedListeners[i].SendMessage("NFCAction", actionType);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Error when trying to broadcast: " + e.Message + "... removing extended listener.");
                extendedListeners.RemoveAt(i);
                i--;
            }
        }
    }

    bool IsAction(ToyType type)
    {
        for (int i = 0; i < actionButtonTypes.Length; i++)
        {
            if (actionButtonTypes[i] == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reports true for both action and extended types, so the extended set is a superset of the
    /// action set.
    /// </summary>
    bool IsExtendedAction(ToyType type)
    {
        if (IsAction(type))
        {
            return true;
        }

        for (int i = 0; i < extendedButtonTypes.Length; i++)
        {
            if (extendedButtonTypes[i] == type)
            {
                return true;
            }
        }
        return false;
    }
}
