/*
 * Counts lifeTime down in unscaled time, so it also expires while Time.timeScale is zero. It then
 * hides itself, and destroys its GameObject once the hide completes.
 */
using UnityEngine;


public class TemporaryGUIObject : GUIObject {

	public float lifeTime		= 5F;




	private void Update () {
		this.lifeTime -= Time.unscaledDeltaTime;

		if (this.lifeTime <= 0F) {
			this.Hide( true );
		}
	}


	protected override void OnHidden () {
		Destroy( this.gameObject );
	}
}
