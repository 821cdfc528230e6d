/*
 * Keeps the player standing with the nav agent switched off, playing the idle animation and
 * snapping to the ground every frame. Each Update it turns either toward a fixed rotation or, on
 * the horizontal plane, toward a target transform; with a null target and no fixed rotation it
 * does not turn.
 */
using UnityEngine;
using RenvoVex;

public class FarmPlayerIdle : PlayerState
{
	private const float RotationSpeed = 0.1f;

	Transform rotateTarget;
	bool destRotationSet;
	Quaternion destRotation = Quaternion.identity;

	public FarmPlayerIdle(Transform rotateTowards)
	{
		destRotationSet = false;
		this.rotateTarget = rotateTowards;
	}

	public FarmPlayerIdle(Quaternion destinationRotation)
	{
		destRotationSet = true;
		this.destRotation = destinationRotation;
	}

	protected override void Begin()
	{
		player.navMeshAgent.enabled = false;
		player.navMeshAgent.updatePosition = false;
		player.navMeshAgent.updateRotation = false;

		player.animationController.StopSitting();
		player.animationController.StopFlying();
		player.animationController.Idle();

		SnapPlayerToGround(false);
	}

	protected override void End()
	{
	}

	public override void Update(float dt)
	{
		if (destRotationSet)
		{
			// A constant lerp factor of 0.1 per frame covers a tenth of the remaining angle each
			// call, so turning slows near the goal and its speed depends on the frame rate.
			player.transform.rotation = Quaternion.Lerp(player.transform.rotation, destRotation, RotationSpeed);
		}
		else if (rotateTarget != null)
		{
			Vector3 dir = rotateTarget.position - player.transform.position;
			dir.y = 0.0f;
			Quaternion rot = Quaternion.LookRotation(dir);
			player.transform.rotation = Quaternion.Lerp(player.transform.rotation, rot, RotationSpeed);
		}

		SnapPlayerToGround(false);
	}
}
