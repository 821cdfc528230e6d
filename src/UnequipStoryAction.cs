/*
 * Strips equipment from a character when executed, either every item or one item per listed slot
 * type, then reloads the equipment. With playerEquipment, the target is found on the current
 * active character at initialization, replacing whatever was assigned.
 */
using UnityEngine;

public class UnequipStoryAction : SimpleStoryAction
{
  public bool playerEquipment = false;
  public CharacterEquip equipment;
  public string[] unequipSlots;
  public bool unequipAll = true;

  public override void InitializeAction(bool repeated)
  {
    base.InitializeAction(repeated);

    if (playerEquipment)
    {
      var info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
      if (info != null)
      {
        equipment = info.characterObject.GetComponentInChildren<CharacterEquip>();
      }
    }

    if (equipment == null)
    {
      Debug.LogWarning("UnequipStoryAction requires equipment set up!", this);
    }

    // With unequipAll off and no slots listed, ExecuteAction only reloads.
    if (!unequipAll && unequipSlots.Length == 0)
    {
      Debug.LogWarning("UnequipStoryAction doesn't unequip anything right now.", this);
    }
  }

  public override void ExecuteAction()
  {
    base.ExecuteAction();

    if (equipment != null && equipment.ToyCustomize != null)
    {
      if (unequipAll)
      {
        equipment.ToyCustomize.UnequipAll();
        equipment.Reload();
      }
      else
      {
        for (int i = 0; i < unequipSlots.Length; ++i)
        {
          // A count of 1 is passed for each listed slot type.
          equipment.ToyCustomize.UnequipItemsWithType(unequipSlots[i], 1);
        }

        equipment.Reload();
      }
    }
  }
}
