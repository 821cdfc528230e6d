/*
 * A serializable identifier for an action area, made of a key, a story book and an ID that only
 * the same assembly can set.
 */
using System;
using Analytics;
using UnityEngine;

[System.Serializable]
public class ActionAreaID
{
    [SerializeField]
    public string key;

    [SerializeField]
    public string storyBook;

    public string ID
    {
        get { return id; }
        internal set { id = value; }
    }

    [SerializeField]
    private string id;

    /// <summary>
    /// True only when the key has zero length; storyBook and id are not checked.
    /// </summary>
    public bool Empty
    {
        get { return key.Length == 0; }
    }
}
