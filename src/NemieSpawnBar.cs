using UnityEngine;
using System;
using Toys.ActivityBridge;

/// <summary>
/// Scrolling bar of letter buttons, lettersPerPage shown at once, that spawn creatures in the
/// current party area.
/// </summary>
public class NemieSpawnBar : GUIWindow {
	public GameObject letterContainer;
	public PartyIslandLetter[] letters;
	int currentVisibleIndex = 0;

	public float rightSide = -180f;
	public float leftSide = -2690f;

	public int lettersPerPage = 4;
	public float letterSpacing = 120f;

	public float scrollingSpeed = 1000f;

	public TouchScroll touchScroll;

	/// <summary>
	/// X of the container that puts currentVisibleIndex at the right edge.
	/// </summary>
	float desiredLetterPosition = -180f;

	void Start()
	{
		desiredLetterPosition = GetCurrentIndexPosition();

		//Initialize the visible letters on the bar.
		SetLetterButtonState();
	}

	void ScrollLeft()
	{
		//Move our current index back by one. If it passes the beginning, loop it back around to the end.
		currentVisibleIndex--;
		if(currentVisibleIndex < 0)
		{
			// Wraps to the last full page, so the bar never shows past the final letter.
			currentVisibleIndex = letters.Length - lettersPerPage;
		}

		desiredLetterPosition = GetCurrentIndexPosition();

		//Reset the direct references to the buttons, to catch the new arrangement of letters.
		SetLetterButtonState();
	}

	void ScrollRight()
	{
		//Move our current index forward by one. If it reaches the end, loop it back around to the beginning.
		currentVisibleIndex++;
		if(currentVisibleIndex > letters.Length - lettersPerPage)
		{
			// Past the last full page this yields 0 whenever lettersPerPage exceeds one step,
			// looping to the start.
			currentVisibleIndex = currentVisibleIndex + lettersPerPage - 1 - letters.Length;
		}

		desiredLetterPosition = GetCurrentIndexPosition();

		//Reset the direct references to the buttons, to catch the new arrangement of letters.
		SetLetterButtonState();
	}

	float GetCurrentIndexPosition()
	{
		//Set the desired position to the position of currentVisibleIndex. using the right side letter as our origin.
		float positionAtIndex = rightSide - (currentVisibleIndex * letterSpacing);

		return positionAtIndex;
	}

	void ScrollLeftButton (Button.Event ev) {
		ScrollLeft();
	}

	void ScrollRightButton (Button.Event ev) {
		ScrollRight();
	}

	public void SetLetterButtonState () {

		if(letters.Length > 0)
		{
			int leftIndex = currentVisibleIndex;
			int rightIndex = currentVisibleIndex + (lettersPerPage - 1);

			PartyActionArea partyArea = Map.CurrentArea as PartyActionArea;

			for(int i = 0; i < letters.Length; i ++)
			{
				bool isVisible = i >= leftIndex && i <= rightIndex;
				bool isActive = false;

				// Each button's first data character names the creature it spawns.
				char nemieChar = letters[i].letterButton.buttonData[0];

				if(partyArea != null)
				{
					isActive = partyArea.IsNemieSpawned(nemieChar);
				}

				letters[i].SetButtonState(isVisible);
				letters[i].SetLetterActive(isActive);
			}
		}
	}

	void Update()
	{
		// Snapping runs only once the touch scroll has stopped and is released; otherwise the
		// index follows the drag.
		if(touchScroll.Velocity == 0 && touchScroll.MouseDown == false)
		{
			if (letterContainer.transform.localPosition.x != desiredLetterPosition) {
				//Get the distance to travel on the Horizontal Axis to the destination.
				float distance = desiredLetterPosition - letterContainer.transform.localPosition.x;
				
				//We don't want negative values being passed in - it's just distance, so we turn it into an absolute
				distance = Mathf.Abs(distance);
				
				//Divide the distance by our unit value, so that we have something to multiply our speed with to compensate.
				float speedMultiplier = distance / 250f;
				speedMultiplier = Mathf.Clamp(speedMultiplier, 1f, 5f);
				
				//Move the object itself with the above speed multiplier factored into the speed with which it moves.
				float xPos = Mathf.MoveTowards (letterContainer.transform.localPosition.x, desiredLetterPosition, speedMultiplier * scrollingSpeed * Time.deltaTime);
				Vector3 oldPos = letterContainer.transform.localPosition;
				letterContainer.transform.localPosition = new Vector3(xPos, oldPos.y, oldPos.z);
			}

			// Keeps the touch scroller in step so the next drag starts from the snapped position.
			touchScroll.SetScrollPosition(desiredLetterPosition);
		}
		else if (!touchScroll.ReachedMax && !touchScroll.ReachedMin) {
			// Picks the letter whose world x sits within 60 of -180; no match gives -1, which
			// makes every letter hidden.
			currentVisibleIndex = Array.FindIndex(letters, (PartyIslandLetter e) => Mathf.Abs(e.letterButton.transform.position.x + 180f) < 60f);
			desiredLetterPosition = GetCurrentIndexPosition();
			
			SetLetterButtonState();
		}
	}

	void LateUpdate()
	{		
		if(touchScroll.ReachedMax && touchScroll.IsDragRight)
		{
			currentVisibleIndex = letters.Length - lettersPerPage;
			desiredLetterPosition = GetCurrentIndexPosition();
			SetLetterButtonState();
		}
		else if(touchScroll.ReachedMin && touchScroll.IsDragLeft)
		{
			currentVisibleIndex = 0;
			desiredLetterPosition = GetCurrentIndexPosition();
			SetLetterButtonState();
		}
	}

	void LetterButtonPressed(Button.Event ev)
	{
		PartyActionArea partyArea = Map.CurrentArea as PartyActionArea;
		if(partyArea != null)
		{
			// The button's data character is passed as if that toy letter had been scanned.
			partyArea.LetterScanned(ev.data[0]);
		}

		SetLetterButtonState();
	}
}
