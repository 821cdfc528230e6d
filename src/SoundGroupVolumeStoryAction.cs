using UnityEngine;


/// <summary>
/// Sets the volume of a SoundGroup. The changes in volume will be interpolated or not.
/// Affects the global volume of sounds that are attached to particular AudioSources.
/// </summary>
public class SoundGroupVolumeStoryAction : SimpleStoryAction
{
	/// <summary>
	/// Group names are not validated by SoundGroup, so a typo is silently ignored.
	/// </summary>
	public string groupName = "global";
	public float newVolume = 1f;
	public bool interpolateVolume = true;
	public float interpolationTime = 1f;
	public bool resetAtDeinitialize = true;

	private float resetVolume;


	// Public methods

	/// <summary>
	/// Stores the current volume and sets the new volume for the group.
	/// </summary>
	public override void ExecuteAction()
	{
		// Store old volume and set new one.
		// SoundGroup method don't check if the supplied group name exists.
		base.ExecuteAction();
		if (resetAtDeinitialize)
		{
			// The volume is captured on each run, so a repeated run restores the volume that
			// existed just before it.
			resetVolume = SoundGroup.GetGroupUnscaledVolume(groupName);
		}
		if (interpolateVolume)
		{
			// With interpolation, the action is done at once while the volume keeps changing over
			// interpolationTime.
			SoundGroup.InterpolateSetGroupVolume(groupName, newVolume, interpolationTime);
		}
		else
		{
			SoundGroup.SetGroupVolume(groupName, newVolume);
		}
	}

	/// <summary>
	/// Resets the volume to what it was before.
	/// </summary>
	public override void DeinitializeAction(bool reset = false)
	{
		// The stored volume is restored only when ExecuteAction ran and stored it.
		if (resetAtDeinitialize && IsActionDone())
		{
			if (interpolateVolume)
			{
				SoundGroup.InterpolateSetGroupVolume(groupName, resetVolume, interpolationTime);
			}
			else
			{
				SoundGroup.SetGroupVolume(groupName, resetVolume);
			}
		}
		base.DeinitializeAction(reset);
	}
}
