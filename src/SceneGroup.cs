/*
 * Registers a scene group by name in a static registry when it starts and removes it when
 * disabled, so other code can find it with FindGroup. On start it builds a path-to-object map from
 * its serialized tracked objects and attaches its own reference links. It also has every other
 * loaded group attach links for its name, then sends a loaded message to each registered listener;
 * disabling sends the matching unloaded message.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class SceneGroup : MonoBehaviour
{
    [System.Serializable]
    public class TrackedObject
    {
        public string path;
        public GameObject obj;
    }

    /// <summary>
    /// Key in the static registry and the name passed when other groups attach their links for this
    /// one.
    /// </summary>
    [SerializeField] private string groupName;
    [SerializeField] private TrackedObject[] mappedObjects;
    [SerializeField] private ReferenceManager.Link[] links;
    [SerializeField] private bool onlyAttachNullLinks = true;

    const string SceneLoadedEvent = "OnLoadedSceneGroup";
    const string SceneUnloadedEvent = "OnUnloadedSceneGroup";

    /// <summary>
    /// Built in Start from mappedObjects; a later entry with the same path overwrites an earlier
    /// one.
    /// </summary>
    Dictionary<string, GameObject> pathToObject = new Dictionary<string, GameObject>();

    /// <summary>
    /// Shared by all groups: each registers on Start and is removed on disable.
    /// </summary>
    static Dictionary<string, SceneGroup> s_loadedGroups = new Dictionary<string, SceneGroup>();
    static List<GameObject> s_listeners = new List<GameObject>();

    private void Start()
    {
        // Dictionary.Add throws when a group of the same name is already registered, and the rest
        // of Start then does not run.
        s_loadedGroups.Add(groupName, this);
        for (int i = 0; i < mappedObjects.Length; ++i)
        {
            TrackedObject tobj = mappedObjects[i];
            pathToObject[tobj.path] = tobj.obj;
        }
        // Only the dictionary is used after this.
        mappedObjects = null;
        AttachExternalReferencesOnLoad();
        BroadcastEvent(SceneLoadedEvent);
    }

    /// <summary>
    /// Also runs when the object is destroyed, which is how the runtime scene manager removes a
    /// group. Start runs once, so re-enabling does not register the group again.
    /// </summary>
    private void OnDisable()
    {
        s_loadedGroups.Remove(groupName);
        BroadcastEvent(SceneUnloadedEvent);
    }

    /// <summary>
    /// Builds a slash path from the group's root down: child B under A under the group object gives
    /// "A/B".
    /// </summary>
    string GetGroupPath(Transform transform)
    {
        if(transform.parent != null && transform.parent != this.transform)
        {
            return GetGroupPath(transform.parent) + '/' + transform.name;
        }
        else
            return transform.name;
    }

    public void AttachExternalReferences()
    {
        ReferenceManager.AttachReferences(links, onlyAttachNullLinks);
    }

    public void AttachExternalReferences(string groupName)
    {
        ReferenceManager.AttachReferences(groupName, links, onlyAttachNullLinks);
    }

    public static void AttachAllExternalReferences()
    {
        foreach (KeyValuePair<string, SceneGroup> pair in s_loadedGroups)
        {
            pair.Value.AttachExternalReferences();
        }
    }

    public static void AttachAllExternalReferences(string groupName)
    {
        foreach (KeyValuePair<string, SceneGroup> pair in s_loadedGroups)
        {
            if (pair.Key != groupName)
                pair.Value.AttachExternalReferences(groupName);
        }
    }

    /// <summary>
    /// First attaches this group's own links, then has every other loaded group attach its links
    /// for this group's name.
    /// </summary>
    private void AttachExternalReferencesOnLoad()
    {
        AttachExternalReferences();
        AttachAllExternalReferences(groupName);
    }

    public GameObject FindObject(string path)
    {
        GameObject gameObj;
        if (TryFindObject(path, out gameObj))
            return gameObj;
        else
            return null;
    }

    public bool TryFindObject(string path, out GameObject gameObj)
    {
        return pathToObject.TryGetValue(path, out gameObj);
    }

    public static SceneGroup FindGroup(string groupName)
    {
        SceneGroup group;
        if (TryFindGroup(groupName, out group))
            return group;
        else
            return null;
    }

    public static bool TryFindGroup(string groupName, out SceneGroup group)
    {
        return s_loadedGroups.TryGetValue(groupName, out group);
    }

    public static void AddListener(GameObject listener)
    {
        if (!s_listeners.Contains(listener))
        {
            s_listeners.Add(listener);
        }
    }

    public static void RemoveListener(GameObject listener)
    {
        s_listeners.Remove(listener);
    }

    /// <summary>
    /// Sends the message to each listener with this group as argument. Destroyed listeners compare
    /// equal to null and are removed by index after the loop, in reverse so earlier indices stay
    /// valid. If a receiver removes listeners during the call, the count is re-read and the index
    /// steps back once.
    /// </summary>
    void BroadcastEvent(string methodName)
    {
        List<int> listenersForRemoval = null;
        int listenerCount = s_listeners.Count;
        for (int i = 0; i < listenerCount; i++)
        {
            if (s_listeners[i] != null)
            {
                s_listeners[i].SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
                if (s_listeners.Count < listenerCount)
                {
                    listenerCount = s_listeners.Count;
                    --i;
                }
            }
            else
            {
                if (listenersForRemoval == null)
                {
                    listenersForRemoval = new List<int>();
                }
                listenersForRemoval.Add(i);
            }
        }
        if (listenersForRemoval != null)
        {
            for (int j = listenersForRemoval.Count - 1; j >= 0; j--)
            {
                s_listeners.RemoveAt(listenersForRemoval[j]);
            }

            listenersForRemoval.Clear();
        }
    }
}
