/*
 * Plays the clip picked by an int story variable's current value, either one-shot through the
 * assigned AudioSource or, without one, as a global 2D sound at this object's position. The action
 * counts as done as soon as it executes, even when the variable is missing, the index is out of
 * range or the clip is null; those cases only log warnings.
 */
using UnityEngine;


public class SoundIndexStoryAction : SimpleStoryAction
{
	public AudioSource source;
	public IntStoryVariable indexVariable;
	public AudioClip[] clips;
	public float volume = 1f;


	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction(repeated);

		if ( indexVariable == null ) {
			Debug.LogWarning("SoundIndexStoryAction needs an index variable set.", this);
		}

		if ( clips.Length == 0 ) {
			Debug.LogWarning("SoundIndexStoryAction has no clips set up.", this);
		}
	}

	public override void ExecuteAction()
	{
		base.ExecuteAction();
		if ( indexVariable != null ) {
			int index = indexVariable.value;

			if ( index>=0 && index < clips.Length ) {
				AudioClip clip = clips[index];
				if ( clip != null ) {
					if ( source != null ) {
						source.PlayOneShot(clip, volume);
					}
					else {
						GlobalCustomSound.Play2DClip(clip, transform.position, volume, "global");
					}
				}
				else {
					Debug.LogWarning("Clip at index " + index + " is null.", this);
				}
			}
			else {
				Debug.LogWarning("Index out of range for array: " + index, this);
			}
		}
		else {
			Debug.LogWarning("No index variable set!", this);
		}
	}

	/// <summary>
	/// Reports an error when the base check does, when no index variable is set, or when the clip
	/// array is empty.
	/// </summary>
	public override bool EvaluateErrors()
	{
		if ( base.EvaluateErrors() ) {
			return true;
		}
		
		if ( indexVariable == null ) {
			return true;
		}
		
		if ( clips.Length == 0 ) {
			return true;
		}

		return false;
	}
}
