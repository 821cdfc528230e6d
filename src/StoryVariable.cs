/*
 * Abstract story value read and written as an untyped object.
 */
using UnityEngine;


public abstract class StoryVariable : MonoBehaviour {
    public abstract object GetValue();
    public abstract bool SetValue(object val);
}
