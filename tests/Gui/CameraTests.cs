using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// Cameras and screen: the farm camera rig, billboards, the overlay camera, ratio and resolution, sorting,
	// the custom cursor, water sampling.
	public class CameraTests : GuiTest
	{
		FarmCamera rig;
		Transform target;

		void BuildRig(Vector3 targetPosition, float heightOffset = 1f)
		{
			Scene(() =>
			{
				rig = NewFarmCamera();
				target = Child("Target", null).transform;
				target.position = targetPosition;
				rig.Targets = new[] { new FarmCamera.CameraTarget(target, 1f) };
				rig.defaultSettings.CameraSmoothMovement = true;
				rig.defaultSettings.CameraMovementTime = 0.05f;
				rig.defaultSettings.CameraSmoothRotation = true;
				rig.defaultSettings.CameraRotationTime = 0.05f;
				rig.defaultSettings.CameraTargetHeightOffset = heightOffset;
			});
		}

		void Settle(GameSettings.CameraMode mode)
		{
			GameSettings.CameraSetting = mode;
			Wait(1.5f);
		}

		[Fact]
		public void FarmCameraFollowsEachModeAndItsFocusAndOverrideCalls()
		{
			BuildRig(V(4f, 0f));
			Transform node = rig.CameraControlNodes[0];
			node.position = V(0f, 5f, -10f);
			Settle(GameSettings.CameraMode.FREE);
			Near(node.position, rig.transform.position, 0.05f);
			Near((target.position + Vector3.up - rig.transform.position).normalized, rig.transform.forward, 0.03f);

			Settle(GameSettings.CameraMode.SET_POINT);
			Near(V(0f, 8f, -10f), rig.transform.position, 0.05f);

			node.position = Vector3.zero;
			Settle(GameSettings.CameraMode.ZOO);
			Near(V(4f, 4f, -3f), rig.transform.position, 0.05f);

			rig.SetOverride(V(0f, 0f, -5f), Vector3.forward, Vector3.right);
			Settle(GameSettings.CameraMode.RAIL);
			Near(V(4f, 1f, -2f), rig.transform.position, 0.05f);

			var track = Make<Track>("Track");
			track.path = new[] { Child("t0", track.transform).transform, Child("t1", track.transform).transform };
			track.path[1].position = V(0f, 2f, 20f);
			rig.currentTrack = track;
			rig.currentTrackPosition = 1f;
			GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;
			rig.ForceTrackCameraPosition();
			Near(V(0f, 2f, 20f), rig.transform.position);

			Assert.Equal(70f, rig.camera.fieldOfView, 1);
			var focus = Child("Focus", null).transform;
			focus.position = rig.transform.position + V(0f, 0f, 10f);
			rig.SetCameraFocus(focus, 3f);
			Assert.Equal(2, rig.Targets.Length);
			Wait(6f);
			Assert.Equal(2f * Mathf.Atan(0.15f) * Mathf.Rad2Deg, rig.camera.fieldOfView, 1);
			rig.SetCameraFocus(null);
			Assert.Same(target, rig.Targets.Single().target);
			rig.OverrideSettings(new FarmCamera.CameraConfiguration { CameraFOV = 40f });
			Wait(6f);
			Assert.Equal(40f, rig.camera.fieldOfView, 1);
			rig.OverrideSettings(null);
			Assert.Same(rig.defaultSettings, rig.CurrentCameraSettings);
			Assert.Equal(70f, rig.CurrentCameraSettings.CameraFOV);
			NoExceptions();
		}

		// The second-nearest node was only updated with a new nearest one: the camera sat halfway between the
		// first two nodes, and at 0/0 when the target stood on the first node. One node alone was blended
		// halfway to a second.
		[Fact]
		public void RailCameraBlendsTheTwoNearestNodes()
		{
			BuildRig(V(0.5f, 0f), 0f);
			rig.CameraControlNodes[1].rotation = Quaternion.Euler(0f, 90f, 0f);
			Settle(GameSettings.CameraMode.RAIL);
			Near(V(0.735f, 0f, 2.99f), rig.transform.position, 0.05f);

			target.position = Vector3.zero;
			Wait(1.5f);
			Near(V(0f, 0f, 3f), rig.transform.position, 0.05f);

			// A single node blended toward a second one that isn't there.
			rig.CameraControlNodes = new[] { rig.CameraControlNodes[0] };
			target.position = V(2f, 0f);
			Wait(1.5f);
			NoExceptions();
			Near(V(2f, 0f, 3f), rig.transform.position, 0.05f);
		}

		[Fact]
		public void BillboardTurnsToTheFarmCameraWhenRendered()
		{
			GameObject board = null, helper = null;
			Scene(() =>
			{
				var managers = Make<GlobalFarmManagers>("Managers");
				managers.farmCamera = NewFarmCamera();
				managers.farmCamera.enabled = false;
				managers.farmCamera.transform.position = V(0f, 10f, -10f);
				board = Make<CameraFacingBillboard>("Sign", null, V(10f, 0f)).gameObject;
				helper = Child("Sign mesh", board.transform);
				helper.AddComponent<CameraFacingBillboardHelper>().cameraBillboard = board.GetComponent<CameraFacingBillboard>();
			});
			// The engine calls OnWillRenderObject on the renderer's object for each camera drawing it.
			helper.SendMessage("OnWillRenderObject");
			Near(V(-10f, 0f, -10f).normalized, board.transform.forward);
			var billboard = board.GetComponent<CameraFacingBillboard>();
			billboard.ignoreYaxis = false;
			billboard.reverseDirection = true;
			helper.SendMessage("OnWillRenderObject");
			Near(V(10f, -10f, 10f).normalized, board.transform.forward);
		}

		[Fact]
		public void OverlayCameraCopiesTheMainCameraWhileEnabledByVotes()
		{
			Camera main = null, overlay = null;
			Scene(() =>
			{
				main = Make<Camera>("Main camera", null, V(1f, 2f, 3f));
				main.tag = "MainCamera";
				main.fieldOfView = 45f;
				overlay = Make<Camera>("Overlay");
				overlay.gameObject.AddComponent<OverlayCamera>();
			});
			Assert.False(overlay.enabled);
			Step();
			Assert.Equal(Vector3.zero, overlay.transform.position);

			OverlayCamera.Enable();
			OverlayCamera.Enable();
			Step();
			Assert.True(overlay.enabled);
			Near(main.transform.position, overlay.transform.position);
			Assert.Equal(45f, overlay.fieldOfView);
			OverlayCamera.Disable();
			Assert.True(overlay.enabled);
			OverlayCamera.Disable();
			Assert.False(overlay.enabled);
			OverlayCamera.Disable();
			Assert.True(Logged("One too many disables on the overlay camera!"));
		}

		[Fact]
		public void RatioSelectorSizesTheGuiCameraForTheScreen()
		{
			foreach (var screen in new[] { (1024, 768, ScreenRatios.Normal4x3, 460f), (1280, 720, ScreenRatios.Wide16x9, 360f), (1280, 800, ScreenRatios.Wide16x10, 360f) })
			{
				EngineHost.SetScreen(screen.Item1, screen.Item2);
				Camera cam = null;
				Scene(() => cam = Make<Camera>("GUI camera").gameObject.AddComponent<CameraRatioSelector>().GetComponent<Camera>());
				Assert.Equal(screen.Item3, CameraRatioSelector.screenRatio);
				Assert.Equal(screen.Item4, cam.orthographicSize);
				Assert.Equal(screen.Item4, CameraRatioSelector.orthoSize);
			}
		}

		[Fact]
		public void ResolutionIsCappedByRatioOrFixedForKnownDevicesOncePerStart()
		{
			EngineHost.SetScreen(2048, 1536);
			Scene(() => Make<SetResolution>("Resolution"));
			Assert.Equal(1600, UnityEngine.Screen.width);
			Assert.Equal(1200, UnityEngine.Screen.height);

			Restart();
			SystemInfo.deviceModel = "sm-g900f";
			EngineHost.SetScreen(2560, 1440);
			SetResolution fix = null;
			Scene(() => fix = Make<SetResolution>("Resolution"));
			Step();
			Assert.True(Logged("Detected Samsung Galaxy S5."));
			Assert.Equal(1920, UnityEngine.Screen.width);
			Assert.True(fix == null);
			EngineHost.SetScreen(2048, 1536);
			Scene(() => Make<SetResolution>("Second"));
			Assert.Equal(2048, UnityEngine.Screen.width);
		}

		[Fact]
		public void RendererSortingTakesTheLayerIdBeforeTheName()
		{
			SpriteRenderer byId = null, byName = null;
			Scene(() =>
			{
				byId = Make<SpriteRenderer>("By id");
				var sortId = byId.gameObject.AddComponent<SetRendererSorting>();
				sortId.sortingLayerID = 3;
				sortId.sortingLayerName = "Ignored";
				sortId.sortingOrder = 7;
				byName = Make<SpriteRenderer>("By name");
				var sortName = byName.gameObject.AddComponent<SetRendererSorting>();
				sortName.sortingLayerName = "Foreground";
				sortName.sortingOrder = -2;
			});
			Step();
			Assert.Equal(3, byId.sortingLayerID);
			Assert.NotEqual("Ignored", byId.sortingLayerName);
			Assert.Equal(7, byId.sortingOrder);
			Assert.Equal("Foreground", byName.sortingLayerName);
			Assert.Equal(-2, byName.sortingOrder);
		}

		[Fact]
		public void CustomCursorFollowsThePointerOnTheGuiCamera()
		{
			FarmCursor cursor = null;
			Scene(() =>
			{
				cursor = Make<FarmCursor>("Cursor");
				cursor.guiCamera = GuiCamera();
				cursor.cursorObject = Child("Pointer", null);
				cursor.cursorObject.transform.position = V(0f, 0f, 5f);
			});
			Step();
			Assert.False(cursor.cursorObject.activeSelf);
			Assert.True(Cursor.visible);
			cursor.EnableCursor();
			Assert.False(Cursor.visible);
			TapAt(V(100f, 100f));
			Near(V(100f, 100f, 5f), cursor.cursorObject.transform.position);
			cursor.DisableCursor();
			Assert.True(Cursor.visible);
		}

		[Fact]
		public void WaterLevelIsSampledOnItsGridAndKept()
		{
			GameObject water = null;
			Scene(() =>
			{
				water = Child("Lake", null);
				water.layer = LayerMask.NameToLayer("Water");
				water.transform.position = V(0f, 2f);
				water.AddComponent<BoxCollider>().size = V(100f, 1f, 100f);
			});
			float level;
			Assert.True(MapUtility.IsUnderWater(V(1f, 1f, 2f), 0.5f, out level));
			Assert.Equal(2.5f, level, 3);
			Assert.False(MapUtility.IsUnderWater(V(0f, 5f), 0.5f));
			Assert.Equal(-10000f, MapUtility.GetWaterLevel(V(300f, 0f, 300f)));

			water.SetActive(false);
			Assert.Equal(2.5f, MapUtility.GetWaterLevel(V(-2f, 0f, 3f)), 3);
			Assert.Equal(0f, MapUtility.GetWaterLevel(V(6000f, 0f)));
			Assert.True(Logged("Sampled water level outside of bounds"));
		}
	}
}
