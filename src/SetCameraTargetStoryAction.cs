/*
 * Points the farm camera at the configured targets when executed; with playerIsTarget set,
 * initialization first replaces them with the active character's transform at weight 1.
 */
using UnityEngine;


public class SetCameraTargetStoryAction : SimpleStoryAction
{
	public bool playerIsTarget;
	public FarmCamera.CameraTarget[] targets;

	// Public methods
	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction(repeated);

		if ( playerIsTarget ) {
			PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			targets = new FarmCamera.CameraTarget[1];
			targets[0] = new FarmCamera.CameraTarget(characterInfo.characterObject.transform, 1f);
		}
	}

	public override void ExecuteAction()
	{
		base.ExecuteAction();
		GlobalFarmManagers.instance.farmCamera.Targets = targets;
	}
}
