/*
 * Plays a random emote from emoteSelection on the Animator at random intervals while enabled. The
 * first emote comes after 0.1 to 4 seconds and later ones every 2 to 4 seconds, and disabling
 * cancels the schedule and clears emote state.
 */
using UnityEngine;


public class ToyRandomAnimation : MonoBehaviour {

	private Animator animator;
	public EmoteIDs[] emoteSelection;




	private void OnEnable () {
		this.animator = this.GetComponent<Animator>();
		this.Invoke( "NextAnimation", Random.Range( 0.1F, 4.0F ) );
	}


	private void OnDisable () {
		this.CancelInvoke();

		// The reset runs only with a valid avatar, and warnings are muted so missing parameters do
		// not log.
		if (this.animator != null && this.animator.avatar != null && this.animator.avatar.isValid) {
			this.animator.logWarnings = false;
			this.animator.ResetTrigger( "EmoteTrigger" );
			this.animator.SetBool( "EmoteLooping", false );
			this.animator.logWarnings = true;
		}
	}


	private void NextAnimation () {
		if (this.emoteSelection.Length > 0) {
			EmoteIDs emote = this.emoteSelection[ Random.Range( 0, this.emoteSelection.Length ) ];

			this.animator.SetTrigger( "EmoteTrigger" );
			this.animator.SetInteger( "EmoteID", (int) emote );
			// Only Dancing loops; every other emote plays once.
			this.animator.SetBool( "EmoteLooping", (emote == EmoteIDs.Dancing ? true : false) );
		}

		// Reschedules even when emoteSelection is empty, so the loop keeps running until disabled.
		this.Invoke( "NextAnimation", Random.Range( 2.0F, 4.0F ) );
	}
}
