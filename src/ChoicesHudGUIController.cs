using UnityEngine;
using System.Collections.Generic;
using Toys;

public class ChoicesHudGUIController : MonoBehaviour {
    public GUIWindow choicesWindow;
	
	public delegate void ChoiceCallback(int choiceIndex);
    private ChoiceCallback currentChoiceCallback;
	
	public Button[] buttons;
	public Renderer[] buttonBackgrounds;
	public float distanceBetweenButtons = 160f;

	private void NFCAction(ToyType type) {
		if (type == (ToyType)67) {
			List<Button> activeChoices = new List<Button>();
			for (int i = 0; i < buttons.Length; i++) {
				if (buttons[i].gameObject.activeSelf)
					activeChoices.Add(buttons[i]);
			}
			if (activeChoices.Count == 1) {
				activeChoices[0].SimulateClick();
			} else if (activeChoices.Count > 1) {
				int randomIndex = UnityEngine.Random.Range(0, activeChoices.Count);
				activeChoices[randomIndex].SimulateClick();
			}
		}
	}
	
	public void SetIcons(Sprite[] choices, ToyType[] disks = null, string[] analyticChoiceNames = null) {
		int choiceCount = Mathf.Min(new int[] { 3, choices.Length, buttons.Length } );
		ArrangeButtonPositions(choiceCount);
		ToyType[] defaultDisks = new ToyType[] { ToyType.Plums, ToyType.Cabbage, ToyType.Corn };
		
		for (int i = 0; i < choiceCount; i++) {
			if (disks != null) {
				buttons[i].actionNFC = disks[i];
				buttons[i].actionNFCEnabled = true;
			} else {
				buttons[i].actionNFC = defaultDisks[i];
				buttons[i].actionNFCEnabled = true;
			}
			buttons[i].Show(false, true);
			buttons[i].RegisterActionButton();
			if (analyticChoiceNames != null && !string.IsNullOrEmpty(analyticChoiceNames[i]))
			{
				buttons[i].analyticEventName = analyticChoiceNames[i];
			}
			else
			{
				buttons[i].analyticEventName = string.Empty;
			}
			buttonBackgrounds[i].enabled = true;
			SpriteRenderer mySpriteRenderer = buttons[i].GetComponentInChildren<SpriteRenderer>(true);
			if (mySpriteRenderer != null)
				mySpriteRenderer.sprite = choices[i];
		}
		for (int i = choiceCount; i < buttons.Length; i++) {
			buttons[i].Hide(false);
			buttons[i].UnregisterActionButton();
			buttons[i].analyticEventName = string.Empty;
			buttonBackgrounds[i].enabled = false;
		}
	}
	
	private void ArrangeButtonPositions(int choiceCount) {
		if (choiceCount == 1) {
			SetButtonPosition(0, 0f);
		} else if (choiceCount % 2 == 0) {
			int middleIndex = choiceCount / 2;
			for (int i = 0; i < choiceCount; i++) {
				SetButtonPosition(i, (i - middleIndex + 0.5f) * distanceBetweenButtons);
			}
		} else {
			int middleIndex = (choiceCount - 1) / 2;
			for (int i = 0; i < choiceCount; i++) {
				SetButtonPosition(i, (i - middleIndex) * distanceBetweenButtons);
			}
		}
	}
	
	private void SetButtonPosition(int index, float x) {
		Vector3 localPosition = buttons[index].transform.localPosition;
		localPosition.x = x;
		buttons[index].transform.localPosition = localPosition;
		buttons[index].awakePosition = buttons[index].localAnimations
			? localPosition : buttons[index].transform.position;
		buttonBackgrounds[index].transform.localPosition = localPosition + new Vector3(0f, 0f, 3f);
	}
	
	public void SetPosition(Vector3 worldPosition, Vector2 screenSpaceOffset, Vector2 viewportOffset) {
		Camera mainCam = Camera.main;
		Camera guiCam = FarmGUIController.instance.guiCamera;

		Vector3 viewportPosition = mainCam.WorldToViewportPoint(worldPosition);
		viewportPosition.x += viewportOffset.x;
		viewportPosition.y += viewportOffset.y;
		Vector3 viewportPositionInWorldSpace = guiCam.ViewportToWorldPoint(viewportPosition);
		Vector3 targetPosition = viewportPositionInWorldSpace;
		targetPosition.z = transform.position.z;
		targetPosition.x += screenSpaceOffset.x;
		targetPosition.y += screenSpaceOffset.y;
		choicesWindow.transform.position = targetPosition;
	}
	
	public void DisplayChoices(ChoiceCallback callback) {
		currentChoiceCallback = callback;
		if (!choicesWindow.isOpen) {
			GlobalFarmManagers mgr = GlobalFarmManagers.instance;
				ActionButtonNFC actionButtonNFC = mgr.actionButtonNFC;
				if (actionButtonNFC != null) {
					actionButtonNFC.AddListener(gameObject, false);
				}
		}
		choicesWindow.Show();
	}
	
	public void Hide() {
		currentChoiceCallback = null;
		
		GlobalFarmManagers mgr = GlobalFarmManagers.instance;
		ActionButtonNFC actionButtonNFC = mgr.actionButtonNFC;
		if (actionButtonNFC != null) {
			actionButtonNFC.RemoveListener(gameObject);
		}

		choicesWindow.Hide();
	}
	
	public void UnregisterActionButtonListeners() {
		Button[] buttons = choicesWindow.gameObject.GetComponentsInChildren<Button>();
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i].UnregisterActionButton();
		}
	}
	
	private void ChoiceButtonPressed(Button.Event ev) {
		if (currentChoiceCallback != null) {
			currentChoiceCallback(int.Parse(ev.data));
		}
	}
}
