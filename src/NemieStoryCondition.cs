using UnityEngine;

public class NemieStoryCondition : StoryCondition
{
	public override Color SchemeColor { get { return new Color(1f, 1f, 0.11f); } }

	/// <summary>
	/// Counts how many Nemies have been found. This is cleared at InitializeCondition
	/// and thus is in an undefined state unless at least one Nemie is actually caught after InitializeCondition.
	/// </summary>
	private int foundCount = 0;

	public string waitForCharacters = string.Empty;
	public int waitCount = 1;

	public override void InitializeCondition()
	{
		foundCount = 0;
		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		return foundCount >= waitCount;
	}

	public override void DeinitializeCondition()
	{
		foundCount = 0;
		base.DeinitializeCondition();
	}

	public override void ResetCondition()
	{
		foundCount = 0;
	}

	public override bool EvaluateErrors()
	{
		if (waitCount <= 0)
			return true;
		return base.EvaluateErrors();
	}

	private void OnNemieFound()
	{
		foundCount += 1;
	}

	/// <summary>
	/// The match ignores case; an empty filter counts any character. Returns true whenever active
	/// and awaited, even when the character does not match.
	/// </summary>
	public bool Activate(char nemieCharacter)
	{
		if (this.IsActive && WaitingForCount > 0)
		{
			if (string.IsNullOrEmpty(this.waitForCharacters))
			{
				// Any Nemie will do.
				OnNemieFound();
			}
			else
			{
				// Check if this is the character we want.
				nemieCharacter = char.ToUpper(nemieCharacter);
				string upperWaitCharacters = waitForCharacters.ToUpper();
				for (int i = 0; i < upperWaitCharacters.Length; ++i)
				{
					if (upperWaitCharacters[i] == nemieCharacter)
					{
						OnNemieFound();
						break;
					}
				}
			}

			return true;
		}

		return false;
	}
}
