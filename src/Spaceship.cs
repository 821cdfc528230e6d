/*
 * Moves an object along a Track in three states. At idle it sits at the path start. On the first
 * player interaction it flies, accelerating toward maxSpeed and stepping along the path each
 * frame, while further interactions multiply its speed. At the path end it lands by moving
 * straight back to the start at falling speed, then returns to idle. Each state switch sets the
 * animator bools "flying", "landing" and "idle" and starts or stops the particle systems and the
 * looping flight audio.
 */
using System.Linq;
using UnityEngine;

public class Spaceship : InteractibleObject {
    public Track spaceshipPath;
    public float maxSpeed = 5f;
    public float acceleration= 0.8f;
    public float interactionSpeedModifier=1.5f;
    public float landingSpeed=1f;
    public float rotationSpeed = 30f;
    public float pathStepSize=0.01f;

    public ParticleSystem ThrustingParticles;
    public ParticleSystem IdleParticles;
    public ParticleSystem LandingParticles;
    public AudioClip flyingAudio;

    private float currentRocketSpeed;
    private float pathPosition;
    private FarmCamera.CameraTarget[] oldTargets;
    private Animator animator;

    private bool flying;
    private bool landing;


	// Use this for initialization
	void Start () {
      base.Start();
      animator = gameObject.GetComponentInChildren<Animator>();
	  animator.logWarnings = false;
	  SetIdle();

	}

	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
	  // While idle or landing, an interaction starts flight and returns the base result. While
	  // flying it multiplies the speed, e.g. 2 × 1.5 = 3, and the next Update clamps it to
	  // maxSpeed.
	  if (!flying)
	  {
	    SetFlying();
	    return base.OnPlayerInteraction(playerObject, interactPos);
	  }
	  currentRocketSpeed*=interactionSpeedModifier;
        return true;
	}

	/// <summary>
	/// Places the object at path position 0, facing toward the point pathStepSize further along,
	/// and stops all motion.
	/// </summary>
	void SetIdle()
    {
      pathPosition = 0;
      float dynamicStepSize = pathPosition + pathStepSize;
      Vector3 pos = spaceshipPath.GetWorldPositionAtIndex(pathPosition);
      Vector3 nextPos= spaceshipPath.GetWorldPositionAtIndex(dynamicStepSize);
      Vector3 dif = nextPos - pos;
      //makes the path direction between those two locations
      dif = Vector3.Normalize(dif);
      transform.position = pos;
      transform.rotation = Quaternion.LookRotation(dif);
      

	  currentRocketSpeed = 0;

      flying = false;
      landing = false;
	  if (animator != null)
	  {
      animator.SetBool("flying",false);
	  animator.SetBool("landing", false);
	  animator.SetBool("idle", true);
	  }
	  if (ThrustingParticles != null)
	  {
	    ThrustingParticles.Stop();
	  }
	  if (IdleParticles != null)
	  {
	    IdleParticles.Play();
	  }
	  if (LandingParticles != null)
	  {
	    LandingParticles.Stop();
	  }
	  if (GetComponent<AudioSource>() != null)
	  {
	    GetComponent<AudioSource>().Stop();
	  }
	}

    void SetFlying()
    {
      flying = true;
      landing = false;
      if (animator != null)
      {
	    animator.SetBool("flying", true);
	    animator.SetBool("landing", false);
	    animator.SetBool("idle", false);
      }
	  if (ThrustingParticles != null)
      {
          ThrustingParticles.Play();
	  }
	  if (IdleParticles != null)
	  {
        IdleParticles.Stop();
	  }
	  if (LandingParticles != null)
	  {
	    LandingParticles.Stop();
	  }
	  if (flyingAudio != null && GetComponent<AudioSource>() != null)
	  {
	    GetComponent<AudioSource>().clip = flyingAudio;
	    GetComponent<AudioSource>().loop = true;
	    GetComponent<AudioSource>().Play();
      }
    }

    void SetLanding()
    {
      flying = false; 
      landing = true; 
      if (animator != null)
      {
		animator.SetBool("flying", false);
		animator.SetBool("landing", true);
		animator.SetBool("idle", false);
      }
	  // The thrust and landing particles are swapped only when both systems exist.
	  if (ThrustingParticles != null && LandingParticles!=null)
	  {
	    ThrustingParticles.Stop();
	    LandingParticles.Play();
	  }
	  if (IdleParticles != null)
	  {
	    IdleParticles.Stop();
	  }
    }
	
	// Update is called once per frame
	void Update () {
      base.Update();
      if (flying)
      {
        // Speed grows by acceleration per second and is kept between 0 and maxSpeed.
        currentRocketSpeed += acceleration * Time.deltaTime;
        currentRocketSpeed = Mathf.Clamp(currentRocketSpeed, 0, maxSpeed);
        Vector3 dif = Vector3.zero;
        Vector3 pos = transform.position;
        {
	        int failsafe=0;
	        int maxIterations = 500;
	        // Advances pathPosition in small increments until the path point is at least this
	        // frame's travel distance from the current position, e.g. speed 2 at 0.02 seconds
	        // needs 0.04 units. The step may land slightly past that distance, and the loop stops
	        // after 500 increments.
	        while (dif.magnitude < currentRocketSpeed * Time.deltaTime && failsafe<maxIterations)
	        {
	          pathPosition += (pathStepSize) * Time.deltaTime;
	          pathPosition = spaceshipPath.WrapS(pathPosition);
	          float pathPositionF = pathPosition + pathStepSize;
	          float pathPositionB = pathPosition - pathStepSize;
	          Vector3 posB = spaceshipPath.GetWorldPositionAtIndex(pathPositionB);
	          Vector3 pos1 = spaceshipPath.GetWorldPositionAtIndex(pathPosition);
	          Vector3 posF = spaceshipPath.GetWorldPositionAtIndex(pathPositionF);
	          Vector3 dif2 = posF - posB;
	          dif2 = Vector3.Normalize(dif2);
	          dif = pos1 - pos;
	          failsafe++;
	        }
        }
	    pos += dif;
        transform.position = pos;

	    Quaternion targetRot = Quaternion.LookRotation(dif.normalized);
	    transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, rotationSpeed * Time.deltaTime);

	    // Leaving the path end switches to landing, which carries the object back to the path
	    // start.
	    if (pathPosition >= spaceshipPath.splinePathLength)
	    {
	        SetLanding();
	    }


      }
      else if(landing)
      {
	    currentRocketSpeed -= acceleration * Time.deltaTime;
	    // Speed falls but never below landingSpeed, so the return to the start always finishes.
	    currentRocketSpeed = Mathf.Clamp(currentRocketSpeed, landingSpeed, maxSpeed);

        float dynamicStepSize = pathStepSize; //amount the rocket can be away from the path
	    Vector3 pos = spaceshipPath.GetWorldPositionAtIndex(0);
	    Vector3 nextPos = spaceshipPath.GetWorldPositionAtIndex(dynamicStepSize);
	    Vector3 dif = nextPos - pos; //makes the path direction between those two locations
	    dif = Vector3.Normalize(dif);
	    Quaternion targetRot = Quaternion.LookRotation(dif);

	    transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, rotationSpeed * Time.deltaTime);

	    // Distance measured before this frame's move. Once it is under 0.05 the object snaps to
	    // the start and goes idle.
	    Vector3 difToBase = transform.position - pos;

	    transform.position = Vector3.MoveTowards(transform.position, pos, currentRocketSpeed * Time.deltaTime);
        

	    if (difToBase.magnitude < 0.05f)
	    {
	      transform.position = pos;
	      SetIdle();
	    }


      }
      if (animator != null)
      {
        // The animator receives the current speed every frame in every state.
        animator.SetFloat("speed",currentRocketSpeed);
      }
   }
}
