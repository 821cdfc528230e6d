/*
 * Holds inspector-set animator parameter names grouped by parameter type, with no logic.
 */
using UnityEngine;

public class AnimParams : MonoBehaviour
{
    public string[] boolParams;
    public string[] floatParams;
    public string[] intParams;
    public string[] triggerParams;
}
