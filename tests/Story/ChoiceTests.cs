using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// Choice prompts through the choices HUD: picked by a tap on a button or by scanning the button's disc.
	public class ChoiceTests : StoryTest
	{
		/// <summary>
		/// The active state of each HUD button, in button order.
		/// </summary>
		bool[] ShownButtons() { return choicesHud.buttons.Select(b => b.gameObject.activeSelf).ToArray(); }

		[Fact]
		public void ConditionAndCureChoicesResolveByTapAndByDisc()
		{
			IntStoryVariable picked = null, mask = null, afterPick = null, wrongs = null;
			ChooseCureStoryAction cure = null;
			BoolStoryCondition cured = null;
			AudioClip wrongSound = MakeClip("wrong", 0.5f);
			Sprite[] icons = { MakeSprite(), MakeSprite(), MakeSprite() };
			var a = BuildArea(2, s =>
			{
				picked = Var(s, "Picked"); mask = Var(s, "Mask"); afterPick = Var(s, "AfterPick"); wrongs = Var(s, "Wrongs");
				var choose = s.Action<ChooseConditionStoryAction>(0);
				choose.promptTransform = s.Actor("Prompt").transform;
				choose.returnVariable = picked;
				choose.maskVariable = mask;
				// Each choice gets its own bool condition, named Choice0 to Choice2, which picking
				// it meets.
				choose.choices = icons.Select((icon, i) => new ChooseConditionStoryAction.Choice { icon = icon, condition = s.Condition<BoolStoryCondition>(0, "Choice" + i) }).ToArray();
				// Counts only when choice 2 is picked.
				SetVar(s, 0, afterPick, IntStoryVariable.AssignTypes.Set, 1, choose.choices[2].condition);

				cure = s.Action<ChooseCureStoryAction>(1);
				cure.choices = icons.ToArray();
				cure.correctChoise = 0;
				cure.wrongChoiceSound = wrongSound;
				cure.wrongChoiceCondition = s.Condition<BoolStoryCondition>(1, "Wrong");
				cure.successCondition = cured = s.Condition<BoolStoryCondition>(1, "Cured");
				var countWrong = SetVar(s, 1, wrongs, IntStoryVariable.AssignTypes.Add, 1, cure.wrongChoiceCondition);
				// Optional, so the area can finish however many wrong picks were made.
				countWrong.isOptional = true;
				SetVar(s, 1, Var(s, "Done"), IntStoryVariable.AssignTypes.Set, 1, cured);
			});
			// Set before Enter so the prompt reads it. 5 is binary 101, which offers choices 0 and
			// 2.
			mask.value = 5;
			Enter(a);
			EngineHost.Step(2);

			// Mask 5 offers choices 0 and 2 as the first two buttons.
			Assert.True(choicesHud.choicesWindow.isVisible);
			Assert.Equal(new[] { true, true, false }, ShownButtons());
			// The hidden choice 1 takes no button slot, so button 1 shows choice 2's icon.
			Assert.Same(icons[2], choicesHud.buttons[1].transform.Find("Icon").GetComponent<SpriteRenderer>().sprite);
			choicesHud.buttons[1].SimulateClick();
			EngineHost.Step(3);
			Assert.Equal(2, picked.value);
			// The picked choice's bit leaves the mask: 5 & ~4 = 1.
			Assert.Equal(1, mask.value);
			Assert.Equal(1, afterPick.value);

			// The cure prompt stays until the right icon is picked; each button answers to its disc.
			Toys.ToyType[] discs = { Toys.ToyType.Plums, Toys.ToyType.Cabbage, Toys.ToyType.Corn };
			// (0 + 1) % 3 = 1, the Cabbage disc.
			int wrong = (cure.correctChoise + 1) % 3;
			Toys.ToyEventManager.SimulateScan(discs[wrong]);
			EngineHost.Step(2);
			Assert.Equal(1, wrongs.value);
			Assert.NotNull(Playing(wrongSound, "global"));
			// A wrong pick plays its sound on the global channel and keeps the window open.
			Assert.True(choicesHud.choicesWindow.isOpen);
			Toys.ToyEventManager.SimulateScan(discs[cure.correctChoise]);
			EngineHost.Step(10);
			Assert.False(choicesHud.choicesWindow.isVisible);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void PickedChoicesSpawnTheirPrefabOrEquipTheirItem()
		{
			Transform table = null;
			GameObjectVariable spawned = null;
			GameObject cake = EngineHost.CreatePrefab(() => new GameObject("Cake"));
			GameObject pie = EngineHost.CreatePrefab(() => new GameObject("Pie"));
			// Only used when the active character is Tobbins, in place of the pie's own prefab.
			GameObject tobbinsPie = EngineHost.CreatePrefab(() => new GameObject("TobbinsPie"));
			var a = BuildArea(2, s =>
			{
				table = s.Actor("Table").transform;
				spawned = s.Actor("Spawned").AddComponent<GameObjectVariable>();
				var choose = s.Action<ChooseSpawnStoryAction>(0);
				choose.promptTransform = table;
				choose.parent = table;
				choose.spawnedID = "dessert";
				choose.returnObjVariable = spawned;
				choose.localPosition = new Vector3(0f, 1f, 0f);
				choose.choices = new[]
				{
					new ChooseSpawnStoryAction.Choice { prefab = cake, icon = MakeSprite(), actionDisk = Toys.ToyType.Plums, characterChoices = new ChooseSpawnStoryAction.CharacterChoice[0] },
					new ChooseSpawnStoryAction.Choice { prefab = pie, icon = MakeSprite(), actionDisk = Toys.ToyType.Corn,
						characterChoices = new[] { new ChooseSpawnStoryAction.CharacterChoice { toyType = Toys.ToyType.Tobbins, prefab = tobbinsPie } } },
				};

				var equip = s.Action<ChooseEquipmentStoryAction>(1);
				equip.playerTarget = true;
				equip.equipmentChoices = new[] { new ChooseEquipmentStoryAction.EquipmentChoices { characterType = "bada", choices = new[]
				{
					new ChooseEquipmentStoryAction.EquipItem { itemID = 1, itemIcon = MakeSprite() },
					new ChooseEquipmentStoryAction.EquipItem { itemID = 2, itemIcon = MakeSprite() },
				} } };
			});
			Enter(a);
			EngineHost.Step(2);

			// The pie's disc picks it; the active character Tobbins gets its own pie, registered as "dessert".
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.Corn);
			EngineHost.Step(3);
			var dessert = StoryActionArea.FindObject("dessert");
			// StartsWith, because an instantiated copy's name carries a "(Clone)" suffix.
			Assert.StartsWith("TobbinsPie", dessert.name);
			Assert.Same(table, dessert.transform.parent);
			Assert.Equal(new Vector3(0f, 1f, 0f), dessert.transform.localPosition);
			Assert.Same(dessert, spawned.Value);

			// Stage 1 offers the items for the player's "bada" toy; a tap on the second puts on the sunglasses.
			Assert.Equal(new[] { true, true, true }, ShownButtons());
			choicesHud.buttons[1].SimulateClick();
			EngineHost.Step(3);
			// Item 2 is the sunglasses, worn on the face bone.
			Assert.NotNull(player.transform.Find("Model/Bip01 Face/CustomItem-Sunglasses(Clone)"));
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void APickedWigTakesOffTheHatAndFliesOntoTheBone()
		{
			Transform wig = null;
			// Item 1 is the party hat, worn on the hat bone; Reload makes it appear on the model.
			playerEquip.ToyCustomize.EquipItem(CustomizeItems.GetItem(1));
			playerEquip.Reload();
			Assert.NotNull(player.transform.Find("Model/Bip01 Head/Bip01 Hat/CustomItem-PartyHat(Clone)"));
			var a = BuildArea(1, s =>
			{
				var other = s.Actor("StrawWig").transform;
				wig = s.Actor("CurlyWig").transform;
				wig.position = new Vector3(4f, 0f, 0f);
				// Lets the test check that picking the wig turns its track follower off.
				wig.gameObject.AddComponent<TrackFollower>();
				var choose = s.Action<ChooseWigStoryAction>(0);
				choose.actorIsPlayer = true;
				choose.attachBoneName = "Bip01 Hat";
				choose.attachTime = 1f;
				choose.choices = new[] { new ChooseWigStoryAction.Choice { transform = other, icon = MakeSprite() }, new ChooseWigStoryAction.Choice { transform = wig, icon = MakeSprite() } };
			});
			Enter(a);
			EngineHost.Step(2);
			// Opening the prompt already takes the hat off.
			Assert.Null(player.transform.Find("Model/Bip01 Head/Bip01 Hat/CustomItem-PartyHat(Clone)"));

			choicesHud.buttons[1].SimulateClick();
			// Halfway through the 1 s attach time, the wig is already parented to the bone but
			// still between its start at x = 4 and the head.
			EngineHost.StepSeconds(0.5f);
			var bone = player.transform.Find("Model/Bip01 Head/Bip01 Hat");
			Assert.Same(bone, wig.parent);
			Assert.False(wig.GetComponent<TrackFollower>().enabled);
			Assert.InRange(wig.position.x, 0.1f, 3.9f);
			Assert.False(a.area.AreaDone);
			// After 1.1 s in total, the flight is over: the wig sits at the bone's origin and the
			// area is done.
			EngineHost.StepSeconds(0.6f);
			Assert.Equal(Vector3.zero, wig.localPosition);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
