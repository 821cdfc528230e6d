/*
 * Self-destroying timer: the object is destroyed once its lifetime counts below zero, and static
 * methods act on the most recent instance.
 */
using UnityEngine;

public class DestroyMe : MonoBehaviour
{
	public float lifeTime;
	/// <summary>
	/// Set in Awake, so with several instances this points at the last one awoken.
	/// </summary>
	private static DestroyMe me;
	private float lifeTimeLength;
	
	private bool timerActive;
	
	void Awake()
	{
		me = this;
		// Keeps the starting lifetime so ResetTime can restore it.
		lifeTimeLength = lifeTime;
		
		timerActive = true;
	}

	void Update ()
	{
		if( timerActive )
		{
			lifeTime -= Time.deltaTime;
			
			if( lifeTime < 0 )
				Destroy(gameObject);
		}
	}
	
	public static void DestroyMeNow()
	{
		Destroy(me.gameObject);
	}
	
	
	public static void ResetTime()
	{
		me.lifeTime = me.lifeTimeLength;
	}
	
	public static void Active(bool timerActive)
	{
		me.timerActive = timerActive;
	}
}
