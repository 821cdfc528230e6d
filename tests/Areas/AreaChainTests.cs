using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The chain of areas the player moves along: entering and leaving, the arrows to the next and
	// previous area, discs bound to scene objects, the start area and the paygate.
	public class AreaChainTests : EngineTest
	{
		/// <summary>
		/// The areas under test, chained Beach → Bridge → Shop in the constructor; some tests
		/// re-chain them with other areas.
		/// </summary>
		readonly Farm farm;
		readonly StartActionArea beach;
		readonly PlayerTransitionArea bridge;
		readonly PaygateActionArea shop;
		readonly FarmCamera.CameraConfiguration bridgeView = new FarmCamera.CameraConfiguration();

		public AreaChainTests()
		{
			farm = Farm.Build(f =>
			{
				// Entering Bridge loads "bridge" and "shop" but not "beach", and entering Beach
				// loads "beach" and "bridge", so each group's third entry is loaded along with it.
				f.SceneGroups(new[] { "Beach", "beach", "bridge", "" }, new[] { "Bridge", "bridge", "shop", "beach" }, new[] { "Shop", "shop", "", "bridge" });
				// Only Beach and Bridge have map entries; tests compare Map.LastArea with areas[0]
				// (Beach) and areas[1] (Bridge).
				f.map.areas = new[] { new Map.Area { areaID = "start-id", areaName = "Beach" }, new Map.Area { areaID = "bridge-id", areaName = "Bridge" } };
			});
			beach = farm.Area<StartActionArea>("Beach", "start-id", "start");
			beach.playerMoveTransform = Go("BeachSpot", null, new Vector3(2f, 0f, 0f)).transform;
			beach.playerLookTransform = Go("BeachView", null, new Vector3(2f, 0f, 5f)).transform;
			beach.cameraControlPoint = Go("BeachCamera", null, new Vector3(2f, 4f, -8f)).transform;
			beach.CameraTarget = Go("BeachFocus", null, new Vector3(2f, 1f, 0f)).transform;
			bridge = farm.Area<PlayerTransitionArea>("Bridge", "bridge-id", "bridge");
			bridge.Camera = farm.camera;
			bridge.overrideCameraSettings = true;
			bridge.cameraSettings = bridgeView;
			shop = farm.Area<PaygateActionArea>("Shop", "shop-id", "shop");
			shop.productID = "island-pack";
			Farm.Chain(beach, bridge, shop);
			EngineHost.Step();
		}

		/// <summary>
		/// The start area stays busy while the player walks in; StepUntil gives false after 10 s,
		/// which fails the test rather than hanging it.
		/// </summary>
		void EnterBeach()
		{
			beach.EnterArea(false);
			Assert.True(EngineHost.StepUntil(() => !beach.IsBusy, 10f));
		}

		[Fact]
		public void EnteredAreaIsCurrentWithItsCameraAndSceneGroupsAndLeavingClearsThem()
		{
			// Taken before entering, so the test can show that leaving puts this view back.
			var defaultView = farm.camera.CurrentCameraSettings;
			bridge.EnterArea(true);
			Assert.Same(bridge, Map.CurrentArea);
			Assert.Same(bridgeView, farm.camera.CurrentCameraSettings);
			Assert.True(Logged("Entering action area: Bridge"));
			// An enter with true is reported as a Teleport.
			Assert.True(Logged("[Analytics] ActionArea event=Teleport key=bridge"));
			Assert.True(EngineHost.StepUntil(() => Farm.Loaded("bridge") && Farm.Loaded("shop"), 3f));
			Assert.False(Farm.Loaded("beach"));

			// Set first, so the assert below shows that leaving clears it.
			farm.arrows.resetButtonAvailable = true;
			bridge.LeaveArea(true, true);
			Assert.Null(Map.CurrentArea);
			Assert.Same(farm.map.areas[1], Map.LastArea);
			Assert.Equal(Map.LeaveType.Teleport, Map.LastAreaLeave);
			Assert.Same(defaultView, farm.camera.CurrentCameraSettings);
			Assert.False(farm.arrows.resetButtonAvailable);
			Assert.True(Logged("Leaving action area: Bridge"));
			Assert.True(EngineHost.StepUntil(() => !Farm.Loaded("bridge") && !Farm.Loaded("shop"), 3f));

			// A plain enter of the start area is not reported.
			beach.EnterArea(false);
			Assert.False(Logged("key=start"));
			NoExceptions();
		}

		[Fact]
		public void ArrowsMoveToTheNextAndPreviousAreasWithTheirCamerasAndGroups()
		{
			EnterBeach();
			// Entering the start area loads its own group and the one ahead.
			Assert.True(EngineHost.StepUntil(() => Farm.Loaded("beach") && Farm.Loaded("bridge"), 3f));

			beach.EnterNextArea(false);
			EngineHost.Step();
			Assert.Same(bridge, Map.CurrentArea);
			Assert.Same(bridgeView, farm.camera.CurrentCameraSettings);
			Assert.Equal(Map.LeaveType.MoveNext, Map.LastAreaLeave);
			// The area left is Beach, so its map entry becomes LastArea.
			Assert.Same(farm.map.areas[0], Map.LastArea);
			Assert.True(Logged("[Analytics] ActionArea event=Enter key=bridge"));
			// Moving on drops the group behind and loads the one two steps ahead.
			Assert.True(EngineHost.StepUntil(() => Farm.Loaded("shop") && !Farm.Loaded("beach"), 3f));
			Assert.True(Farm.Loaded("bridge"));

			bridge.EnterPreviousArea(false);
			// Moving back takes more than one frame, so this waits instead of stepping once.
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == beach, 3f));
			Assert.Equal(Map.LeaveType.MovePrevious, Map.LastAreaLeave);
			Assert.Same(farm.map.areas[1], Map.LastArea);
			Assert.NotSame(bridgeView, farm.camera.CurrentCameraSettings);
			NoExceptions();
		}

		[Fact]
		public void NextAreaIsRefusedWhileTheNextStoryIsNotOwned()
		{
			var castle = Hidden<StoryActionArea>("Castle", null);
			castle.areaID = new ActionAreaID { key = "castle" };
			Set(castle.areaID, "id", "castle-id");
			Farm.Chain(beach, bridge, castle);
			// Only the castle needs a product, and it is not owned until UpdateProduct below.
			farm.db.products = new[] { new ActionAreaDatabase.ProductGroup { productID = "castle-pack", areaIDs = new[] { "castle-id" } } };
			EnterBeach();

			// The refused move is Beach → Bridge: Bridge needs no product, so the lock comes from
			// the castle further along the chain.
			beach.EnterNextArea(false);
			// A few frames show that no move was only delayed.
			EngineHost.Step(3);
			Assert.Same(beach, Map.CurrentArea);
			Assert.Contains(EngineHost.Log, l => l.type == LogType.Error && l.message == "Next area is locked");

			farm.db.UpdateProduct("castle-pack", true, false);
			beach.EnterNextArea(false);
			EngineHost.Step(3);
			Assert.Same(bridge, Map.CurrentArea);
		}

		[Fact]
		public void DiscBoundToASceneObjectPokesItOnlyWhileItsAreaIsCurrent()
		{
			var bell = Make<InteractibleObject>("Bell");
			bell.interactionSound = Clip("ding");
			bridge.nfcInteractables.Add(new PlayerActionArea.NFCInteractables { interactables = new[] { bell }, nfcDisk = Toys.ToyType.Button });
			int Dings(Toys.ToyType disc)
			{
				Toys.ToyEventManager.SimulateScan(disc);
				// Counts the sources that play the bell's clip, so each poke adds one and the
				// totals below add up.
				return All<AudioSource>().Count(a => a.clip == bell.interactionSound);
			}
			EnterBeach();
			// With Beach current, Bridge's disc has no effect.
			Assert.Equal(0, Dings(Toys.ToyType.Button));

			// Reached by the arrow, the area's disc pokes the bell, and no longer once the player
			// has moved back.
			beach.EnterNextArea(false);
			EngineHost.Step();
			Assert.Same(bridge, Map.CurrentArea);
			// Only the bound disc pokes the bell.
			Assert.Equal(0, Dings(Toys.ToyType.MeowMeow));
			Assert.Equal(1, Dings(Toys.ToyType.Button));
			bridge.EnterPreviousArea(false);
			EngineHost.Step(2);
			Assert.Same(beach, Map.CurrentArea);
			Assert.Equal(1, Dings(Toys.ToyType.Button));

			// Entered and left directly, the same holds.
			beach.LeaveArea(false, false);
			bridge.EnterArea(true);
			Assert.Equal(2, Dings(Toys.ToyType.Button));
			bridge.LeaveArea(false, false);
			Assert.Equal(2, Dings(Toys.ToyType.Button));
		}

		[Fact]
		public void StartAreaWalksThePlayerInShowsTheStartControlsAndPreparesWhatIsAhead()
		{
			var party = farm.Area<PartyActionArea>("Party");
			party.unlockableRewards = new[] { new PartyActionArea.UnlockableReward { id = "turtle", prefab = Prefab("Turtle"), spawnPoints = new[] { Go("Nest").transform } } };
			// One unlocked of three, so exactly one Turtle is spawned.
			farm.unlockables.unlockableItems.Add(new Unlockables.Unlockable { nameID = "turtle", unlockedCount = 1, maxCount = 3 });
			// Party is two steps ahead, yet its reward is spawned as soon as the start area is
			// entered.
			Farm.Chain(beach, bridge, party);
			EngineHost.Step();

			beach.EnterArea(true);
			// The camera is placed at once rather than eased there.
			Assert.Equal(beach.cameraControlPoint.position, farm.camera.transform.position);
			Assert.Equal(Quaternion.LookRotation(beach.CameraTarget.position - beach.cameraControlPoint.position), farm.camera.transform.rotation);
			Assert.Equal(GameSettings.CameraMode.ZONES, GameSettings.CameraSetting);
			Assert.Same(beach.cameraControlPoint, farm.camera.CameraControlNodes.Single());
			Assert.Same(beach.CameraTarget, farm.camera.Targets.Single().target);
			Assert.True(beach.IsBusy);
			Assert.Equal(1, Count("Turtle"));
			Assert.Equal(Toys.ToyType.Sofia, beach.CurrentSelectedToy());

			Assert.True(EngineHost.StepUntil(() => !beach.IsBusy, 10f));
			// The walk ends near the spot, not exactly on it.
			Assert.True((farm.player.transform.position - beach.playerMoveTransform.position).magnitude < 0.6f);
			// One more second lets the player turn toward BeachView, which lies straight along +z
			// from BeachSpot. A dot above 0.98 means within about 11.5 degrees.
			EngineHost.StepSeconds(1f);
			Assert.True(Vector3.Dot(farm.player.transform.forward, Vector3.forward) > 0.98f);
			Assert.True(farm.parents.parentOptionsButton.isShown && farm.arrows.startButton.isShown && farm.arrows.pulsateRightArrow);

			beach.EnterNextArea(false);
			EngineHost.Step(3);
			Assert.False(farm.parents.parentOptionsButton.isShown || farm.arrows.startButton.isShown || farm.arrows.pulsateRightArrow);
		}

		[Fact]
		public void PaygateAsksForItsProductHoldsThePlayerAndLetsThemOnOnceItIsBought()
		{
			var dock = farm.Area<PlayerTransitionArea>("Dock", "dock-id", "dock");
			dock.Camera = farm.camera;
			Farm.Chain(beach, bridge, shop, dock);
			bridge.EnterArea(true);
			EngineHost.Step();

			bridge.EnterNextArea(false);
			EngineHost.Step();
			Assert.Same(shop, Map.CurrentArea);
			Assert.True(Logged("Paygate for: island-pack"));
			Assert.True(farm.buyPrompt.isOpen);
			// A second later the paygate still holds the player.
			EngineHost.StepSeconds(1f);
			Assert.Same(shop, Map.CurrentArea);

			// Moving on without the product asks again and stays.
			farm.buyPrompt.HideBuyPrompt();
			EngineHost.Step();
			shop.EnterNextArea(false);
			EngineHost.Step(3);
			Assert.Same(shop, Map.CurrentArea);
			Assert.True(farm.buyPrompt.isOpen);

			// The store's result path records the purchase; the paygate sees it and moves on.
			farm.db.UpdateProduct("island-pack", true, true);
			// No further EnterNextArea call is made: within three frames the paygate moves the
			// player on by itself.
			EngineHost.Step(3);
			Assert.Same(dock, Map.CurrentArea);
			Assert.True(Logged("[Analytics] ActionArea event=Enter key=dock"));
		}

		[Fact]
		public void SafeTeleportWithNoCurrentAreaLoadsTheTargetGroupAndEntersIt()
		{
			var target = farm.map.areas[1];
			target.safeTeleporting = true;
			// There is no current area, and Bridge's group is not loaded yet.
			Assert.True(farm.map.TeleportNoCheck(target));
			Assert.True(EngineHost.StepUntil(() => Farm.Loaded("bridge"), 3f));
			// The loaded group's link fills in the map's entry.
			target.teleportArea = bridge;
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == bridge && !farm.map.IsTeleporting, 3f));
			NoExceptions();
		}
	}
}
