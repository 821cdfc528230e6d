/*
 * Story variable holding a GameObject plus a linked SpawnStoryAction; any new value, whether set
 * through the property or SetValue, clears that link.
 */
using UnityEngine;

public class GameObjectVariable : StoryVariable
{
	[SerializeField]
	private GameObject value;

	public GameObject Value { get { return this.value; } set { this.value = value; this.SpawnAction = null; } }
	public SpawnStoryAction SpawnAction { get; set; }

	public override object GetValue()
	{
		return this.value;
	}

	/// <summary>
	/// Non-GameObject values, null included, return false and leave the variable unchanged.
	/// </summary>
	public override bool SetValue(object val)
	{
		if (val is GameObject)
		{
			this.value = val as GameObject;
			this.SpawnAction = null;
			return true;
		}
		return false;
	}
}
