using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
	// Character equipment: the item catalogue, equipping onto the model's bones with limits per
	// type, and the "other" items placed by their own slot.
	public class EquipTests : EngineTest
	{
		private static GameObject Item(string name)
		{
			return EngineHost.CreatePrefab(() => new GameObject("CustomItem-" + name));
		}

		private static Transform[] Equipped(CharacterEquip equip, string name)
		{
			return equip.GetComponentsInChildren<Transform>().Where(t => t.name == "CustomItem-" + name + "(Clone)").ToArray();
		}

		[Fact]
		public void EquippedItemsAppearOnTheirBonesWithinTheLimitOfTheirType()
		{
			CharacterEquip equip = null;
			GameObject sparkle = EngineHost.CreatePrefab(() => new GameObject("Sparkle"));
			GameObject[] registered = { Item("PartyHat"), Item("CurlyWig"), Item("Mittens"), Item("Balloon"), Item("Scarf") };
			EngineHost.BuildScene(() =>
			{
				new GameObject("Items").AddComponent<CustomizeItemRegister>().registerPrefabs = registered;
				GameObject model = new GameObject("Bada");
				foreach (string bone in new[] { "Bip01 Hat", "Bip01 L Mittens", "Bip01 R Mittens" })
				{
					new GameObject(bone).transform.parent = model.transform;
				}
				model.AddComponent<CustomizeDataHolder>();
				equip = model.AddComponent<CharacterEquip>();
				equip.equipmentReloadParticlesPrefab = sparkle;
			});
			CustomizeData data = equip.ToyCustomize;
			Assert.Same(equip.GetComponent<CustomizeDataHolder>().Data, data);
			Assert.Equal("Party Hat", CustomizeItems.GetItem(1).name);
			Assert.Equal(new[] { 1, 2, 5, 6, 7 }, CustomizeItems.RetrieveItems(0, "bada").Select(i => i.id).OrderBy(i => i));

			data.EquipItem(CustomizeItems.GetItem(1));
			equip.Reload();
			Transform hat = equip.transform.Find("Bip01 Hat");
			Assert.Same(hat, Equipped(equip, "PartyHat").Single().parent);
			Assert.Single(Object.FindObjectsOfType<Transform>().Where(t => t.name == "Sparkle(Clone)"));

			// One hat at a time: the wig takes the party hat's place.
			data.EquipItem(CustomizeItems.GetItem(3));
			data.EquipItem(CustomizeItems.GetItem(7));
			data.EquipItem(CustomizeItems.GetItem(8));
			equip.Reload();
			EngineHost.Step();
			Assert.Equal(1, data.GetItemCountOfType("hat"));
			Assert.Empty(Equipped(equip, "PartyHat"));
			Assert.Same(hat, Equipped(equip, "CurlyWig").Single().parent);
			Assert.Equal(new[] { "Bip01 L Mittens", "Bip01 R Mittens" }, Equipped(equip, "Mittens").Select(t => t.parent.name).OrderBy(n => n));
			Assert.Same(equip.transform, Equipped(equip, "Balloon").Single().parent);
			// The balloon is already out, so a new define adds no second one.
			Assert.False(equip.EquipConditional("party"));
			Assert.Single(Equipped(equip, "Balloon"));

			// A missing bone puts the item on the model; an unregistered one is left out.
			data.EquipItem(CustomizeItems.GetItem(6));
			data.EquipItem(CustomizeItems.GetItem(5));
			equip.Reload();
			Assert.Same(equip.transform, Equipped(equip, "Scarf").Single().parent);
			Assert.True(Logged("Unable to find transform for slot: Bip01 NeckSlot"));
			Assert.True(Logged("Could not find registered customizable item prefab: CustomItem-Backpack"));

			data.UnequipItemsWithType("hat", 1);
			equip.Reload();
			EngineHost.Step();
			Assert.Empty(Equipped(equip, "CurlyWig"));
			Assert.Single(Equipped(equip, "Balloon"));

			data.UnequipAll();
			equip.Reload();
			EngineHost.Step();
			Assert.Empty(equip.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("CustomItem-")));
			// A sparkle for each reload that left items on, none for the one that emptied the model.
			Assert.Equal(4, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Sparkle(Clone)"));
		}
	}
}
