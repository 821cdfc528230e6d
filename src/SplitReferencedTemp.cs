/*
 * Tags an object with a group name and a path; it has no behavior.
 */
using UnityEngine;

[AddComponentMenu("")]
public class SplitReferencedTemp : MonoBehaviour
{
    public string groupName;
    public string groupPath;
}
