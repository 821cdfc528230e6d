using UnityEngine;

/// <summary>
/// Trigger volume that stops a tagged creature for returnInSecs before it walks back down.
/// </summary>
public class NemieResetTrigger : MonoBehaviour {

	/// <summary>
	/// The nemie's speed will be reduced to 0 for this amount of time.
	/// The Nemie will then walk down to their post path level timeout.
	/// </summary>
	public float returnInSecs = 0.5f;

	void OnTriggerEnter(Collider collider)
	{
		// The tag check skips the component lookup for every other collider.
		if(collider.CompareTag("Nemie"))
		{
			Nemie nemie = collider.GetComponent<Nemie>();
			if(nemie != null)
			{
				nemie.NemieResetBouncing(returnInSecs);
			}
		}
	}
}
