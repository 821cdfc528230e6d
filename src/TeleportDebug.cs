/*
 * Holds a map and a list of key codes, each paired with an area key.
 */
using UnityEngine;

public class TeleportDebug : MonoBehaviour
{
    [System.Serializable]
    public class TeleportBind
    {
        public KeyCode bind;
        public string areaKey;
    }

    public Map map;
    public TeleportBind[] binds;
}
