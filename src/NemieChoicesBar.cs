using UnityEngine;

/// <summary>
/// Bar of letter buttons for a party animal's prompt: one letter is the prompted one, the others
/// are wrong picks. A pressed letter acts as if that letter had been scanned in the current party
/// area, and a letter the prompted word lacks counts a failed attempt on the prompt.
/// </summary>
public class NemieChoicesBar : GUIWindow
{
	public Button[] letterButtons;

	/// <summary>
	/// Puts one letter on each button, as its button data and its letter sprite; buttons past
	/// the letters are hidden.
	/// </summary>
	public void SetLetters(char[] letters)
	{
		GetSprite sprites = GetSprite.getSprite;

		for (int i = 0; i < letterButtons.Length; i++)
		{
			Button button = letterButtons[i];
			if (button == null)
			{
				continue;
			}

			if (i < letters.Length)
			{
				button.buttonData = letters[i].ToString();
				button.eventReceivers = new GameObject[] { gameObject };
				button.eventMessage = "LetterButtonPressed";

				SpriteRenderer letterRenderer = button.GetComponentInChildren<SpriteRenderer>(true);
				if (letterRenderer != null && sprites != null)
				{
					letterRenderer.sprite = sprites.GetLetter(letters[i]);
				}

				button.Show(false, true);
			}
			else
			{
				button.Hide(false);
			}
		}
	}

	public void ShowBar()
	{
		Show(true, false);
	}

	public void HideBar()
	{
		Hide(true);
	}

	void LetterButtonPressed(Button.Event ev)
	{
		PartyActionArea partyArea = Map.CurrentArea as PartyActionArea;
		if (partyArea == null || string.IsNullOrEmpty(ev.data))
		{
			return;
		}

		char letter = ev.data[0];

		WordPromptStoryAction prompt = partyArea.wordPromptAction;
		int letterIndex;
		// Only a running prompt counts a wrong pick, the same test LetterScanned uses for a good
		// one.
		if (prompt != null && prompt.ActionWasExecuted && !prompt.IsActionDone() && prompt.Word != null
			&& !prompt.Word.ContainsLetter(letter, false, out letterIndex))
		{
			prompt.FailedAttempts++;
		}

		partyArea.LetterScanned(letter);
	}
}
