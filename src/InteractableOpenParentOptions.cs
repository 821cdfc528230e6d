/*
 * On interaction, opens the parent options window unless the parent lock is open; either way the
 * interaction counts as handled.
 */
using UnityEngine;

public class InteractableOpenParentOptions : InteractibleObject
{
	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
		if (!FarmGUIController.instance.ParentLock.isOpen)
		{
			OpenParentOptionsCallback();
		}
		return true;
	}

	private void OpenParentOptionsCallback()
	{
		FarmGUIController.instance.Parents.parentOptions.DisplayWindow(string.Empty);
	}
}
