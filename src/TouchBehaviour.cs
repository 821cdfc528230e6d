using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A container that defines basic behaviour of a game object by defining its parameters and <code>receivers</code>.
/// <para>
/// In other scripts, use TouchBehaviour.Get with a gameObject or component of a gameObject to retrieve the
/// appropriate TouchBehaviour component. If the object has none, a shared default TouchBehaviour with default
/// values is returned.
/// </para> 
/// </summary>
public class TouchBehaviour : MonoBehaviour
{
    /// <summary>
    /// An alpha value above which tapping overlapping spheres in this group is disabled.
    /// </summary> 
    public float alphaLimit = 0.9f;
    /// <summary>
    /// A pixel value above which a centrifuge does not register taps and give up, i.e. revert its rotation back.
    /// </summary> 
    public float tapDistanceLimit = 10f;
    /// <summary>
    /// Defaults to false, as C# fields do.
    /// </summary>
    public bool draggable;
    /// <summary>
    /// This container's receivers respond to any events in this container. 
    /// </summary>
    public List<GameObject> receivers;
    /// <summary>
    /// Message sent to receivers for events matching <code>receiveFlags</code>. If none is given, the name of the
    /// received flag is appended to the word On.
    /// </summary>
    public string receiveMessage = string.Empty;
    /// <summary>
    /// Type of touch events this group of spheres reacts to and distributes to its receivers,
    /// like a tap, hold, etc.
    /// </summary>
    public TouchFlag receiveFlags = TouchFlag.Tap;
    
    void OnTouch(TouchEvent ev)
    {      
        // Only forward events whose flag matches receiveFlags, and only if there are receivers
        if (receivers.Count > 0 && (ev.flag & receiveFlags) != (TouchFlag) 0)
        {
            string message = receiveMessage;
            // empty string used as wildcard, this is the only way to distribute the same flag as it was received
            if(string.IsNullOrEmpty(message))
            {
                // Enum.GetName returns null when ev.flag combines several flags, so the message is
                // then just "On".
                message = "On" + System.Enum.GetName(typeof(TouchFlag), ev.flag);
            }
            foreach (var o in receivers)
            {
                // SendMessage requires a receiver on the target by default, so a receiver with no
                // matching method logs an error.
                o.SendMessage(message);
            }
        }
    }

    private static TouchBehaviour defaultTouchBehaviour;

    public static TouchBehaviour Get(Component c)
    {
        return TouchBehaviour.Get(c.gameObject);
    } 

    public static TouchBehaviour Get(GameObject o)
    {
        // All objects without their own component share one default instance, so changing its
        // fields affects every such object.
        var getter = o.GetComponent<TouchBehaviour>();
        if (getter == null)
        {
            // Unity overloads == for destroyed objects, so a default whose GameObject was
            // destroyed (for example on scene unload) compares equal to null here and a fresh one
            // is created.
            if (defaultTouchBehaviour == null)
            {
                GameObject defaultObject =
                    new GameObject("Default TouchBehaviour", typeof (TouchBehaviour));
                defaultTouchBehaviour = defaultObject.GetComponent<TouchBehaviour>();
            }
            return defaultTouchBehaviour;
        }
        return getter;
    }
}
