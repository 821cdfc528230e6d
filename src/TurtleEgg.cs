using UnityEngine;

/// <summary>
/// Sinks until grounded, then after aliveTime (or on interaction) spawns a baby turtle and removes
/// itself.
/// </summary>
public class TurtleEgg : InteractibleObject
{
	public Transform eggTransform;
	
	/// <summary>
	/// The baby turtle prefab to spawn
	/// </summary>
	public GameObject babyTurtlePrefab;
	
	/// <summary>
	/// The turtle alive time.
	/// </summary>
	public float aliveTime = 30.0f;

	/// <summary>
	/// Timer for how long the turtle has been alive for.
	/// </summary>
	private float aliveTimer = 0.0f;
	
	/// <summary>
	/// Timer for how long to keep the object around before deleting
	/// </summary>
	private float removeTimer = 0.0f;
	
	/// <summary>
	/// Whether to remove the egg
	/// </summary>
	private bool removeEgg = false;
	
	void Start()
	{
		base.Start();
		this.aliveTimer = 0.0f;
		this.removeTimer = 0.0f;
		this.removeEgg = false;
	}
	
	/// <summary>
	/// Each frame sinks at 0.5 units per second until the ground ray hits; removal then sinks
	/// eggTransform at 0.75 and destroys after 1 second.
	/// </summary>
	void Update ()
	{
		base.Update();
		if(!this.removeEgg)
		{
			// Translate into the ground
			if(this.IsAtGround() == false)
				this.transform.Translate(new Vector3(0.0f, -0.5f, 0.0f) * Time.deltaTime, Space.World);
			
			// Update alive timer
			this.aliveTimer += Time.deltaTime;
			
			// Remove egg and spawn baby turtle
			if(this.aliveTimer >= this.aliveTime)
			{
				// The removeEgg flag makes the spawn happen once, whether by timeout or by
				// interaction.
				this.removeEgg = true;
				
				// Spawn baby turtle
				if(this.babyTurtlePrefab)
					this.SpawnBabyTurtle();
			}
		}
		else
		{
			// Egg is removing: do removing things
			this.removeTimer += Time.deltaTime;
			
			// Animate transform out
			this.eggTransform.Translate(new Vector3(0.0f, -0.75f, 0.0f) * Time.deltaTime, Space.World);
			
			// Remove object
			if(this.removeTimer > 1.0f)
				Destroy(this.gameObject);
		}
	}
	
	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
		if(!this.removeEgg)
		{
			this.removeEgg = true;
			
			// Spawn baby turtle
			if(this.babyTurtlePrefab)
				this.SpawnBabyTurtle();
			
			return base.OnPlayerInteraction(playerObject, interactPos);
		}
		
		return false;
	}
	
	private bool IsAtGround()
	{
		// Grounded means a collider within 0.15 units below the pivot. The ray can hit the
		// object's own collider.
		return (Physics.Raycast(new Ray(base.transform.position, Vector3.down), 0.15f));
	}

	private void SpawnBabyTurtle()
	{
		Instantiate(babyTurtlePrefab, base.transform.position, Quaternion.identity);
	}
}
