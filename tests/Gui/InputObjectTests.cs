using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// Input objects: focus and tab order, buttons, toggles, check boxes, sliders, text boxes, drop-down lists.
	public class InputObjectTests : GuiTest
	{
		static CheckBox NewCheckBox(string name, Vector3 position, int tabIndex)
		{
			var box = Make<CheckBox>(name, null, position);
			box.icon = Child("icon", box.transform);
			box.icon.SetActive(false);
			box.background = Child("background", box.transform).AddComponent<MeshRenderer>();
			box.background.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
			box.tabStop = true;
			box.tabIndex = tabIndex;
			Hittable(box);
			return box;
		}

		[Fact]
		public void TapFocusesOneInputAtATimeAndTabFollowsTabIndex()
		{
			CheckBox[] boxes = null;
			Scene(() =>
			{
				GuiCamera();
				boxes = new[] { NewCheckBox("Third", V(-200f, 0f), 2), NewCheckBox("First", Vector3.zero, 0), NewCheckBox("Second", V(200f, 0f), 1) };
			});
			Tap(boxes[1]);
			Assert.True(boxes[1].isFocused && boxes[1].background.material.color == boxes[1].activeColor);
			Tap(boxes[0]);
			Assert.True(boxes[0].isFocused && !boxes[1].isFocused && boxes[1].background.material.color == boxes[1].defaultColor);

			GUIInputObject.TabToNextInputObject();
			Assert.True(boxes[1].isFocused && !boxes[0].isFocused);
			GUIInputObject.TabToNextInputObject();
			Assert.True(boxes[2].isFocused && !boxes[1].isFocused);
			GUIInputObject.DeactivateFocusOnAll();
			Assert.DoesNotContain(boxes, b => b.isFocused);

			// A touch while the object is still showing neither focuses nor presses it.
			boxes[2].Hide(false);
			boxes[2].appearAnimation = GUIAppearAnimation.Scale;
			boxes[2].Show();
			Tap(boxes[2]);
			Assert.False(boxes[2].isFocused || boxes[2].isChecked);
		}

		[Fact]
		public void ButtonClicksByTapNfcDiscAndSimulateClick()
		{
			Button button = null;
			Recorder receiver = null;
			AudioClip click = Clip("click");
			Scene(() =>
			{
				GuiCamera();
				Managers();
				button = NewButton("Play", Vector3.zero);
				button.clickSound = click;
				button.clickEffect = Button.ButtonEffect.Bounce;
				button.analyticEventName = "PlayPressed";
				button.buttonData = "play";
				button.actionNFCEnabled = true;
				receiver = Listen(button);
			});

			EngineHost.Tap(Screen(Vector3.zero));
			Step();
			Assert.True(button.pressed && button.stateOn.activeSelf && !button.stateNormal.activeSelf);
			Step(2);
			var tap = receiver.Last<Button.Event>();
			Assert.True(tap.touch.flag == TouchFlag.Tap && tap.data == "play" && !button.pressed);
			Assert.True(Playing(click));
			Assert.True(button.guiAnimation.IsPlaying(GUIAnimation.AnimationTypes.BumpScaling));
			Assert.True(Logged("[Analytics] Button action=click event=PlayPressed"));

			button.RegisterActionButton();
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonBlue);
			Assert.Single(receiver.got);
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonGreen);
			Assert.Equal(2, receiver.got.Count);
			Assert.Null(receiver.Last<Button.Event>().touch);

			button.SimulateClick();
			Assert.Equal(3, receiver.got.Count);
			button.enabled = false;
			button.SimulateClick();
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonGreen);
			Assert.Equal(3, receiver.got.Count);
			NoExceptions();
		}

		// A button without a normal-state object never changed its look, and a shaking click left the hover
		// scale behind.
		[Fact]
		public void ButtonWithoutANormalStateShowsItsLooksAndShakesBackToItsSize()
		{
			Button button = null;
			Scene(() =>
			{
				GuiCamera();
				button = Make<Button>("Shake", null, Vector3.zero);
				button.noNormalState = true;
				button.stateOn = Child("on", button.transform);
				button.stateInactive = Child("inactive", button.transform);
				button.clickEffect = Button.ButtonEffect.Shake;
				button.touchEffect = Button.ButtonHoverEffect.ScaleDownAndUp;
				Hittable(button);
			});

			EngineHost.Tap(Screen(Vector3.zero));
			Step();
			Assert.True(button.stateOn.activeSelf);
			Wait(1f);
			Assert.False(button.stateOn.activeSelf);
			Assert.Equal(Vector3.one, button.transform.localScale);

			button.enabled = false;
			Assert.True(button.stateInactive.activeSelf);
		}

		static ToggleButton NewToggle(string name, Vector3 position, string group)
		{
			var toggle = Make<ToggleButton>(name, null, position);
			toggle.stateNormal = Child("normal", toggle.transform);
			toggle.stateOn = Child("on", toggle.transform);
			toggle.groupName = group;
			toggle.groupValue = name;
			Hittable(toggle);
			return toggle;
		}

		// A tap arrives as BeginTouch and then Tap; an ungrouped toggle used to flip on both.
		[Fact]
		public void ToggleFlipsOncePerTapAndGroupKeepsOneOn()
		{
			ToggleButton single = null, a = null, b = null;
			Recorder receiver = null;
			Scene(() =>
			{
				GuiCamera();
				single = NewToggle("Single", V(0f, 200f), "");
				a = NewToggle("A", V(-200f, 0f), "sizes");
				b = NewToggle("B", V(200f, 0f), "sizes");
				receiver = Listen(single);
				Listen(a, receiver);
				Listen(b, receiver);
			});
			Tap(single);
			Assert.True(single.toggled && single.stateOn.activeSelf);
			Assert.Single(receiver.got);
			Tap(single);
			Assert.False(single.toggled);

			Tap(a);
			Tap(b);
			Assert.True(b.toggled && !a.toggled);
			Assert.Equal("B", ToggleButton.GetToggleValue("sizes"));
			Tap(b);
			Assert.True(b.toggled);
			Assert.Equal("B", receiver.Last<ToggleButton.Event>().value);
		}

		[Fact]
		public void CheckBoxTogglesItsIconOnTap()
		{
			CheckBox box = null;
			Scene(() =>
			{
				GuiCamera();
				box = NewCheckBox("Box", Vector3.zero, 0);
			});
			Tap(box);
			Assert.True(box.isChecked && box.icon.activeSelf);
			Tap(box);
			Assert.False(box.isChecked || box.icon.activeSelf);
		}

		[Fact]
		public void SliderFollowsDragAndArrowKeys()
		{
			Slider slider = null;
			Recorder receiver = null;
			Scene(() =>
			{
				var cam = GuiCamera();
				var track = new GameObject("Track");
				slider = Make<Slider>("Slider", track.transform);
				slider.stateNormal = Child("normal", slider.transform);
				slider.guiCamera = cam;
				Hittable(slider, 40f);
				receiver = Listen(slider);
			});
			DragGui(Vector3.zero, V(30f, 0f), 6);
			Assert.Equal(75f, slider.sliderValue, 2);
			Near(V(30f, 0f), slider.transform.localPosition);
			Assert.Equal(75f, receiver.Last<Slider.Event>().val, 2);
			Assert.False(slider.pressed || slider.isFocused);

			DragGui(V(30f, 0f), V(500f, 0f), 6);
			Assert.Equal(100f, slider.sliderValue, 2);

			slider.SetFocus(true);
			Step();
			EngineHost.PressKey(KeyCode.LeftArrow);
			Step(2);
			Assert.Equal(99f, slider.sliderValue, 2);
		}

		static TextBox NewTextBox(bool withMesh)
		{
			var box = Make<TextBox>("Text box");
			if (withMesh)
			{
				box.mesh = Child("text", box.transform).AddComponent<TextMesh>();
				box.mesh.font = new Font("Arial");
			}
			box.suggestionEntries = new TextMesh[0];
			box.maxInputLength = 8;
			Hittable(box);
			return box;
		}

		[Fact]
		public void TextBoxTypesThroughTheKeyboardUntilDone()
		{
			TextBox box = null;
			Recorder receiver = null;
			Scene(() =>
			{
				GuiCamera();
				box = NewTextBox(true);
				receiver = Listen(box);
			});
			Tap(box);
			Assert.True(TextBox.IsTyping);
			Assert.True(Keyboard().active);
			Keyboard().text = "hello world";
			Step(2);
			Assert.Equal("hello wo", box.text);
			Assert.Equal("hello wo", box.mesh.text);
			SubmitKeyboard();
			Step(2);
			Assert.False(TextBox.IsTyping);
			Assert.Equal(new[] { TextBox.EventPhase.BeganTyping, TextBox.EventPhase.TextUpdate, TextBox.EventPhase.FinishedTyping },
				receiver.got.OfType<TextBox.Event>().Select(e => e.phase).Distinct());

			// Losing focus closes the keyboard without confirming.
			Tap(box);
			box.SetFocus(false);
			Step(2);
			Assert.Equal(TextBox.EventPhase.CancelledTyping, receiver.Last<TextBox.Event>().phase);

			box.secure = true;
			box.text = "abc";
			Assert.Equal("***", box.mesh.text);
			box.SetFakeText(5);
			Assert.Equal("*****", box.mesh.text);
		}

		// The text used to be cropped with mesh.font before the mesh was checked for null.
		[Fact]
		public void TextBoxWithoutTextMeshKeepsItsText()
		{
			TextBox box = null;
			Scene(() => box = NewTextBox(false));
			Step();
			box.text = "abc";
			box.secure = true;
			box.SetFakeText(4);
			Assert.Equal("abc", box.text);
			NoExceptions();
		}

		static T NewList<T>(string name, Vector3 position) where T : Droplist
		{
			var list = Make<T>(name, null, position);
			list.stateNormal = Child("normal", list.transform);
			list.stateList = Child("list", list.transform);
			list.iconUp = Child("up", list.transform);
			list.iconUp.AddComponent<SpriteRenderer>();
			list.iconDown = Child("down", list.transform);
			list.iconDown.AddComponent<SpriteRenderer>();
			list.label = Child("label", list.transform).AddComponent<TextMesh>();
			list.label.font = new Font("Arial");
			list.iconRenderers = new SpriteRenderer[0];
			list.itemsShown = 4;
			Hittable(list, 60f);
			for (int row = 0; row < 4; row++)
			{
				var item = Make<DropListItemTouch>("row" + row, list.stateList.transform, V(0f, -60f - 40f * row));
				item.list = list;
				item.index = row;
				Hittable(item, 30f);
			}
			return list;
		}

		[Fact]
		public void DatePickersChooseMonthYearAndDayFromTaps()
		{
			DroplistMonth month = null;
			DroplistYear year = null;
			DroplistDay day = null;
			Scene(() =>
			{
				GuiCamera();
				year = NewList<DroplistYear>("Year", V(-400f, 300f));
				year.currentYearIsEnd = false;
				year.startYear = 2000;
				year.endYear = 2024;
				year.initialSelectedIndex = 2024;
				month = NewList<DroplistMonth>("Month", V(0f, 300f));
				month.nothingSelectedText = "Month";
				day = NewList<DroplistDay>("Day", V(400f, 300f));
				day.monthDroplist = month;
				day.yearDroplist = year;
				var drag = day.gameObject.AddComponent<TouchBehaviour>();
				drag.draggable = true;
				drag.receivers = new System.Collections.Generic.List<GameObject>();
			});
			Assert.Equal(2024, year.selectedYear);
			Assert.Equal("Month", month.label.text);

			Tap(month);
			Assert.True(month.isFocused && month.stateList.activeSelf);
			Assert.StartsWith("January\nFebruary", month.label.text);
			TapAt(month.transform.position + V(0f, -100f));
			Assert.Equal(2, month.selectedMonth);
			Assert.False(month.isFocused);
			Assert.Equal("February", month.label.text);

			Tap(day);
			Assert.Equal(29, day.count);
			TapAt(day.transform.position + V(0f, -180f));
			Assert.Equal(4, day.selectedDay);
			Tap(day);
			Assert.StartsWith("<color=#ff0000ff>4</color>\n5", day.label.text);
			// A drag on the open list moves the selection one item per 30 units.
			DragGui(day.transform.position, day.transform.position + V(0f, 65f), 6);
			Assert.Equal(6, day.selectedDay);

			// The selection follows its item through a sort and a removal, and a cleared list has none.
			year.Sort();
			year.RemoveItemAt(0);
			Assert.Equal(2024, year.selectedYear);
			month.ClearList();
			month.AddItem("May");
			Assert.Null(month.selectedText);
			NoExceptions();
		}
	}
}
