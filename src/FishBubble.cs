/*
 * A physics bubble that drifts after an initial forward push and pops when the player interacts
 * with it, when it hits something after popFromCollisionTime seconds, or after
 * automaticallyPopTime seconds. Popping destroys the object and plays an optional sound and
 * particle effect where it was.
 */
using UnityEngine;

public class FishBubble : InteractibleObject
{
  public AudioClip popSound;
  public GameObject popParticleEffect;
  public float initialForwardVelocity = 10.0f;
  public float popFromCollisionTime = 1.0f;
  public float automaticallyPopTime = 15.0f;
  public float randomForceAmount = 0.5f;

  /// <summary>
  /// Seconds since Start, used both for the timed pop and for the collision grace period.
  /// </summary>
  private float aliveTimer = 0.0f;
  
  public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
  {
    this.Pop();
    return(true);
  }

  // Use this for initialization
  protected void Start ()
    {
        base.Start();
        this.aliveTimer = 0.0f;
        // VelocityChange ignores mass, so the bubble starts at initialForwardVelocity units per
        // second along its facing.
        this.GetComponent<Rigidbody>().AddForce(this.transform.forward * this.initialForwardVelocity, ForceMode.VelocityChange);
    }
	
  // Update is called once per frame
  protected void Update ()
  {
    base.Update();
    this.aliveTimer += Time.deltaTime;
    if(this.aliveTimer >= this.automaticallyPopTime)
    {
      this.Pop();
    }

    //Add random forces on random axes
    this.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.onUnitSphere, ForceMode.Force);
  }

  private void OnCollisionEnter(Collision collision)
  {
    // With the default of 1 second, collisions in the first second are ignored, so a bubble that
    // spawns touching something does not burst at once.
    if(this.aliveTimer >= this.popFromCollisionTime)
    {
      this.Pop();
    }
  }

  private void Pop()
  {
    // Destroy takes effect at the end of the frame, so the transform is still readable below.
    Destroy(this.gameObject);
    
    if(this.popSound != null)
    {
      GlobalCustomSound.PlayClipAtPoint(this.popSound, this.transform.position, 1, 10.0f, 250, 93, 1, "global");
    }
    
    if(this.popParticleEffect != null)
    {
      Instantiate(this.popParticleEffect, this.transform.position, this.popParticleEffect.transform.rotation);        
    }
  }
}
