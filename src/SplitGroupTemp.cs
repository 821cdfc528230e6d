/*
 * Tags an object with a group name; it has no behavior of its own.
 */
using UnityEngine;

[AddComponentMenu("")]
public class SplitGroupTemp : MonoBehaviour
{
    public string groupName;
}
