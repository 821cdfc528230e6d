/*
 * Steps an Animator through a story. While the current state on layer 0 is tagged idle, it shows
 * an Idle notification and fires the next trigger on Space or a left mouse click. Otherwise it
 * shows a Playing notification.
 */
using UnityEngine;

public class ProgressStory : MonoBehaviour {
	private Animator anim;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		NotificationController.Notification.DisplayTime = 0.5f;
	}
	
	// Update is called once per frame
	void Update () {
		if (anim.GetCurrentAnimatorStateInfo(0).IsTag("idle")) {
			NotificationController.Notification.DisplayNotification (null, "Idle");
			if (Input.GetKeyDown (KeyCode.Space) || Input.GetMouseButtonDown(0)) {
				anim.SetTrigger ("next");
			}
		} else {
			NotificationController.Notification.DisplayNotification (null, "Playing");
		}
	}
}
