/*
 * Waits until a character has at least equipmentCount items of equipmentType. Initialization first
 * strips those items so they must be equipped again. ExecuteAction only arms polling, and Update
 * then recounts every frame. With resetEquipment, deinitialization strips the items once more.
 */
using UnityEngine;

public class WaitForEquipItemTypeStoryAction : StoryAction
{
  public bool checkPlayer = false;
  public bool resetEquipment = false;
  public string equipmentType = string.Empty;
  public CharacterEquip equipment;
  /// <summary>
  /// With 2, a count of 1 keeps waiting, while 2 or 3 completes.
  /// </summary>
  public int equipmentCount = 1;

  private bool checkConditions = false;
  private bool conditionsMet = false;

  public override void InitializeAction(bool repeated)
  {
    if (checkPlayer)
    {
      var info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();

      GameObject characterObj = info.characterObject;

      if (characterObj != null)
      {
        equipment = characterObj.GetComponentInChildren<CharacterEquip>();
      }
    }

    conditionsMet = false;
    checkConditions = false;

    if (equipment != null && equipment.ToyCustomize != null)
    {
      equipment.ToyCustomize.UnequipItemsWithType(equipmentType, equipmentCount);
      equipment.Reload();
    }
  }

  public override bool IsActionDone()
  {
    return conditionsMet;
  }

  public override void ExecuteAction()
  {
    // The result appears on later Updates, not during this call.
    checkConditions = true;
  }

  public override void DeinitializeAction(bool reset = false)
  {
    if (resetEquipment && equipment != null && equipment.ToyCustomize != null)
    {
      equipment.ToyCustomize.UnequipItemsWithType(equipmentType, equipmentCount);
      equipment.Reload();
    }

    conditionsMet = false;
    checkConditions = false;

    base.DeinitializeAction(reset);
  }

  private void Update()
  {
    if (checkConditions && equipment != null && equipment.ToyCustomize != null)
    {
      int count = equipment.ToyCustomize.GetItemCountOfType(equipmentType);
      // Because this is recomputed each frame, unequipping an item can turn completion back to
      // false.
      conditionsMet = count >= equipmentCount;
    }
  }
}
