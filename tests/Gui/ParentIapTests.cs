using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// The grown-up side: parent lock, internet warning, parent options, the buy flow, the about window, the
	// unlock pop-up.
	public class ParentIapTests : GuiTest
	{
		GlobalFarmManagers managers;
		IAPGUIController iap;
		IAPPurchaseProductWindow prompt;
		IAPPurchaseSuccessWindow success;
		ParentLockWindow parentLock;
		GUIParentLayerController parents;
		IAPParentOptions options;

		// The GUI hub with the purchase windows, the parent lock and the parent options; product "pack" holds
		// area "paid".
		void BuildHub(Action more = null)
		{
			// English, so the challenge text contains "two fingers".
			LocalizationHelper.SetLanguage("en");
			Scene(() =>
			{
				GuiCamera();
				managers = Managers();
				managers.map = managers.gameObject.AddComponent<Map>();
				managers.map.areas = new Map.Area[0];
				managers.actionAreaDB = managers.gameObject.AddComponent<ActionAreaDatabase>();
				// Buying "pack" is checked through area "paid" counting as bought.
				managers.actionAreaDB.products = new[] { new ActionAreaDatabase.ProductGroup { productID = "pack", areaIDs = new[] { "paid" } } };
				managers.gameObject.AddComponent<RalvonexIAP>();

				var gui = Make<FarmGUIController>("GUI");
				iap = gui.IAP = Make<IAPGUIController>("IAP");
				prompt = iap.PurchaseProductWindow = Window<IAPPurchaseProductWindow>("Buy prompt");
				prompt.productNameText = Make<BadaTextMesh>("Product name", prompt.transform);
				prompt.buyButton = NewButton("Buy", V(0f, -100f), prompt.transform);
				success = iap.PurchaseSuccessfulWindow = Window<IAPPurchaseSuccessWindow>("Bought");
				success.itemNameText = Make<BadaTextMesh>("Item name", success.transform);

				parentLock = gui.ParentLock = Window<ParentLockWindow>("Parent lock");
				parentLock.challengeText = Make<RallanorTextMesh>("Challenge", parentLock.transform);
				parentLock.internetWarningWindow = Window<InternetWarningWindow>("No internet");

				parents = gui.Parents = Make<GUIParentLayerController>("Parents");
				options = parents.parentOptions = Window<IAPParentOptions>("Parent options");
				options.generalOptions = Child("general", options.transform);
				options.purchaseOptions = Child("purchase", options.transform);
				options.productNameText = Make<BadaTextMesh>("Option product", options.transform);
				options.buyButton = NewButton("Options buy", V(0f, -200f), options.purchaseOptions.transform);
				parents.parentOptionsButton = NewButton("Parent options button", V(500f, 300f));
				more?.Invoke();
			});
			Step();
		}

		// The two-finger swipe the shown challenge asks for (left, right, down, up), read from its text.
		void SwipeAsAsked(bool rightWay = true)
		{
			// The shown text is matched against challenge strings 01 to 04; the index 0 to 3 picks
			// the direction.
			int asked = Array.FindIndex(new[] { 1, 2, 3, 4 }, i => parentLock.challengeText.text == Localization.LT("PARENT_LOCK_CHALLENGE_0" + i, true));
			Vector2 move = new[] { V2(-100f, 0f), V2(100f, 0f), V2(0f, -100f), V2(0f, 100f) }[asked];
			// Swapping x and y turns left into down, right into up and the reverse, so the wrong
			// swipe is always on the other axis.
			if (!rightWay) move = V2(move.y, move.x);
			// Two touches 100 apart moving together make the two-finger swipe; seven steps cover
			// the five drag frames plus two.
			Vector2[] from = { V2(300f, 100f), V2(400f, 100f) };
			EngineHost.Drag(from, new[] { from[0] + move, from[1] + move }, 5);
			Step(7);
		}

		[Fact]
		public void BuyFlowGoesThroughParentLockAndOptionsToSuccessAndOpensThePaygate()
		{
			PaygateActionArea paygate = null;
			HudArea after = null;
			BuildHub(() =>
			{
				AreaControls();
				paygate = Make<PaygateActionArea>("Paygate");
				paygate.areaID = new ActionAreaID();
				paygate.productID = "pack";
				after = Make<HudArea>("After paygate");
				after.areaID = new ActionAreaID();
				paygate.NextArea = after;
			});
			// Entering the paygate opens the buy prompt named after the product id.
			paygate.EnterArea(false);
			Wait(0.5f);
			Assert.True(prompt.isOpen);
			Assert.Equal("pack", prompt.productNameText.text);

			Tap(prompt.buyButton);
			Wait(0.5f);
			Assert.True(parentLock.isOpen);
			SwipeAsAsked();
			Wait(0.5f);
			Assert.False(parentLock.isOpen);
			Assert.True(options.isOpen && options.purchaseOptions.activeSelf && !options.generalOptions.activeSelf);
			Assert.Equal("pack", options.productNameText.text);
			// Passing the lock alone buys nothing, and the player stays at the paygate.
			Assert.False(managers.actionAreaDB.IsProductPurchased("pack"));
			Assert.Same(paygate, Map.CurrentArea);

			Tap(options.buyButton);
			// The purchase is logged right at the tap; after the wait both windows are closed,
			// success is open, "paid" is bought and the map has moved past the paygate.
			Assert.True(Logged("[RalvonexIAP] Purchase complete: pack"));
			Wait(0.5f);
			Assert.False(prompt.isOpen || options.isOpen);
			Assert.True(success.isOpen);
			Assert.Equal("pack", success.itemNameText.text);
			Assert.True(managers.actionAreaDB.IsAreaPurchased("paid"));
			Assert.Same(after, Map.CurrentArea);
			NoExceptions();
		}

		[Fact]
		public void ParentLockRefusesAWrongSwipeAndAShortTapDismissesIt()
		{
			BuildHub();
			bool passed = false;
			parentLock.DisplayParentPrompt(ParentLockWindow.RandomChallenge(), () => passed = true);
			Wait(0.5f);
			Assert.Contains("two fingers", parentLock.challengeText.text);

			// The wrong swipe and a tap straight after leave the lock open; after 3 s a tap
			// dismisses it without calling back.
			SwipeAsAsked(false);
			TapAt(V(-300f, -300f));
			Assert.True(parentLock.isOpen);
			Wait(3f);
			TapAt(V(-300f, -300f));
			Assert.False(parentLock.isOpen);
			Assert.False(passed);
		}

		[Fact]
		public void InternetWarningMarksTheChosenFlagIgnoresTheFirstSecondThenAQuickTapHidesIt()
		{
			// Each flag shows its mark while its language is chosen.
			GameObject Flag(string language)
			{
				var flag = Make<Button>(language, parentLock.internetWarningWindow.transform);
				flag.noNormalState = true;
				flag.buttonData = language;
				return Child("mark", flag.transform);
			}
			GameObject en = null, de = null;
			BuildHub(() => { en = Flag("en"); de = Flag("de"); });
			// German is chosen after building, so the mark must follow the language current when
			// the warning shows.
			LocalizationHelper.SetLanguage("de");
			parentLock.internetWarningWindow.DisplayInternetWarning();
			Step(3);
			Assert.True(de.activeSelf && !en.activeSelf);
			// A tap within the first second is ignored; after one second a tap closes it.
			TapAt(V(-300f, -300f));
			Assert.True(parentLock.internetWarningWindow.isOpen);
			Wait(1f);
			TapAt(V(-300f, -300f));
			Assert.False(parentLock.internetWarningWindow.isOpen);
		}

		[Fact]
		public void ParentOptionsButtonShowsWhileAllowedAndOpensGeneralOptions()
		{
			BuildHub();
			var button = parents.parentOptionsButton;
			button.eventReceivers = new[] { parents.gameObject };
			button.eventMessage = "ParentOptionsButton";
			Wait(0.5f);
			// Stays hidden until neverShowButton is cleared.
			Assert.False(button.isShown);

			parents.neverShowButton = false;
			Wait(0.5f);
			Assert.True(button.isShown);
			Tap(button);
			Wait(0.5f);
			Assert.True(options.isOpen && options.generalOptions.activeSelf && !options.purchaseOptions.activeSelf);
			Assert.False(button.isShown);

			// Once the options close the button returns; clearing buttonAvailable hides it again.
			options.SetOpen(false);
			Wait(0.6f);
			Assert.True(button.isShown);
			parents.buttonAvailable = false;
			Wait(0.5f);
			Assert.False(button.isShown);
			NoExceptions();
		}

		[Fact]
		public void AboutWindowSwitchesTabsScrollsTextAndCloses()
		{
			IAPAboutStoryTime about = null;
			Button howTo = null, down = null, close = null;
			Scene(() =>
			{
				var overlay = Make<Camera>("Overlay camera");
				overlay.cullingMask = 1 << LayerMask.NameToLayer("Overlay");
				overlay.gameObject.AddComponent<GUICamera>();
				about = Make<IAPAboutStoryTime>("About");
				about.aboutWindow = Make<GUIWindow>("About window");
				about.aboutTitles = new GameObject[3];
				about.aboutContents = new GameObject[3];
				about.aboutText = new Transform[3];
				for (int i = 0; i < 3; i++)
				{
					about.aboutTitles[i] = Child("title" + i, about.aboutWindow.transform);
					about.aboutContents[i] = Child("content" + i, about.aboutWindow.transform);
					about.aboutText[i] = Child("text" + i, about.aboutContents[i].transform).transform;
					var scroll = about.aboutContents[i].AddComponent<TouchScroll>();
					scroll.touchArea = about.aboutText[i];
					scroll.targetTransform = about.aboutText[i];
					// Each arrow-down press moves the text 50, clamped at this 80 maximum: 50 and
					// then 80.
					scroll.max = 80f;
				}
				howTo = NewButton("How to play", Vector3.zero, about.aboutWindow.transform);
				down = NewButton("Down", Vector3.zero, about.aboutWindow.transform);
				close = NewButton("Close", Vector3.zero, about.aboutWindow.transform);
				var messages = new Dictionary<Button, string> { { howTo, "OnClickHowToPlayButton" }, { down, "OnArrowDown" }, { close, "OnClickCloseButton" } };
				foreach (var pair in messages)
				{
					pair.Key.eventReceivers = new[] { about.gameObject };
					pair.Key.eventMessage = pair.Value;
					// Data "1" picks the second tab.
					pair.Key.buttonData = "1";
				}
			});
			Assert.True(about.aboutContents[0].activeSelf && !about.aboutContents[1].activeSelf);
			// Unselected tab titles sit at z 1 and the selected one at z 0.
			Assert.Equal(1f, about.aboutTitles[1].transform.localPosition.z);

			howTo.SimulateClick();
			Assert.True(about.aboutContents[1].activeSelf && !about.aboutContents[0].activeSelf);
			Assert.Equal(0f, about.aboutTitles[1].transform.localPosition.z);
			Assert.Equal(1f, about.aboutTitles[0].transform.localPosition.z);

			down.SimulateClick();
			Assert.Equal(50f, about.aboutText[1].position.y);
			down.SimulateClick();
			Assert.Equal(80f, about.aboutText[1].position.y);

			close.SimulateClick();
			Wait(0.5f);
			Assert.False(about.aboutWindow.gameObject.activeSelf);
			NoExceptions();
		}

		[Fact]
		public void UnlockPopupNamesTheRewardHidesAfterItsTimeAndTeleportsToTheParty()
		{
			UnlockPopupGUIController popups = null;
			UnlockPopupWindow popup = null;
			HudArea party = null;
			GameObject player = null;
			BuildHub(() =>
			{
				var fade = Make<ScreenFade>("Fade");
				fade.gameObject.AddComponent<SpriteRenderer>();
				fade.fadeOutCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
				// The 0.2 s fade plus 0.1 s faded out fit inside the one-second wait before the
				// teleport check.
				managers.map.fadeTime = 0.2f;
				managers.map.fadedOutTime = 0.1f;
				managers.actionAreaDB.areas = new[] { new ActionAreaDatabase.ActionArea { id = "party-id" } };
				party = Make<HudArea>("Party");
				party.areaID = new ActionAreaID();
				managers.map.areas = new[] { new Map.Area { areaID = "party-id", areaKey = "party", storybookKey = "party-book", areaName = "Party", teleportArea = party } };
				managers.playerManager.FarmCamera = NewFarmCamera();
				managers.playerManager.FarmCamera.enabled = false;
				player = new GameObject("Player", typeof(FarmPlayer));

				popups = Make<UnlockPopupGUIController>("Unlock popups");
				popup = popups.unlockablePopup = Window<UnlockPopupWindow>("Unlocked", V(0f, 200f));
				popup.unlockableText = Make<BadaTextMesh>("Reward name", popup.transform);
				popup.unlockableIcon = Child("Reward icon", popup.transform).AddComponent<SpriteRenderer>();
				popup.popupButton = NewButton("Go to party", Vector3.zero, popup.transform);
				popup.popupButton.eventReceivers = new[] { popup.gameObject };
				popup.popupButton.eventMessage = "PopupPressed";
				popup.popupButton.actionNFCEnabled = true;
			});
			var farmPlayer = player.GetComponent<FarmPlayer>();
			farmPlayer.avatar.current = new GameObject("Sofia");
			farmPlayer.OnAvatarAttach();
			// The player is registered as Sofia before any popup appears.
			managers.playerManager.OnCharacterToySpawned(Toys.ToyType.Sofia, player);

			var reward = new Unlockables.Unlockable { nameID = "PARENT_LOCK_CHALLENGE_01", icon = Art("art") };
			popups.UnlockedReward(reward);
			Wait(0.5f);
			Assert.True(popup.isOpen);
			// The popup text is the localized string of the reward's name key.
			Assert.Equal(Localization.LT("PARENT_LOCK_CHALLENGE_01"), popup.unlockableText.text);
			Assert.Same(reward.icon, popup.unlockableIcon.sprite);
			// The popup closes by itself within six seconds.
			Wait(6f);
			Assert.False(popup.isOpen);
			Wait(0.5f);

			popups.UnlockedReward(reward);
			Wait(0.5f);
			// A green action-button disc presses the popup button; after the fade the current area
			// is the party's teleport area, left by PromptTeleport.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonGreen);
			Step();
			Assert.False(popup.isOpen);
			Wait(1f);
			Assert.Same(party, Map.CurrentArea);
			Assert.Equal(Map.LeaveType.PromptTeleport, Map.LastAreaLeave);
			NoExceptions();
		}
	}
}
