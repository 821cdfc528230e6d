using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// Equipment on the player: waiting for an item type, equipping (also a copy of a friend's), unequipping,
	// and removing a part of the character.
	public class EquipmentTests : StoryTest
	{
		Transform Worn(string path) { return player.transform.Find("Model/" + path); }

		[Fact]
		public void TheStoryPutsOnTakesOffAndWaitsForEquipment()
		{
			CharacterEquip friend = null;
			var a = BuildArea(3, s =>
			{
				var friendGo = s.Actor("Friend");
				friendGo.AddComponent<CustomizeDataHolder>();
				friend = friendGo.AddComponent<CharacterEquip>();
				var wait = s.Action<WaitForEquipItemTypeStoryAction>(0);
				wait.checkPlayer = true;
				wait.equipmentType = "hat";
				var equip = s.Action<EquipStoryAction>(1);
				equip.playerEquipment = true;
				equip.copyEquipment = friend;
				equip.equipItemIDs = new[] { 3 };
				var unequip = s.Action<UnequipStoryAction>(2);
				unequip.playerEquipment = true;
				unequip.unequipAll = false;
				unequip.unequipSlots = new[] { "face" };
				s.Action<RemoveItemStoryAction>(2).removeName = "Bip01 Head";
			});
			friend.ToyCustomize.EquipItem(CustomizeItems.GetItem(2));
			playerEquip.ToyCustomize.EquipItem(CustomizeItems.GetItem(1));
			playerEquip.Reload();
			Assert.NotNull(Worn("Bip01 Head/Bip01 Hat/CustomItem-PartyHat(Clone)"));

			// The wait takes the hat off and holds the story until the player puts one on again.
			Enter(a);
			EngineHost.Step(3);
			Assert.Null(Worn("Bip01 Head/Bip01 Hat/CustomItem-PartyHat(Clone)"));
			Assert.Equal(0, a.area.CurrentStageIndex);
			playerEquip.ToyCustomize.EquipItem(CustomizeItems.GetItem(1));
			EngineHost.Step(6);

			// Stage 1 copied the friend's sunglasses and swapped the hat for the curly wig; stage 2 took the
			// sunglasses off and removed the head.
			Assert.Equal(new[] { 3 }, playerEquip.ToyCustomize.GetEquippedItemIDs());
			Assert.Null(Worn("Bip01 Face/CustomItem-Sunglasses(Clone)"));
			Assert.Null(Worn("Bip01 Head"));
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
