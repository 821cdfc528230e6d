using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// The named object registry, the world-tracking marker, and text checks (validation, e-mail, profanity).
	public class RegistryTextTests : GuiTest
	{
		/// <summary>
		/// Makes a tracker on its own object named "&lt;name&gt; object". With allowQueue set, it
		/// waits for a name that is already taken instead of being refused.
		/// </summary>
		static ObjectTracker Tracker(string objectName, bool allowQueue = false)
		{
			var tracker = Make<ObjectTracker>(objectName + " object");
			tracker.objectName = objectName;
			tracker.allowQueue = allowQueue;
			return tracker;
		}

		// The queued tracker that took over a name kept no record of it, so disabling it left it in the registry.
		[Fact]
		public void QueuedTrackerTakesOverTheNameAndGivesItBack()
		{
			ObjectTracker first = null, second = null, refused = null;
			Scene(() =>
			{
				first = Tracker("bird");
				second = Tracker("bird", true);
				refused = Tracker("bird");
			});
			Assert.Same(first, ObjectTracker.Find("bird"));
			Assert.True(Logged("An object is already registered with the same name: bird"));
			// The refused tracker is switched off before the first one lets go, so the name can
			// only pass to the queued tracker.
			refused.gameObject.SetActive(false);

			first.gameObject.SetActive(false);
			Assert.Same(second, ObjectTracker.Find("bird"));
			second.gameObject.SetActive(false);
			Assert.Null(ObjectTracker.Find("bird"));
			// Switching the tracker back on registers the name again.
			second.gameObject.SetActive(true);
			Assert.Same(second, ObjectTracker.Find("bird"));
		}

		[Fact]
		public void MarkerFollowsItsTrackedObjectOnTheOverlayAndStaysOnScreen()
		{
			ObjectTracker chick = null;
			ObjectGUILocator marker = null;
			EmptyGUIObject arrow = null;
			Scene(() =>
			{
				var overlay = GuiCamera();
				overlay.cullingMask = 1 << LayerMask.NameToLayer("Overlay");
				overlay.gameObject.AddComponent<GUICamera>();
				var managers = Make<GlobalFarmManagers>("Managers");
				managers.farmCamera = NewFarmCamera();
				managers.farmCamera.enabled = false;
				chick = Tracker("chick");
				chick.transform.position = V(0f, 0f, 10f);
				marker = Make<ObjectGUILocator>("Marker");
				marker.objectName = "chick";
				marker.keepOnScreen = true;
				marker.keepInsideMargin = V2(64f, 36f);
				marker.outsideScreenFixedX = new ObjectGUILocator.OutsideScreenFixed();
				marker.outsideScreenFixedY = new ObjectGUILocator.OutsideScreenFixed();
				arrow = Make<EmptyGUIObject>("Arrow", marker.transform);
				marker.disableGUIObject = arrow;
			});
			Assert.False(arrow.gameObject.activeSelf);
			Step();
			Assert.True(arrow.isShown);
			Near(V(0f, 0f, -90f), marker.transform.position);

			chick.transform.position = V(2f, 0f, 10f);
			Step();
			Assert.True(marker.transform.position.x > 100f);
			chick.transform.position = V(100f, 0f, 10f);
			Step();
			// The marker is held at the right screen edge less the keep-inside margin: 640 - 64 =
			// 576.
			Assert.Equal(640f - 64f, marker.transform.position.x, 1);

			chick.isVisible = false;
			// Once the chick is not visible, the arrow is switched off within half a second.
			Wait(0.5f);
			Assert.False(arrow.gameObject.activeSelf);
			chick.isVisible = true;
			Step();
			marker.DestroyObject();
			Wait(0.6f);
			// Unity's overloaded == reports a destroyed object as null.
			Assert.True(marker == null);
			NoExceptions();
		}

		[Fact]
		public void MarkerWithoutAGuiObjectIsDestroyed()
		{
			ObjectGUILocator marker = null;
			Scene(() => marker = Make<ObjectGUILocator>("Marker"));
			marker.DestroyObject();
			Step();
			Assert.True(marker == null);
			NoExceptions();
		}

		[Fact]
		public void TextChecksGiveTheirMessagesAndEmailsAreChecked()
		{
			var tooShort = Assert.Throws<InputException>(() => InputUtility.VerifyText("name", "ab", 3, 10, TextSpec.Letters, TextSpec.None));
			Assert.Equal("The name needs to be at least 3 characters long.", tooShort.Message);
			var digits = Assert.Throws<InputException>(() => InputUtility.VerifyText("name", "ab1", TextSpec.Letters | TextSpec.Space, TextSpec.None));
			Assert.Equal("The name can only contain letters between a-z and A-Z and spaces", digits.Message);
			// The last argument names what the text must contain: "abc" fails because it has no
			// digit.
			Assert.Throws<InputException>(() => InputUtility.VerifyText("code", "abc", TextSpec.Everything, TextSpec.Numbers));
			// Å is outside a-z and A-Z, so plain Letters rejects it.
			Assert.False(InputUtility.TryVerifyText("Åsa", TextSpec.Letters, TextSpec.None));
			Assert.True(InputUtility.TryVerifyText("Åsa 7", TextSpec.Letters | TextSpec.UnicodeLetters | TextSpec.Numbers | TextSpec.Space, TextSpec.Letters));
			// Null text gives false rather than an exception.
			Assert.False(InputUtility.TryVerifyText(null, TextSpec.Everything, TextSpec.None));

			Assert.True(InputUtility.IsValidEmail("parent.name@example.com"));
			Assert.True(InputUtility.IsValidEmail("anna@bücher.de"));
			Assert.False(InputUtility.IsValidEmail("parent@@example.com"));
			Assert.False(InputUtility.IsValidEmail("no-at-sign.example.com"));
			Assert.Equal("Hello", InputUtility.CapitalizeText("hELLO"));

			Assert.True(InputUtility.ContainsProfanity("Oh SHIT no"));
			Assert.True(InputUtility.ContainsProfanity("crap"));
			Assert.False(InputUtility.ContainsProfanity("scrapbook"));
			// This is caught by "dickens", not "scrapbook", which passes on its own just above.
			Assert.True(InputUtility.ContainsProfanity("scrapbook dickens"));
			int removed;
			// Only the matched part is cut out of the word, and it counts as one removal.
			Assert.Equal("what a shame", InputUtility.RemoveProfanity("what a fuckshame", out removed));
			Assert.Equal(1, removed);
		}

		// A removed first word left a leading space; matches already dropped as overlapping knocked out later ones.
		[Fact]
		public void RemovingProfanityLeavesNoLeadingSpaceOrOverlappedLeftovers()
		{
			int removed;
			Assert.Equal("hello there", InputUtility.RemoveProfanity("fuck hello there", out removed));
			// The whole first word goes with its space, while the match inside "xfuckx" leaves its
			// outer letters.
			Assert.Equal("xx", InputUtility.RemoveProfanity("shit xfuckx", out removed));

			// This swaps the private static word list. The finally block puts the shipped list
			// back so that later tests see it.
			FieldInfo full = typeof(InputUtility).GetField("profanityWordsFull", BindingFlags.Static | BindingFlags.NonPublic);
			var shipped = (string[])full.GetValue(null);
			try
			{
				// A longer list than the shipped one: three words that overlap in a chain.
				full.SetValue(null, new[] { "abcde", "defgh", "ghij" });
				// "defgh" overlaps "abcde" and is dropped. "ghij" overlaps only the dropped match,
				// so it is still removed. Cutting 0-4 and 6-9 leaves "f".
				Assert.Equal("f", InputUtility.RemoveProfanity("abcdefghij", out removed));
				// The match dropped as overlapping is not counted, so 3 words give 2 matches.
				Assert.Equal(2, InputUtility.GetProfanityMatches("abcdefghij", true).Length);
			}
			finally
			{
				full.SetValue(null, shipped);
			}
		}
	}
}
