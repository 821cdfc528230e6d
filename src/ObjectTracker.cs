/*
 * Keeps a static registry from names to trackers, which other code queries with Find. An enabled
 * tracker claims its objectName if that name is free. If the name is taken and allowQueue is set,
 * the tracker waits in a shared queue. When the holder is disabled, the first queued tracker with
 * the same name takes over the entry. registerName holds the name a tracker currently owns and is
 * null while it owns none.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectTracker : MonoBehaviour
{
    // This should by dynamic... BUT could possibility create duplicates.
    private static Dictionary<string, ObjectTracker> trackers = new Dictionary<string, ObjectTracker>();
    private static List<ObjectTracker> queuedTrackers = new List<ObjectTracker>();

    public string objectName;
    public bool allowQueue;

    public bool isVisible = true;

    string registerName;
    bool inQueue;

    void OnEnable()
    {
        Register();
    }

    void OnDisable()
    {
        // A queued tracker owns no entry, so leaving the queue is all it needs.
        if (inQueue)
        {
            inQueue = false;
            queuedTrackers.Remove(this);
        }

        if (registerName != null)
        {
            bool removedReplacement = false;
            for (int i = 0; i < queuedTrackers.Count; i++)
            {
                if (queuedTrackers[i].objectName == registerName)
                {
                    Debug.Log("Found replacement [" + objectName + "] in the queue.", queuedTrackers[i]);

                    trackers[registerName] = queuedTrackers[i];    
                    queuedTrackers[i].registerName = registerName;
                    queuedTrackers[i].inQueue = false;
                    queuedTrackers.RemoveAt(i);

                    removedReplacement = true;
                    break;
                }
            }

            if (removedReplacement == false)
            {
                trackers.Remove(registerName);
            }
            registerName = null;
        }
    }

    public void Register()
    {
        TryRegister(true);
    }

    /// <summary>
    /// Returns true when the tracker claims the name or joins the queue. Returns false when
    /// objectName is empty, when this tracker already owns a name, or when another tracker holds
    /// the name and queuing is off.
    /// </summary>
    public bool TryRegister(bool printWarnings)
    {
        if (string.IsNullOrEmpty(objectName) == false && registerName == null)
        {
            if (trackers.ContainsKey(objectName) == false)
            {
                registerName = objectName;
                trackers[registerName] = this;

                return true;
            }
            else if (allowQueue)
            {
                inQueue = true;
                queuedTrackers.Add(this);

                if (printWarnings == true)
                {
                    Debug.Log("Object [" + objectName + "] has been placed in a queue.", this);
                }
                return true;
            }
            else
            {
                registerName = null;
            
                if (printWarnings == true)
                {
                    Debug.LogWarning("An object is already registered with the same name: " + objectName, this);
                    Debug.Log(@"The other object (referred to message above). Click on me.", trackers[objectName]);
                }
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null when no tracker owns the name. Queued trackers cannot be found until they are
    /// promoted.
    /// </summary>
    public static ObjectTracker Find(string objectName)
    {
        ObjectTracker tracker = null;
        if (trackers.TryGetValue(objectName, out tracker))
        {
            return tracker;
        }
        return null;
    }
}
