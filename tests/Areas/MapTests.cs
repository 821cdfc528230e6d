using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The world map: what it shows, teleporting to an owned area, refusing a locked one.
	public class MapTests : AreaTest
	{
		readonly Farm farm;
		readonly StartActionArea beach;
		readonly PlayerTransitionArea meadow, forest;
		readonly Button[] buttons;
		readonly Color locked = new Color(0.7f, 0.7f, 0.7f, 0.7f);

		public MapTests()
		{
			Button[] b = null;
			farm = Farm.Build(f =>
			{
				b = new[] { "start", "meadow", "forest", "castle" }.Select(key =>
				{
					var button = NewButton("Map-" + key, f.mapWindow.transform, key);
					button.gameObject.AddComponent<SpriteRenderer>();
					button.stateInactive = Go("inactive", button.transform);
					button.eventReceivers = new[] { f.mapGui.gameObject };
					button.eventMessage = "OnMapAreaPress";
					return button;
				}).ToArray();
				f.mapGui.teleportButtons = b;
				f.map.areas = new[]
				{
					new Map.Area { areaID = "book-start", areaKey = "start", storybookKey = "book", areaName = "Beach" },
					new Map.Area { areaID = "meadow-id", areaKey = "meadow", storybookKey = "book", areaName = "Meadow" },
					new Map.Area { areaID = "forest-id", areaKey = "forest", storybookKey = "book", areaName = "Forest" },
					new Map.Area { areaID = "castle-id", areaKey = "castle", storybookKey = "book", areaName = "Castle" },
				};
				f.db.areas = new[]
				{
					new ActionAreaDatabase.ActionArea { id = "book-start" },
					new ActionAreaDatabase.ActionArea { id = "meadow-id", requireAreaID = "book-start" },
					new ActionAreaDatabase.ActionArea { id = "forest-id", requireAreaID = "book-start" },
					new ActionAreaDatabase.ActionArea { id = "castle-id", requireAreaID = "forest-id" },
				};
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
		}

		static Color Tint(Button b) { return b.GetComponent<SpriteRenderer>().color; }

		[Fact]
		public void MapShowsTheAreasThatCanBeSeenAndMarksThoseThatCannotBeEntered()
		{
			farm.mapGui.Show();
			EngineHost.Step();
			Assert.True(farm.mapGui.IsOpen);

			// The player stands at the start: the marker takes its place.
			Assert.True(farm.mapGui.playerMarker.isShown);
			Assert.Equal(buttons[0].transform.localPosition, farm.mapGui.playerMarker.transform.localPosition);
			Assert.False(buttons[0].isShown);

			// The meadow is seen and free; the forest is seen but not owned.
			Assert.Equal(Color.white, Tint(buttons[1]));
			Assert.False(buttons[1].stateInactive.activeSelf);
			Assert.Equal(Color.white, Tint(buttons[2]));
			Assert.True(buttons[2].stateInactive.activeSelf);

			// The castle waits for the forest's story; until it is owned it offers its purchase.
			Assert.Equal(locked, Tint(buttons[3]));
			Assert.True(buttons[3].enabled);
			farm.db.UpdateProduct("forest-pack", true, false);
			farm.mapGui.ReloadVisuals();
			Assert.False(buttons[3].enabled);
			Assert.False(buttons[2].stateInactive.activeSelf);

			PlayerProgression.SetStoryCompleted("book", "forest-id");
			farm.mapGui.ReloadVisuals();
			Assert.Equal(Color.white, Tint(buttons[3]));
			Assert.True(buttons[3].enabled);
		}

		[Fact]
		public void TeleportToAnOwnedAreaFadesOutMovesThePlayerAndFadesBackIn()
		{
			farm.mapGui.Show();
			EngineHost.Step();
			var fadeRenderer = farm.fade.GetComponent<SpriteRenderer>();

			buttons[1].SimulateClick();
			Assert.True(farm.map.IsTeleporting);
			Assert.False(farm.mapGui.IsOpen);
			EngineHost.Step(2);
			Assert.True(ScreenFade.IsFadingOut);
			Assert.True(fadeRenderer.enabled);
			Assert.Same(beach, Map.CurrentArea);

			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == meadow, 2f));
			Assert.True(ScreenFade.IsFaded);
			Assert.Equal(Map.LeaveType.Teleport, Map.LastAreaLeave);
			Assert.True(Logged("Leaving action area: Beach"));
			Assert.True(Logged("[Analytics] ActionArea event=Teleport key=meadow"));
			Assert.IsType<FarmPlayerIdle>(farm.player.stateMachine.state);

			Assert.True(EngineHost.StepUntil(() => !farm.map.IsTeleporting, 2f));
			Assert.True(EngineHost.StepUntil(() => !fadeRenderer.enabled, 2f));
			Assert.False(ScreenFade.IsBusy);
			NoExceptions();
		}

		[Fact]
		public void LockedAreaIsRefusedAndOffersItsProductUntilItIsBought()
		{
			farm.mapGui.Show();
			EngineHost.Step();

			Assert.False(farm.map.Teleport(farm.map.areas[2]));
			Assert.True(Logged("Failed to teleport to: forest-id"));

			buttons[2].SimulateClick();
			EngineHost.Step(2);
			Assert.True(farm.buyPrompt.isOpen);
			Assert.False(farm.map.IsTeleporting);
			Assert.Same(beach, Map.CurrentArea);

			farm.db.UpdateProduct("forest-pack", true, true);
			farm.buyPrompt.HideBuyPrompt();
			EngineHost.Step(2);
			Assert.False(buttons[2].stateInactive.activeSelf);

			buttons[2].SimulateClick();
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == forest, 3f));
		}
	}
}
