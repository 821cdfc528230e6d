/*
 * Compares the active character's type with characterType once, at initialization. The result
 * stays fixed until deinitialization, so a later character change does not affect it.
 */
using UnityEngine;

public class CharacterStoryCondition : StoryCondition
{
	public Toys.ToyType characterType;
	private bool isTrue = false;

	public override void InitializeCondition()
	{
		base.InitializeCondition();
		
		isTrue = false;
		PlayerManager playerManager = GlobalFarmManagers.instance.playerManager;
		// With no player manager or no active character, the condition stays unmet.
		if( playerManager != null )
		{
			PlayerManager.SpawnedCharacterInfo info = playerManager.GetCurrentActiveCharacter();
			if( info != null )
			{
				isTrue = (info.characterType == characterType);
			}
		}
	}

	public override bool IsConditionMet()
	{
		return isTrue;
	}

	public override void DeinitializeCondition()
	{
		isTrue = false;
		base.DeinitializeCondition();
	}
}
