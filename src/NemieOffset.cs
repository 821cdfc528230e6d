/*
 * Eases a child model's local position toward a per-state offset each frame and moves the sphere
 * collider's center to suit the current state. Start resolves the model transform, from the
 * settings component or else a transform search for "nemie", and records its local position as the
 * base. Update then moves toward the base plus the state's offset at offsetSpeed units per second,
 * and ForceTranslate snaps straight there. SetState depends on Start having cached the collider
 * and the settings.
 */
using UnityEngine;

public class NemieOffset : MonoBehaviour {

	private SphereCollider sphereCollider;
	public float offsetSpeed = 1.0f;
	private Vector3 nemieTransformDefPos = Vector3.zero;
	private NemieOffsetSettings offsetSettings;

	private Transform nemieTransform;

	private NemieState nemieState;

	// Use this for initialization
	void Start () {
		sphereCollider = GetComponent<Collider>() as SphereCollider;
		offsetSettings = GetComponentInChildren<NemieOffsetSettings>();
		if(offsetSettings.offsetTransform != null)
		{
			nemieTransform = offsetSettings.offsetTransform;
		}
		else //fallback
		{
			nemieTransform = transform.Search("nemie", 1);
		}
		if(nemieTransform != null)
		{
			nemieTransformDefPos = nemieTransform.localPosition;
		}
	}

	// Update is called once per frame
	void Update () {
		if(nemieTransform != null)
		{
			// A state not listed below leaves destination at zero rather than at the base
			// position.
			Vector3 destination = Vector3.zero;

			switch(nemieState)
			{
			case NemieState.Flying:
				destination = nemieTransformDefPos;
				break;
			case NemieState.Dragged:
				destination = nemieTransformDefPos + new Vector3(0, offsetSettings.draggedMoveOffset, 0);
				break;
			case NemieState.Tossed:
				destination = nemieTransformDefPos + new Vector3(0, offsetSettings.tossedMoveOffset, 0);
				break;
			case NemieState.Walking:
				destination = nemieTransformDefPos + new Vector3(0, offsetSettings.groundMoveOffset, 0);
				break;
			case NemieState.Climbing:
				// Climbing offsets along negative local Z rather than Y, so climbMoveOffset 1 puts
				// the target one unit behind the base.
				destination = nemieTransformDefPos + new Vector3(0, 0, -offsetSettings.climbMoveOffset);
				break;
			}

			nemieTransform.localPosition = Vector3.MoveTowards(
				nemieTransform.localPosition,
				destination,
				offsetSpeed * Time.deltaTime);
		}
	}

	public void SetStateIfState(NemieState setState, NemieState ifState)
	{
		// Switches only when the current state equals ifState, so callers can change state
		// conditionally without reading it.
		if(nemieState == ifState)
		{
			SetState(setState);
		}
	}

	public void SetState(NemieState state)
	{
		// Calling again with the same state does nothing, so the collider is only repositioned on
		// a real change.
		if(nemieState != state)
		{
			nemieState = state;

			switch(nemieState)
			{
			case NemieState.Walking:
				sphereCollider.center = new Vector3(0, offsetSettings.groundCollisionOffset, 0);
				break;
			case NemieState.Climbing:
				sphereCollider.center = new Vector3(0, 0, -offsetSettings.climbCollisionOffset);
				break;
			default:
				sphereCollider.center = Vector3.zero;
				break;
			}		
		}
	}

	/// <summary>
	/// Move the nemie immediately instead of it being offset over time.
	/// </summary>
	public void ForceTranslate()
	{
		if(nemieTransform != null)
		{
			switch(nemieState)
			{
			case NemieState.Flying:
				nemieTransform.localPosition = nemieTransformDefPos;
				break;
			case NemieState.Dragged:
				nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0, offsetSettings.draggedMoveOffset, 0);
				break;
			case NemieState.Tossed:
				nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0, offsetSettings.tossedMoveOffset, 0);
				break;
			case NemieState.Walking:
				nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0, offsetSettings.groundMoveOffset, 0);
				break;
			case NemieState.Climbing:
				nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0, 0, -offsetSettings.climbMoveOffset);
				break;
			}
		}
	}
}
