/*
 * Moves the object along scrollAxis at scrollSpeed. Once its position projected on that axis
 * reaches repeatWidth, it jumps back by twice that width: with repeatWidth 100, a projection of
 * 100 becomes -100.
 */
using UnityEngine;


public class TestScrollGround : MonoBehaviour {

	public float		repeatWidth			= 100F;
	public int			repeatCount			= 3;
	public float		scrollSpeed			= 10F;
	public Vector3		scrollAxis			= -Vector3.forward;



	private void Update () {
		this.transform.position += this.scrollAxis * this.scrollSpeed * Time.deltaTime;

		float scrollPos = Vector3.Dot( this.transform.position, this.scrollAxis );
		if (scrollPos >= this.repeatWidth) {
			this.transform.position -= this.scrollAxis * this.repeatWidth * 2F;
		}
	}
}
