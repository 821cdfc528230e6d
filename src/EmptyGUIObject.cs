using UnityEngine;

/// <summary>
/// Empty GUI object.
/// </summary>
public class EmptyGUIObject : GUIObject
{
}
