using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The world map: what it shows, teleporting to an owned area, refusing a locked one.
	public class MapTests : EngineTest
	{
		readonly Farm farm;
		readonly StartActionArea beach;
		readonly PlayerTransitionArea meadow, forest;
		readonly Button[] buttons;

		public MapTests()
		{
			string[] keys = { "start", "meadow", "forest", "castle" }, ids = { "book-start", "meadow-id", "forest-id", "castle-id" }, needs = { "", "book-start", "book-start", "forest-id" };
			Button[] b = null;
			farm = Farm.Build(f =>
			{
				f.mapGui.teleportButtons = b = keys.Select(key =>
				{
					var button = NewButton("Map-" + key, f.mapGui.window.transform, key);
					button.gameObject.AddComponent<SpriteRenderer>();
					button.stateInactive = Go("inactive", button.transform);
					Listen(button, f.mapGui, "OnMapAreaPress");
					return button;
				}).ToArray();
				f.map.areas = keys.Select((k, i) => new Map.Area { areaID = ids[i], areaKey = k, storybookKey = "book", areaName = k }).ToArray();
				f.db.areas = ids.Select((id, i) => new ActionAreaDatabase.ActionArea { id = id, requireAreaID = needs[i] }).ToArray();
				f.db.products = new[] { new ActionAreaDatabase.ProductGroup { productID = "forest-pack", areaIDs = new[] { "forest-id", "castle-id" } } };
			});
			buttons = b;
			beach = farm.Area<StartActionArea>("Beach", "book-start", "start");
			beach.playerMoveTransform = beach.playerLookTransform = beach.cameraControlPoint = beach.CameraTarget = beach.transform;
			meadow = farm.Area<PlayerTransitionArea>("Meadow", "meadow-id", "meadow");
			forest = farm.Area<PlayerTransitionArea>("Forest", "forest-id", "forest");
			meadow.Camera = forest.Camera = farm.camera;
			farm.map.areas[0].teleportArea = beach;
			farm.map.areas[1].teleportArea = meadow;
			farm.map.areas[2].teleportArea = forest;
			beach.EnterArea(false);
			EngineHost.StepUntil(() => !beach.IsBusy, 10f);
			farm.mapGui.Show();
			EngineHost.Step();
		}

		Color Tint(int i) { return buttons[i].GetComponent<SpriteRenderer>().color; }
		bool Barred(int i) { return buttons[i].stateInactive.activeSelf; }

		[Fact]
		public void MapShowsTheAreasThatCanBeSeenAndMarksThoseThatCannotBeEntered()
		{
			// The player stands at the start: the marker takes its place.
			Assert.True(farm.mapGui.IsOpen);
			Assert.True(farm.mapGui.playerMarker.isShown);
			Assert.Equal(buttons[0].transform.localPosition, farm.mapGui.playerMarker.transform.localPosition);
			Assert.False(buttons[0].isShown);

			// The meadow is seen and free, the forest seen but not owned, the castle waits for the
			// forest's story and until it is owned offers its purchase.
			Assert.Equal(new[] { Color.white, Color.white, new Color(0.7f, 0.7f, 0.7f, 0.7f) }, new[] { Tint(1), Tint(2), Tint(3) });
			Assert.Equal(new[] { false, true }, new[] { Barred(1), Barred(2) });
			Assert.True(buttons[3].enabled);
			farm.db.UpdateProduct("forest-pack", true, false);
			farm.mapGui.ReloadVisuals();
			Assert.False(buttons[3].enabled || Barred(2));

			PlayerProgression.SetStoryCompleted("book", "forest-id");
			farm.mapGui.ReloadVisuals();
			Assert.Equal(Color.white, Tint(3));
			Assert.True(buttons[3].enabled);
		}

		[Fact]
		public void TeleportToAnOwnedAreaFadesOutMovesThePlayerAndFadesBackIn()
		{
			var fade = farm.fade.GetComponent<SpriteRenderer>();
			// Held sitting by a cinematic: the teleport stands the player up and hands it back to idle.
			farm.player.stateMachine.SetNewState(new FarmPlayerEmpty());
			farm.player.animationController.Sit();
			buttons[1].SimulateClick();
			Assert.True(farm.map.IsTeleporting);
			Assert.False(farm.mapGui.IsOpen);
			EngineHost.Step(2);
			Assert.True(ScreenFade.IsFadingOut && fade.enabled);
			Assert.Same(beach, Map.CurrentArea);

			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == meadow, 2f));
			Assert.True(ScreenFade.IsFaded);
			Assert.Equal(Map.LeaveType.Teleport, Map.LastAreaLeave);
			Assert.True(Logged("Leaving action area: Beach"));
			Assert.True(Logged("[Analytics] ActionArea event=Teleport key=meadow"));
			Assert.False(farm.player.animationController.sitting);
			Assert.True(EngineHost.StepUntil(() => !farm.map.IsTeleporting, 2f));
			Assert.IsType<FarmPlayerIdle>(farm.player.stateMachine.state);
			Assert.True(EngineHost.StepUntil(() => !fade.enabled && !ScreenFade.IsBusy, 2f));
			NoExceptions();

			// An area that isn't loaded, with no scene manager and no area to fall back to, ends the teleport.
			meadow.LeaveArea();
			Assert.True(farm.map.TeleportNoCheck(farm.map.areas[3]));
			Assert.True(EngineHost.StepUntil(() => !farm.map.IsTeleporting && !fade.enabled && !ScreenFade.IsBusy, 3f));
			NoExceptions();
		}

		[Fact]
		public void LockedAreaIsRefusedAndOffersItsProductUntilItIsBought()
		{
			Assert.False(farm.map.Teleport(farm.map.areas[2]));
			Assert.True(Logged("Failed to teleport to: forest-id"));

			buttons[2].SimulateClick();
			EngineHost.Step(2);
			Assert.True(farm.buyPrompt.isOpen);
			Assert.False(farm.map.IsTeleporting);
			Assert.Same(beach, Map.CurrentArea);

			// The store's result path records the purchase; the map then lets the player in.
			farm.db.UpdateProduct("forest-pack", true, true);
			farm.buyPrompt.HideBuyPrompt();
			EngineHost.Step(2);
			Assert.False(Barred(2));
			buttons[2].SimulateClick();
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == forest, 3f));
		}
	}
}
