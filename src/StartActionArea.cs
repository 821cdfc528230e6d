/*
 * Sets up the start area: it places and aims the camera on teleport, then targets CameraTarget, or
 * the player if that is unset, from a single control point. When arriving from the previous area
 * it walks the player to playerMoveTransform, and isBusy stays set until EnterRoutine sees the
 * walk end. Entry also enables the start-screen buttons, which exit turns off again, and prepares
 * the next two areas ahead of time.
 */
using System.Collections;
using UnityEngine;

public class StartActionArea : PlayerActionArea
{
	public Transform playerMoveTransform;
	public Transform playerLookTransform;
	public Transform cameraControlPoint;
	private FarmPlayer currentPlayer;
	public Transform CameraTarget;

	public override void EnterArea(bool teleported)
	{
		base.EnterArea(teleported);

		if (teleported)
		{
			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			farmCamera.ResetSmoothingParameters();
			farmCamera.transform.position = cameraControlPoint.position;
			farmCamera.transform.rotation = Quaternion.LookRotation(CameraTarget.position - cameraControlPoint.position);
		}
	}

	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
		PlayerManager.SpawnedCharacterInfo player = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		if (player == null)
		{
			// No active character: nothing is set up, including the GUI flags below.
			return;
		}
		currentPlayer = player.characterObject.GetComponent<FarmPlayer>();

		GameSettings.CameraSetting = GameSettings.CameraMode.ZONES;
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		farmCamera.Targets = new FarmCamera.CameraTarget[1];
		if (CameraTarget == null)
		{
			farmCamera.Targets[0] = new FarmCamera.CameraTarget(currentPlayer.transform, 1.0f);
		}
		else
		{
			farmCamera.Targets [0] = new FarmCamera.CameraTarget (CameraTarget, 1.0f);
		}
		farmCamera.OverrideControlNodes = false;
		farmCamera.CameraControlNodes = new Transform[1];
		farmCamera.CameraControlNodes [0] = cameraControlPoint;

		if (fromPrevious)
		{
			var state = new FarmPlayerIdle(playerLookTransform);
			// The player path-finds to playerMoveTransform, then moves into the idle state built
			// with playerLookTransform.
			currentPlayer.stateMachine.SetNewState(new FarmPlayerPathFind(playerMoveTransform.position, state, true));
			isBusy = true;

			StartCoroutine(EnterRoutine());
		}
		else
		{
			currentPlayer.stateMachine.SetNewState(new FarmPlayerIdle(playerLookTransform));
		}

		FarmGUIController.instance.Parents.buttonAvailable = true;
		AreaControlsGUIController.instance.pulsateRightArrow = true;
		AreaControlsGUIController.instance.startButtonAvailable = true;


		// Prepares the next area and the one after it, so a party area there can spawn its pending
		// rewards before the player arrives.
		if (NextArea != null)
		{
			NextArea.PrepareArea();
			if (NextArea.NextArea != null)
			{
				NextArea.NextArea.PrepareArea();
			}
		}
	}

	private IEnumerator EnterRoutine()
	{
		// Waits one frame at a time while there is no player, its state machine is stopping, or it
		// is still path-finding.
		while (currentPlayer == null || (currentPlayer != null && (currentPlayer.stateMachine.stopping || currentPlayer.stateMachine.state is FarmPlayerPathFind)))
		{
			yield return null;
		}

		isBusy = false;
	}

	protected override IEnumerator OnExitArea(bool toNext)
	{
		FarmGUIController.instance.Parents.buttonAvailable = false;
		AreaControlsGUIController.instance.pulsateRightArrow = false;
		AreaControlsGUIController.instance.startButtonAvailable = false;
		currentPlayer = null;
		yield break;
	}

	/// <summary>
	/// Returns the active character's type as a toy type, or NotAToy when there is no active
	/// character.
	/// </summary>
	public Toys.ToyType CurrentSelectedToy()
	{
		PlayerManager.SpawnedCharacterInfo player = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		if (player == null)
		{
			return Toys.ToyType.NotAToy;
		}
		var toy = player.characterType;
		return toy;
	}
}
