using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// Records the touch phases an object receives.
	public class TouchLog : MonoBehaviour
	{
		public readonly List<TouchFlag> flags = new List<TouchFlag>();
		public readonly List<string> messages = new List<string>();
		void OnTouch(TouchEvent ev) { flags.Add(ev.flag); }
		void OnTap() { messages.Add("OnTap"); }
		void OnBeginTouch() { messages.Add("OnBeginTouch"); }
		void Poked() { messages.Add("Poked"); }
	}

	// Reports each swipe a SwipeControl recognises.
	public class SwipeLog : SwipeControl
	{
		public readonly List<string> swipes = new List<string>();
		protected override void OnSwipeMotion(SwipeData swipe) { swipes.Add(swipe.swipeType + "x" + swipe.numFingers + (swipe.ended ? "" : "...")); }
	}

	// Touch input: routing by priority, camera rays, forwarding, 3D taps, the blocking layer, the allow-touch rule,
	// swipes and drag scrolling.
	public class TouchTests : GuiTest
	{
		static TouchLog Target(string name, Vector3 position, float size = 100f)
		{
			var target = Make<TouchLog>(name, null, position);
			Hittable(target, size);
			return target;
		}

		// A perspective world camera looking down +z from z = -10, with the given tap control.
		static Camera WorldCamera<T>(float depth) where T : TapHandler
		{
			var cam = Make<Camera>("World camera", null, V(0f, 0f, -10f));
			cam.depth = depth;
			cam.gameObject.AddComponent<T>();
			return cam;
		}

		[Fact]
		public void HighestPriorityHandlerWithAHitKeepsTheTouch()
		{
			TouchLog gui = null, world = null;
			Scene(() =>
			{
				var guiCamera = GuiCamera();
				guiCamera.depth = 10f;
				guiCamera.GetComponent<CameraTapControl>().raycastLayerName = "Overlay";
				WorldCamera<CameraTapControl>(0f);
				gui = Target("GUI button", V(0f, 0f));
				gui.gameObject.layer = LayerMask.NameToLayer("Overlay");
				world = Target("World thing", V(0f, 0f, 50f), 1000f);
			});
			TapAt(Vector3.zero);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Tap }, gui.flags);
			Assert.Empty(world.flags);

			TapAt(V(300f, 0f));
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Tap }, world.flags);
			Assert.Equal(2, gui.flags.Count);
		}

		[Fact]
		public void TapsStillLandAfterTheCameraHoldingAPressWasSwitchedOff()
		{
			Camera camera = null;
			TouchLog target = null;
			Scene(() =>
			{
				camera = GuiCamera();
				target = Target("Thing", Vector3.zero);
			});
			EngineHost.Drag(Screen(Vector3.zero), Screen(Vector3.zero), 4);
			Step(2);
			camera.gameObject.SetActive(false);
			Step(5);
			camera.gameObject.SetActive(true);
			TapAt(Vector3.zero);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.BeginTouch, TouchFlag.Tap }, target.flags);
		}

		[Fact]
		public void AHandlerOutsideTheSequencerTakesTapsEveryFrameAndAfterBeingSwitchedOff()
		{
			Camera camera = null;
			TouchLog target = null;
			Scene(() =>
			{
				TapSequencer.instance.ToString();
				camera = GuiCamera();
				camera.GetComponent<CameraTapControl>().useTapSequencer = false;
				target = Target("Thing", Vector3.zero);
			});
			TapAt(Vector3.zero);
			camera.gameObject.SetActive(false);
			Step(2);
			camera.gameObject.SetActive(true);
			TapAt(Vector3.zero);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Tap, TouchFlag.BeginTouch, TouchFlag.Tap }, target.flags);
		}

		[Fact]
		public void CameraRayDragsDraggableObjectsAndCancelsWhenReleasedOff()
		{
			TouchLog target = null;
			Scene(() =>
			{
				GuiCamera();
				target = Target("Handle", Vector3.zero);
				var touch = target.gameObject.AddComponent<TouchBehaviour>();
				touch.draggable = true;
				touch.receivers = new List<GameObject>();
			});
			DragGui(Vector3.zero, V(0f, 200f), 4);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.BeginDrag, TouchFlag.Drag, TouchFlag.Drag, TouchFlag.Drag, TouchFlag.EndDrag }, target.flags);

			target.GetComponent<TouchBehaviour>().draggable = false;
			target.flags.Clear();
			DragGui(Vector3.zero, V(0f, 200f), 4);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Cancel }, target.flags);
		}

		[Fact]
		public void TouchBehaviourForwardsMatchingPhasesToItsReceivers()
		{
			TouchLog target = null, receiver = null;
			TouchBehaviour forward = null;
			Scene(() =>
			{
				GuiCamera();
				target = Target("Source", Vector3.zero);
				receiver = Make<TouchLog>("Receiver");
				forward = target.gameObject.AddComponent<TouchBehaviour>();
				forward.receivers = new List<GameObject> { receiver.gameObject };
				forward.receiveFlags = TouchFlag.Tap | TouchFlag.BeginTouch;
			});
			TapAt(Vector3.zero);
			Assert.Equal(new[] { "OnBeginTouch", "OnTap" }, receiver.messages);
			forward.receiveMessage = "Poked";
			forward.receiveFlags = TouchFlag.Tap;
			TapAt(Vector3.zero);
			Assert.Equal("Poked", receiver.messages.Last());
			Assert.Equal(3, receiver.messages.Count);
		}

		[Fact]
		public void ObjectTapsSkipThePlayerAndObjectsOutOfRangeAndLandOnNonExclusiveOnes()
		{
			TouchLog player = null, near = null, far = null;
			Scene(() =>
			{
				WorldCamera<ObjectTapControl>(0f).GetComponent<ObjectTapControl>().raycastLayerMask = 1;
				player = Target("Player", V(0f, 0f), 2f);
				player.tag = "PlayerSelf";
				near = Target("Tree", V(0f, 0f, 5f), 4f);
				far = Target("Hill", V(0f, 0f, 40f), 100f);
				near.gameObject.AddComponent<ObjectTouchBehaviour>().minTouchDistance = 20f;
			});
			TapAt(Vector3.zero);
			Assert.Empty(player.flags);
			Assert.Empty(near.flags);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Tap }, far.flags);

			// A non-exclusive object had its touch held without a begin and cancelled on release.
			far.GetComponent<ObjectTouchBehaviour>().touchExclusive = false;
			TapAt(Vector3.zero);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Tap, TouchFlag.BeginTouch, TouchFlag.Tap }, far.flags);
		}

		[Fact]
		public void TapLayerBlocksLowerHandlersUntilPaused()
		{
			TouchLog thing = null;
			TapLayer layer = null;
			Scene(() =>
			{
				GuiCamera();
				thing = Target("Thing", Vector3.zero);
				layer = Make<TapLayer>("Tap layer");
				layer.configuredTapPriority = 5f;
			});
			TapAt(Vector3.zero);
			Assert.Empty(thing.flags);
			layer.paused = true;
			TapAt(Vector3.zero);
			Assert.Equal(new[] { TouchFlag.BeginTouch, TouchFlag.Tap }, thing.flags);
		}

		[Fact]
		public void GuiTouchIsAllowedOnlyInAnAreaForObjectsThatAskForIt()
		{
			CheckBox strict = null;
			HudArea area = null;
			Scene(() =>
			{
				GuiCamera();
				strict = Make<CheckBox>("Strict box");
				strict.icon = Child("icon", strict.transform);
				strict.allowTouchOnStandalone = false;
				Hittable(strict);
				area = Make<HudArea>("Area");
				area.areaID = new ActionAreaID();
			});
			Map.CurrentArea = null;
			Assert.False(TouchHelper.AllowTouch);
			Tap(strict);
			Assert.False(strict.isChecked);

			Map.CurrentArea = area;
			Assert.True(TouchHelper.AllowTouch);
			Assert.Equal("no", Storage.GetCellDataString("OverrideAllowTouch"));
			Tap(strict);
			Assert.True(strict.isChecked);
			Map.CurrentArea = null;
		}

		[Fact]
		public void SwipesAreReadByDirectionFingersAndArea()
		{
			SwipeLog swipes = null;
			Scene(() =>
			{
				swipes = Make<SwipeLog>("Swipe area");
				swipes.swipeCollisionRect = new Rect(0f, 0f, 640f, 720f);
			});
			EngineHost.Drag(V2(400f, 300f), V2(200f, 300f), 4);
			EngineHost.Drag(new[] { V2(100f, 100f), V2(200f, 100f) }, new[] { V2(100f, 300f), V2(200f, 300f) }, 4);
			EngineHost.Drag(V2(100f, 100f), V2(300f, 300f), 4);
			EngineHost.Drag(V2(900f, 300f), V2(1200f, 300f), 4);
			EngineHost.Drag(V2(100f, 300f), V2(130f, 300f), 4);
			Step(40);
			Assert.Equal(new[] { "Leftx1", "Upx2" }, swipes.swipes);

			swipes.registerSwipeEveryFrame = true;
			EngineHost.Drag(V2(100f, 300f), V2(400f, 300f), 3);
			Step(8);
			Assert.Equal(new[] { "Rightx1...", "Rightx1...", "Rightx1...", "Rightx1" }, swipes.swipes.Skip(2));
		}

		[Fact]
		public void DragScrollFollowsTheFingerAndCoastsAfterRelease()
		{
			TouchScroll scroll = null;
			Transform content = null;
			Scene(() =>
			{
				var overlay = GuiCamera();
				overlay.cullingMask = 1 << LayerMask.NameToLayer("Overlay");
				overlay.gameObject.AddComponent<GUICamera>();
				content = Child("Content", null).transform;
				var area = Child("Touch area", null);
				area.AddComponent<BoxCollider>().size = V(400f, 400f, 1f);
				scroll = Make<TouchScroll>("Scroll");
				scroll.touchArea = area.transform;
				scroll.targetTransform = content;
				scroll.min = -100f;
				scroll.max = 300f;
			});
			EngineHost.Drag(Screen(Vector3.zero), Screen(V(0f, 100f)), 5);
			Step(5);
			Assert.True(scroll.MouseDown && scroll.Velocity > 0.2f);
			Assert.Equal(80f, content.position.y, 1);
			Step(2);
			Assert.False(scroll.MouseDown);
			Wait(2f);
			Assert.Equal(0f, scroll.Velocity);
			Assert.True(scroll.ReachedMax);
			Assert.Equal(300f, content.position.y);

			// A drag that starts off the touch area scrolls nothing.
			EngineHost.Drag(Screen(V(500f, 0f)), Screen(V(500f, -300f)), 5);
			Step(8);
			Assert.Equal(300f, content.position.y);
		}
	}
}
