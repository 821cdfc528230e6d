using System;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// GUI objects shown and hidden, events, windows and their stack, screens, the exit confirmation.
	public class WindowTests : GuiTest
	{
		[Fact]
		public void ShowAndHidePlayEachAppearAnimationAndEndInPlace()
		{
			// Every appear animation is run through in turn, each in a fresh scene.
			foreach (GUIAppearAnimation anim in Enum.GetValues(typeof(GUIAppearAnimation)))
			{
				EmptyGUIObject obj = null;
				Scene(() =>
				{
					obj = Make<EmptyGUIObject>("Obj", null, V(100f, 50f));
					obj.appearAnimation = obj.disappearAnimation = anim;
					obj.appearTranslateSide = GUIAnimSide.Left;
					obj.dissappearTranslateSide = GUIAnimSide.Right;
				});
				obj.Hide(false);
				string name = anim.ToString();
				obj.Show();
				Step(6);
				Assert.Equal(anim != GUIAppearAnimation.None, obj.isTransitioning);
				// Mid-animation, each name part has its own effect: Scale shrinks, Translate
				// starts from the left side and Rotate turns.
				Assert.Equal(name.StartsWith("Scale"), obj.transform.localScale.x < 0.95f);
				Assert.Equal(name.Contains("Translate"), obj.transform.position.x < 99f);
				Assert.Equal(name.Contains("Rotate"), obj.transform.localRotation != Quaternion.identity);
				Wait(0.4f);
				Assert.True(obj.isShown && !obj.isTransitioning);
				Near(V(100f, 50f), obj.transform.position);
				Near(Vector3.one, obj.transform.localScale);

				obj.Hide();
				Step(6);
				Assert.False(obj.isShown);
				// The object leaves towards its disappear side, which is Right, so x grows past
				// its place.
				Assert.Equal(name.Contains("Translate"), obj.transform.position.x > 101f);
				// The object stays active while the hide animation plays. With None it is switched
				// off at once.
				Assert.Equal(anim != GUIAppearAnimation.None, obj.gameObject.activeSelf);
				Wait(0.4f);
				Assert.False(obj.gameObject.activeSelf);
			}

			// Inside an inactive parent the change is instant.
			var parent = new GameObject("Hidden parent");
			var inner = Make<EmptyGUIObject>("Inner", parent.transform);
			inner.appearAnimation = GUIAppearAnimation.Scale;
			inner.Hide(false);
			parent.SetActive(false);
			inner.Show();
			Assert.True(inner.isShown && !inner.isTransitioning);
			NoExceptions();
		}

		[Fact]
		public void EventWithoutMessageReachesReceiversAsOnClassName()
		{
			Button button = null;
			Recorder receiver = null;
			Scene(() =>
			{
				button = NewButton("Button", Vector3.zero);
				button.buttonData = "data";
				receiver = Make<Recorder>("Receiver");
				button.eventReceivers = new[] { receiver.gameObject };
			});
			button.SimulateClick();
			// With no message set, the event is sent as "On" plus the class name.
			Assert.Equal("OnButton", button.eventMessage);
			Assert.Equal("data", receiver.Last<Button.Event>().data);
		}

		[Fact]
		public void WindowsStackWithSoundsAndCloseByBackKeyAndByTouch()
		{
			GUIWindow first = null, second = null;
			AudioClip open = Clip("open"), close = Clip("close");
			Recorder receiver = null;
			Scene(() =>
			{
				GuiCamera();
				Make<GeneralInitialization>("Init").GUILevels = new string[0];
				first = Window<GUIWindow>("First", V(-200f, 0f));
				second = Window<GUIWindow>("Second", V(200f, 0f));
				foreach (var w in new[] { first, second })
				{
					w.openingSound = open;
					w.closingSound = close;
					w.closeOnTouch = true;
					Hittable(w);
				}
				receiver = Listen(first);
			});

			first.SetOpen(true);
			Assert.True(Playing(open));
			Step(3);
			Assert.True(first.transform.localScale.x < 1f);
			// A window counts as open only once its opening animation has finished.
			Assert.Equal(0, GUIWindow.OpenWindowCount());
			Wait(0.5f);
			Assert.Equal(GUIWindow.EventPhase.OpenedWindow, receiver.Last<GUIWindow.Event>().phase);
			second.SetOpen(true);
			Wait(0.5f);
			Assert.Equal(2, GUIWindow.OpenWindowCount());
			Assert.True(GUIWindow.IsWindowTop(second));

			// The back key hides the top window (without its closing sound).
			EngineHost.PressKey(KeyCode.Escape);
			Wait(0.5f);
			Assert.False(second.gameObject.activeSelf);
			Assert.True(GUIWindow.IsWindowTop(first));

			Tap(first);
			Assert.True(Playing(close));
			Wait(0.5f);
			Assert.False(first.gameObject.activeSelf);
			Assert.Equal(GUIWindow.EventPhase.ClosedWindow, receiver.Last<GUIWindow.Event>().phase);
			Assert.Equal(0, GUIWindow.OpenWindowCount());
			NoExceptions();
		}

		static GUIScreenNew.ScreenEvent Showing(bool show, GUIWindow window = null, GUIScreenNew screen = null, GUIObject obj = null, GameObject go = null)
		{
			// Lists with no entry are given as empty arrays rather than null.
			return new GUIScreenNew.ScreenEvent { show = show, window = window, screen = screen, guiObjects = obj != null ? new[] { obj } : new GUIObject[0], gameObjects = go != null ? new[] { go } : new GameObject[0] };
		}

		[Fact]
		public void ScreenOpensAndClosesItsWindowsObjectsAndSubScreens()
		{
			GUIScreenNew screen = null, sub = null;
			GUIWindow window = null;
			EmptyGUIObject subObject = null;
			GameObject plain = null;
			Recorder receiver = null;
			Scene(() =>
			{
				receiver = Make<Recorder>("Receiver");
				window = Window<GUIWindow>("Window");
				plain = Child("Plain", null);
				plain.SetActive(false);
				subObject = Make<EmptyGUIObject>("Sub object");
				subObject.gameObject.SetActive(false);
				sub = Make<GUIScreenNew>("Sub screen");
				sub.gameObject.SetActive(false);
				sub.eventReceivers = new GameObject[0];
				sub.openEvents = new[] { Showing(true, obj: subObject) };
				sub.closeEvents = new[] { Showing(false, obj: subObject) };
				screen = Make<GUIScreenNew>("Screen");
				screen.eventReceivers = new[] { receiver.gameObject };
				screen.eventMessage = "Got";
				screen.openEvents = new[] { Showing(true, window, sub, go: plain) };
				screen.closeEvents = new[] { Showing(false, window, sub, go: plain) };
			});
			Wait(0.5f);
			Assert.True(screen.isOpen && sub.isOpen && window.isOpen && subObject.isShown && plain.activeSelf);
			Assert.Equal(GUIScreenNew.EventPhase.OpenedScreen, receiver.Last<GUIScreenNew.Event>().phase);

			screen.SetOpen(false);
			// The screen stays active while its close plays out, and is switched off afterwards.
			Assert.True(screen.gameObject.activeSelf);
			Wait(0.5f);
			Assert.False(screen.gameObject.activeSelf || sub.gameObject.activeSelf || window.gameObject.activeSelf);
			Assert.False(subObject.gameObject.activeSelf || plain.activeSelf);
			Assert.Equal(GUIScreenNew.EventPhase.ClosedScreen, receiver.Last<GUIScreenNew.Event>().phase);
			NoExceptions();
		}

		ExitDialogue BuildExit(bool withInit)
		{
			ExitDialogue exit = null;
			Scene(() =>
			{
				var window = Make<GUIWindow>("Exit window");
				exit = Make<ExitDialogue>("Exit");
				exit.window = window;
				if (withInit)
				{
					var init = Make<GeneralInitialization>("Init");
					init.GUILevels = new string[0];
					// This sets the private exit menu, so that Escape with nothing open reaches
					// this dialogue.
					Set(init, "exitMenu", exit);
				}
			});
			Wait(0.5f);
			return exit;
		}

		// ExitDialogue's start-up hide was declared as OnAwake, which nothing calls.
		[Fact]
		public void ExitConfirmationStartsHiddenAndCancelsOrQuits()
		{
			var exit = BuildExit(false);
			Assert.False(exit.IsOpen);
			exit.Show();
			Wait(0.5f);
			Assert.True(exit.IsOpen);
			exit.OnCancel();
			Wait(0.5f);
			Assert.False(exit.IsOpen);
			exit.Toggle();
			Wait(0.5f);
			exit.OnConfirm();
			Assert.True(Application.isQuitting);
		}

		[Fact]
		public void EscapeWithNoWindowOpenShowsTheQuitConfirmation()
		{
			var exit = BuildExit(true);
			EngineHost.PressKey(KeyCode.Escape);
			Step(2);
			Assert.True(exit.IsOpen);
			// Escape only asks for confirmation and never quits by itself.
			Assert.False(Application.isQuitting);
			NoExceptions();
		}

		[Fact]
		public void TemporaryObjectHidesAfterItsLifeAndIsDestroyed()
		{
			TemporaryGUIObject message = null;
			Scene(() =>
			{
				message = Make<TemporaryGUIObject>("Message");
				message.lifeTime = 1f;
				message.disappearAnimation = GUIAppearAnimation.Scale;
			});
			Wait(0.9f);
			Assert.True(message.isShown);
			// The life of 1 s has passed, so the object is hidden but still exists while the Scale
			// disappear plays.
			Wait(0.2f);
			Assert.False(message.isShown);
			Assert.True(message != null);
			Wait(0.5f);
			Assert.True(message == null);
		}

		[Fact]
		public void SnapSideMovesObjectToItsScreenSideWithMargin()
		{
			EmptyGUIObject corner = null, left = null;
			Scene(() =>
			{
				corner = Make<EmptyGUIObject>("Corner", null, V(5f, 5f, 3f));
				var snap = corner.gameObject.AddComponent<GUISnapSide>();
				snap.snapSide = GUIAnimSide.TopRight;
				snap.distanceX = 40f;
				snap.distanceY = 20f;
				left = Make<EmptyGUIObject>("Left", null, V(5f, 5f));
				left.gameObject.AddComponent<GUISnapSide>().snapSide = GUIAnimSide.Left;
			});
			// On mobile 10 is added to each margin.
			Near(V(640f - 50f, 360f - 30f, 3f), corner.transform.position);
			// Left keeps its y and z. Its x is the left edge plus the mobile margin of 10.
			Near(V(-640f + 10f, 5f), left.transform.position);
			// The recorded awake position is the snapped one, not the one the object was made at.
			Near(corner.transform.position, corner.awakePosition);
		}
	}
}
