using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// ListGUI has no subclass in the game's code.
	public class ItemList : ListGUI { }

	// Display pieces: list grid, text panel, camera lookup, fade, notification, progress, outlines, letter art, leaf
	// ring, activation icon.
	public class DisplayTests : GuiTest
	{
		static GameObject Greyable(GameObject go)
		{
			go.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Grey"));
			go.GetComponent<SpriteRenderer>().sharedMaterial.SetFloat("_GreyAmount", 0f);
			return go;
		}

		static GameObject SlotPrefab()
		{
			return EngineHost.CreatePrefab(() =>
			{
				var slot = new GameObject("Slot");
				var button = slot.AddComponent<Button>();
				button.eventReceivers = new GameObject[0];
				button.stateNormal = Greyable(Child("normal", slot.transform));
				button.stateOn = Greyable(Child("on", slot.transform));
				Child("label", slot.transform).AddComponent<TextMesh>().GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Text"));
				Child("selected", slot.transform);
				Child("checked", slot.transform);
				slot.AddComponent<BoxCollider>().size = V(80f, 80f, 1f);
				return slot;
			});
		}

		static ItemList NewList(GameObject prefab, int perColumn = 2)
		{
			var list = Make<ItemList>("List");
			list.itemSpotPrefab = prefab;
			list.placeItemsUnder = list.transform;
			list.itemsPerRow = 2;
			list.itemsPerColumn = perColumn;
			list.offsetBetweenItem = V2(100f, 100f);
			list.pageNumberText = Child("page", list.transform).AddComponent<TextMesh>();
			list.nextPageButton = Child("next", list.transform);
			list.previousPageButton = Child("previous", list.transform);
			return list;
		}

		[Fact]
		public void ListGridPagesBySwipeAndClickSelectsTheItem()
		{
			ItemList list = null;
			var prefab = SlotPrefab();
			Scene(() => { GuiCamera(); list = NewList(prefab); });
			int clicked = -1, itemClicks = 0;
			list.onClickItem = (index, item) => clicked = index;
			for (int i = 0; i < 5; i++)
			{
				list.AddItem(new ListGUI.ListItem("item" + i, Art("art" + i), () => itemClicks++));
			}
			Transform[] slots = Enumerable.Range(0, list.transform.childCount).Select(list.transform.GetChild).Where(t => t.name.StartsWith("Slot")).ToArray();
			Assert.Equal("1 / 2", list.pageNumberText.text);
			Assert.True(list.nextPageButton.activeSelf && !list.previousPageButton.activeSelf);
			Assert.Equal("item3", slots[3].GetComponentInChildren<TextMesh>().text);
			Assert.Equal("art1", slots[1].Find("normal").GetComponent<SpriteRenderer>().sprite.name);

			EngineHost.Drag(V2(900f, 300f), V2(700f, 300f), 4);
			Step(6);
			Assert.Equal(2, list.CurrentPage);
			Assert.Equal("item4", slots[0].GetComponentInChildren<TextMesh>().text);
			Assert.False(slots[1].gameObject.activeSelf);
			EngineHost.Drag(V2(700f, 300f), V2(900f, 300f), 4);
			Step(6);
			Assert.Equal("1 / 2", list.pageNumberText.text);

			Tap(slots[3]);
			Assert.True(list.SelectedIndex == 3 && clicked == 3 && itemClicks == 1);
			Assert.True(slots[3].Find("selected").gameObject.activeSelf && !slots[0].Find("selected").gameObject.activeSelf);

			// The selection stays with its item when an item before it goes, and ends with the items.
			var chosen = list.SelectedItem;
			list.RemoveItemAt(1);
			Assert.Same(chosen, list.SelectedItem);
			Assert.True(slots[2].Find("selected").gameObject.activeSelf && !slots[3].Find("selected").gameObject.activeSelf);
			list.ClearItems();
			Assert.Equal(-1, list.SelectedIndex);
			NoExceptions();
		}

		// The grey target of a slot with two icon sprites was looked up as a MeshRenderer on a sprite object.
		[Fact]
		public void DisabledItemIsGreyedOnItsIcons()
		{
			ItemList list = null;
			var prefab = SlotPrefab();
			Scene(() => list = NewList(prefab));
			var item = new ListGUI.ListItem("item", Art("art")) { focusedSprite = Art("focused") };
			list.AddItem(item);
			item.SetEnabled(false);
			Transform slot = list.transform.Cast<Transform>().First(t => t.name.StartsWith("Slot"));
			float Grey(string state) => slot.Find(state).GetComponent<SpriteRenderer>().material.GetFloat("_GreyAmount");
			Assert.True(Grey("normal") == 1f && Grey("on") == 1f);
			item.SetEnabled(true);
			Assert.Equal(0f, Grey("normal"));
		}

		[Fact]
		public void ListWithoutRowsReportsTheColumnCount()
		{
			var prefab = SlotPrefab();
			Scene(() => NewList(prefab, 0));
			Assert.True(EngineHost.Log.Any(l => l.type == LogType.Exception && l.message.Contains("itemsPerColumn") && l.message.Contains("Items per column")));
		}

		[Fact]
		public void TextPanelScrollsBySwipeKeepsFlingingAndClosesCutTags()
		{
			GUITextPanel panel = null;
			string[] lines = Enumerable.Range(0, 30).Select(i => "line" + i).ToArray();
			lines[5] = "<color=red>line5";
			lines[9] = "line9</color>";
			Scene(() =>
			{
				panel = Make<GUITextPanel>("Panel");
				panel.textMesh = Child("text", panel.transform).AddComponent<TextMesh>();
				panel.textMesh.font = new Font("Arial");
				panel.maxLineWidth = 1000f;
				panel.maxVisibleLines = 3;
				panel.textContents = new TextAsset(string.Join("\n", lines));
			});
			Assert.Equal("line0\nline1\nline2", panel.textMesh.text);

			EngineHost.Drag(V2(640f, 200f), V2(640f, 300f), 3);
			Step(5);
			Assert.Equal("<color=red>line5\nline6\nline7</color>", panel.textMesh.text);
			Wait(1f);
			Assert.True(int.Parse(panel.textMesh.text.Split('\n')[0].Substring(4)) > 5);

			panel.text = "one two three four";
			panel.maxLineWidth = 80f;
			panel.text = "one two three four";
			Assert.Equal("one two\nthree four", panel.textMesh.text);
		}

		[Fact]
		public void GuiCameraIsFoundByLayerAndSwitchedOffAndOnAgain()
		{
			GUICamera overlay = null, main = null;
			Scene(() =>
			{
				overlay = Make<Camera>("Overlay camera").gameObject.AddComponent<GUICamera>();
				overlay.GetComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("Overlay");
				var cam = Make<Camera>("Default camera");
				cam.cullingMask = 1 << 0;
				main = cam.gameObject.AddComponent<GUICamera>();
			});
			Assert.Same(overlay, GUICamera.Find("Overlay"));
			Assert.Same(main, GUICamera.Find(0));
			Assert.Null(GUICamera.Find("Nothing"));

			GUICamera.SetState(false);
			Assert.False(overlay.camera.enabled || main.camera.enabled);
			GUICamera.SetState(true);
			Assert.True(overlay.camera.enabled && main.camera.enabled);

			overlay.gameObject.SetActive(false);
			Assert.Null(GUICamera.Find("Overlay"));
		}

		[Fact]
		public void ScreenFadeRunsOutHoldsAndBackIn()
		{
			Assert.False(ScreenFade.Fade(0.3f, 0.3f, 0.3f));
			SpriteRenderer cover = null;
			Scene(() =>
			{
				var fade = Make<ScreenFade>("Fade");
				cover = fade.gameObject.AddComponent<SpriteRenderer>();
				fade.fadeOutCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
				fade.fadeColor = Color.black;
			});
			Assert.False(cover.enabled);
			bool faded = false;
			Assert.True(ScreenFade.Fade(0.3f, 0.3f, 0.3f, () => faded = true));
			Assert.False(ScreenFade.FadeOut(1f));
			Step(5);
			Assert.True(ScreenFade.IsFadingOut && cover.enabled);
			Assert.InRange(cover.color.a, 0.2f, 0.8f);
			Step(7);
			Assert.True(faded && ScreenFade.IsFaded && cover.color.a == 1f);
			Wait(0.4f);
			Assert.True(ScreenFade.IsFadingIn);
			Wait(0.4f);
			Assert.False(ScreenFade.IsBusy || cover.enabled);
		}

		[Fact]
		public void NotificationScalesInWithTextAndIconAndHidesAfterItsTime()
		{
			NotificationController note = null;
			Scene(() =>
			{
				note = Make<NotificationController>("Notification");
				note.IconImage = Child("icon", note.transform).AddComponent<SpriteRenderer>();
				note.DescriptionText = Child("text", note.transform).AddComponent<TextMesh>();
				note.DescriptionText.font = new Font("Arial");
				note.Background = Child("background", note.transform).AddComponent<SpriteRenderer>();
				note.Background.transform.localScale = V(300f, 80f, 1f);
				note.IconActiveTextPosition = Child("with icon", note.transform).transform;
				note.IconInactiveTextPosition = Child("without icon", note.transform).transform;
			});
			Assert.False(note.gameObject.activeSelf);
			NotificationController.Notification.DisplayNotification(null, "Hello");
			Assert.Equal("Hello", note.DescriptionText.text);
			Assert.False(note.IconImage.gameObject.activeSelf);
			Assert.True(note.Background.transform.localScale.x > 15f && note.Background.transform.localScale.x < 300f);
			Step(3);
			Assert.InRange(note.transform.localScale.x, 0.1f, 0.9f);
			Wait(0.3f);
			Assert.Equal(1f, note.transform.localScale.x);
			Wait(2.2f);
			Assert.False(note.gameObject.activeSelf);

			var icon = Art("star");
			note.DisplayNotification(icon, "With icon");
			Assert.True(note.IconImage.gameObject.activeSelf && note.IconImage.sprite == icon);
			Assert.Equal(300f, note.Background.transform.localScale.x);
		}

		[Fact]
		public void ProgressBarEasesTowardItsTargetAndShowsWholePercent()
		{
			ProgressBar progress = null;
			GUIWindow window = null;
			GameObject bar = null;
			BadaTextMesh text = null;
			Scene(() =>
			{
				progress = Make<ProgressBar>("Progress");
				window = Make<GUIWindow>("Window");
				window.gameObject.SetActive(false);
				bar = Child("bar", progress.transform);
				text = Make<BadaTextMesh>("Percent");
				Set(progress, "progressWindow", window);
				Set(progress, "progressBar", bar);
				Set(progress, "progressText", text);
			});
			Assert.Equal("0 %", text.text);
			progress.Show();
			Wait(0.5f);
			Assert.True(window.isOpen);

			progress.SetProgress(0.999f);
			Assert.Equal("99 %", text.meshText);
			Wait(0.3f);
			Assert.InRange(bar.transform.localScale.x, 0.05f, 0.95f);
			progress.SetCurrentToTarget();
			Assert.Equal(0.999f, bar.transform.localScale.x, 3);
			progress.ResetProgress();
			Assert.Equal(0f, bar.transform.localScale.x);
			progress.Hide();
			Wait(0.5f);
			Assert.False(window.isOpen);
		}

		[Fact]
		public void OutlineCopiesTheTextEightTimesAroundIt()
		{
			TextOutline outline = null;
			Scene(() =>
			{
				var text = Make<TextMesh>("Title");
				text.text = "Hi";
				text.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Text"));
				outline = text.gameObject.AddComponent<TextOutline>();
				outline.outlineWidth = 2f;
				outline.outlineColor = Color.red;
			});
			Step();
			var copies = outline.GetComponentsInChildren<TextMesh>().Where(t => t.gameObject != outline.gameObject).ToArray();
			Assert.Equal(8, copies.Length);
			Assert.Equal("Title_outline1", copies[1].name);
			Near(V(2f, 2f), copies[1].transform.localPosition);
			Assert.All(copies, c => Assert.True(c.text == "Hi" && c.color == Color.red));
			outline.OnTextUpdated("Bye");
			Assert.All(copies, c => Assert.Equal("Bye", c.text));
		}

		[Fact]
		public void LetterArtIsLookedUpByItsCharacter()
		{
			var sound = Clip("a");
			var full = Art("A full");
			Scene(() =>
			{
				var art = Make<GetSprite>("Letters");
				art.letters = new[] { new GetSprite.Letter { ID = "a", spriteFull = full, spriteEmpty = Art("A empty"), spriteLetter = Art("A"), letterSound = sound } };
			});
			var letters = GetSprite.getSprite;
			Assert.True(letters.LetterExists('a') && !letters.LetterExists('A') && letters.GetLetterInfo('b') == null);
			Assert.Same(full, letters.GetFull('a'));
			Assert.Equal("A empty A", letters.GetEmpty('a').name + " " + letters.GetLetter('a').name);
			Assert.Same(sound, letters.GetLetterSound('a'));
		}

		// Counting backwards used to leave the leaf just below the run in its old state.
		[Fact]
		public void LeafRingShowsTheRunForwardAndBackward()
		{
			GUIFlower flower = null;
			Scene(() =>
			{
				flower = Make<GUIFlower>("Flower");
				flower.leafSprite = Art("leaf");
				flower.leafCount = 10;
			});
			Step();
			int[] Shown() => Enumerable.Range(0, 10).Where(i => flower.transform.GetChild(i).gameObject.activeSelf).ToArray();
			Assert.Equal(10, Shown().Length);

			flower.SetVisibleLeaves(8, 4, true);
			Assert.Equal(new[] { 0, 1, 8, 9 }, Shown());
			flower.SetVisibleLeaves(0, 10, true);
			flower.SetVisibleLeaves(5, 3, false);
			Assert.Equal(new[] { 3, 4, 5 }, Shown());
			flower.SetVisibleLeaves(1, 3, false);
			Assert.Equal(new[] { 0, 1, 9 }, Shown());
		}

		[Fact]
		public void ActivationLetterIconSwapsAndPlaysItsAnimation()
		{
			ProductActivateLetterIcon icon = null;
			GameObject inactive = null, active = null;
			Animation animation = null;
			Scene(() =>
			{
				icon = Make<ProductActivateLetterIcon>("Letter icon");
				inactive = Child("inactive", icon.transform);
				active = Child("active", icon.transform);
				active.SetActive(false);
				animation = active.AddComponent<Animation>();
				animation.clip = new AnimationClip { length = 1f };
				Set(icon, "inactiveIcon", inactive);
				Set(icon, "activeIcon", active);
				Set(icon, "activeIconAnimation", animation);
			});
			icon.Activate();
			Assert.True(active.activeSelf && !inactive.activeSelf && animation.isPlaying);
			icon.Deactivate();
			Assert.True(inactive.activeSelf && !active.activeSelf);
		}
	}
}
