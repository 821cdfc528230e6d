/*
 * Holds the shared interaction behaviour that the interactable classes here build on, along with a
 * jet controller and a jump mover. OnPlayerInteraction shows a localized notification, plays a 2D
 * sound, swaps the renderers to a randomly picked material and sends an analytics event; Update
 * undoes timed swaps. FakeInteraction and NFCAction replay the same path for the current active
 * character without analytics. JetController toggles a hatch animator bool and engine particles
 * with sounds. JumpBehaviour moves its transform from a start point to a destination over
 * jumpTime, in a straight line or along a four-point spline.
 */
using System;
using UnityEngine;

public class InteractibleObject : MonoBehaviour
{
	[Serializable]
	public class MaterialUpdate
	{
		public Material material;

		public bool useTimer;

		public float activeTime;
	}

	private const string InteractionAnalyticsId = "Interaction";

	public AudioClip interactionSound;

	public Sprite interactionIcon;

	public Renderer[] interactionRenderers;

	public MaterialUpdate[] interactionMaterials;

	private Material defaultMaterial;

	private Material resetMaterial;

	private float resetTimer;

	private bool isInteractionFaked;

	public string interactionText = string.Empty;

	public string analyticEventName = string.Empty;

	private int lastMaterialIndex = -1;

	public Toys.ToyType inputToyType
	{
		get;
		set;
	}

	protected void Start()
	{
		if (interactionRenderers.Length > 0)
		{
			// The first renderer's material is what timed swaps return to; with no renderers it
			// stays null, and a null resetMaterial means Update never restores anything.
			defaultMaterial = interactionRenderers[0].sharedMaterial;
		}
	}

	protected void Update()
	{
		// A non-null resetMaterial means a timed swap is pending; with activeTime 2, the default
		// comes back after about two seconds of frames.
		if (resetMaterial != null)
		{
			resetTimer -= Time.deltaTime;
			if (resetTimer <= 00f)
			{
				SetMaterial(resetMaterial);
				resetMaterial = null;
				resetTimer = 0f;
			}
		}
	}

	public void FakeInteraction()
	{
		PlayerManager.SpawnedCharacterInfo currentActiveCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		// The flag is set only for this call so the analytics branch skips the replayed
		// interaction; subclass overrides reach that check through their base call.
		isInteractionFaked = true;
		OnPlayerInteraction(currentActiveCharacter.characterObject, base.transform.position);
		isInteractionFaked = false;
	}

	public virtual bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
		if (interactionText != null && interactionText.Length > 0)
		{
			NotificationController.Notification.DisplayNotification(interactionIcon, Localization.LT(interactionText));
		}
		if (interactionSound != null)
		{
			GlobalCustomSound.Play2DClip(interactionSound, Vector3.zero, 1f, "global");
		}
		if (interactionMaterials != null && interactionMaterials.Length > 0)
		{
			MaterialUpdate materialUpdate = Utility.Random<MaterialUpdate>(interactionMaterials, ref lastMaterialIndex);
			if (materialUpdate != null)
			{
				UpdateMaterial(materialUpdate);
			}
		}
		if (!isInteractionFaked && !string.IsNullOrEmpty(analyticEventName))
		{
			Analytics.AnalyticsEventData eventData = Analytics.AnalyticsAPI.GetEvent();
			eventData.Add("object", gameObject.name);
			eventData.Add("event", analyticEventName);
			Analytics.AnalyticsAPI.SendEvent("Interaction", eventData);
		}
		return true;
	}

	private void UpdateMaterial(MaterialUpdate update)
	{
		SetMaterial(update.material);
		// A timed update schedules a return to the default material; an untimed one cancels any
		// pending return so the new material stays.
		if (update.useTimer)
		{
			resetMaterial = defaultMaterial;
			resetTimer = update.activeTime;
		}
		else
		{
			resetMaterial = null;
			resetTimer = 0f;
		}
	}

	private void SetMaterial(Material material)
	{
		foreach (Renderer interactionRenderer in interactionRenderers)
		{
			interactionRenderer.sharedMaterial = material;
		}
	}

	private void NFCAction(Toys.ToyType actionType)
	{
		// Replays a full interaction only when the scanned toy type equals inputToyType.
		if (inputToyType == actionType)
		{
			FakeInteraction();
		}
	}
}

public class JetController : MonoBehaviour
{
	public Animator jetAnimator;

	public ParticleSystem[] hoverParticleSystem;

	public ParticleSystem[] forwardParticleSystem;

	public Transform seat;

	public AudioClip hatchSound;

	public AudioClip engineSound;

	public AudioClip hoverSound;

	public void SetHatchOpenState(bool state)
	{
		// The hatch animation and sound are skipped while the object is inactive in the hierarchy.
		if (base.gameObject.activeInHierarchy)
		{
			jetAnimator.SetBool("open", state);
			if (hatchSound != null)
			{
				GlobalCustomSound.PlayClipAtPoint(hatchSound, transform.position, 1f, 10f, 250f, 93f, 1f, "global");
			}
		}
	}

	public void SetForwardEnginesState(bool state)
	{
		foreach (ParticleSystem particles in forwardParticleSystem)
		{
			// Inactive particle objects are activated first, even when state is false, so Play or
			// Stop runs on an active object.
			if (!particles.gameObject.activeSelf)
			{
				particles.gameObject.SetActive(true);
			}
			if (state)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
		if (engineSound != null)
		{
			// The engine sound plays both when the engines turn on and when they turn off.
			GlobalCustomSound.PlayClipAtPoint(engineSound, transform.position, 1f, 10f, 250f, 93f, 1f, "global");
		}
	}

	public void SetHoverEnginesState(bool state)
	{
		foreach (ParticleSystem particles in hoverParticleSystem)
		{
			if (!particles.gameObject.activeSelf)
			{
				particles.gameObject.SetActive(true);
			}
			if (state)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
		if (hoverSound != null)
		{
			GlobalCustomSound.PlayClipAtPoint(hoverSound, transform.position, 1f, 10f, 250f, 93f, 1f, "global");
		}
	}
}

public class JumpBehaviour : MonoBehaviour
{
    public enum InterpolationTypes
    {
        Linear,
        Spline
    }

    public enum JumpCurves
    {
        LateHigh,
        EarlyHigh,
        SmoothCurve
    }

    public float jumpTime = 1f;

    public float jumpHeight = 3f;

    public InterpolationTypes interpolationType;

    public JumpCurves jumpCurve;

    public Transform startPosition;

    public Transform destinationPosition;

    private Vector3[] splinePoints;

    private Spline spline;

    private Vector3 jumpDestination;

    private float interpolationTimer;

    private bool isJumping;

    private void OnEnable()
    {
        interpolationTimer = 0f;
        isJumping = false;
    }

    private void Update()
    {
        if (isJumping)
        {
            interpolationTimer += Time.deltaTime;
            // t runs from 0 to 1; with jumpTime 2 and 0.5 s elapsed, t is 0.25.
            float t = Mathf.Clamp01(interpolationTimer / jumpTime);
            switch (interpolationType)
            {
                case InterpolationTypes.Linear:
                    base.transform.position = Vector3.Lerp(splinePoints[0], splinePoints[3], t);
                    break;
                case InterpolationTypes.Spline:
                    // The two middle control points are recomputed each frame from the endpoints
                    // and the current jumpHeight and jumpCurve.
                    UpdateJumpCurve(splinePoints, splinePoints[0], splinePoints[3], jumpHeight, jumpCurve);
                    // The spline parameter is scaled by 3, one less than the point count, so t 0.5
                    // gives 1.5.
                    base.transform.position = spline.GetPosition(t * (float)(splinePoints.Length - 1));
                    break;
            }
            // The check is strictly greater, so the frame that passes jumpTime still places the
            // object at t 1 before the jump stops.
            if (interpolationTimer > jumpTime)
            {
                isJumping = false;
            }
        }
    }

    public void SetJump(Vector3? start = null, Vector3? desi = null)
    {
        isJumping = true;
        splinePoints = new Vector3[4];
        // Explicit arguments take precedence over the inspector transforms.
        splinePoints[0] = ((!start.HasValue) ? startPosition.position : start.Value);
        if (interpolationType == InterpolationTypes.Spline)
        {
            spline = new Spline(splinePoints, false);
        }
        splinePoints[3] = ((!desi.HasValue) ? destinationPosition.position : desi.Value);
    }

    public static void UpdateJumpCurve(Vector3[] points, Vector3 from, Vector3 to, float height, JumpCurves curveType)
    {
        // Example SmoothCurve from (0,0,0) to (4,0,0) at
        // height 3: middle points at (1,3,0) and (3,3,0).
        switch (curveType)
        {
            case JumpCurves.LateHigh:
                // With from (0,0,0), to (10,0,0) and height 3, LateHigh gives (4,2.1,0) and
                // (8,3,0), so the peak comes late; EarlyHigh swaps the two heights.
                points[1] = new Vector3(from.x * 0.6f + to.x * 0.4f, (from.y + to.y) * 0.5f + height * 0.7f, from.z * 0.6f + to.z * 0.4f);
                points[2] = new Vector3(from.x * 0.2f + to.x * 0.8f, (from.y + to.y) * 0.5f + height, from.z * 0.2f + to.z * 0.8f);
                break;
            case JumpCurves.EarlyHigh:
                points[1] = new Vector3(from.x * 0.6f + to.x * 0.4f, (from.y + to.y) * 0.5f + height, from.z * 0.6f + to.z * 0.4f);
                points[2] = new Vector3(from.x * 0.2f + to.x * 0.8f, (from.y + to.y) * 0.5f + height * 0.7f, from.z * 0.2f + to.z * 0.8f);
                break;
            case JumpCurves.SmoothCurve:
                points[1] = new Vector3(from.x + (to.x - from.x) * 0.25f, (from.y + to.y) * 0.5f + height, from.z + (to.z - from.z) * 0.25f);
                points[2] = new Vector3(from.x + (to.x - from.x) * 0.75f, (from.y + to.y) * 0.5f + height, from.z + (to.z - from.z) * 0.75f);
                break;
        }
    }
}
