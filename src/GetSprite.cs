/*
 * Holds an inspector-filled table of per-letter sprites, a sound and glyph flags, and answers
 * lookups by character through a static instance. Each lookup turns the char into a one-character
 * string, scans the array in order and returns the first entry whose ID matches, or null or false
 * when none does. The first component to run Awake claims the static slot and later ones leave it
 * alone. The slot is cleared only when that same owner is destroyed, so Get can return null before
 * any Awake or after the owner goes away.
 */
using UnityEngine;

public class GetSprite : MonoBehaviour {

	[System.Serializable]
	public class Letter
	{
		public Sprite spriteFull; 
		public Sprite spriteEmpty;
		public Sprite spriteLetter;
		public AudioClip letterSound;
		public bool showLetterGlyphWhenComplete=false;
		public bool showLetterGlyphWhenNotComplete = true;
		public string ID;
	}

	public Letter[] letters;

	public static GetSprite getSprite;

	void Awake()
	{
		if (getSprite == null)
		{
			getSprite = this;
		}
	}

	void OnDestroy()
	{
		if (getSprite == this)
		{
			getSprite = null;
		}
	}

	public static GetSprite Get()
	{
		return getSprite;
	}

	/// <summary>
	/// This is a linear scan over all entries. When two entries share an ID, the earliest one wins,
	/// here and in every getter below.
	/// </summary>
	public bool LetterExists(char getID)
	{
		for (int i = 0; i < letters.Length; ++i) 
		{
			if (letters [i].ID == getID.ToString ()) 
			{
				return true;
			}
		}

		return false;
	}

	public Letter GetLetterInfo(char letter)
	{
		for (int i = 0; i < letters.Length; ++i) 
		{
			if (letters [i].ID == letter.ToString ()) 
			{
				return letters [i];
			}
		}

		return null;
	}

	public Sprite GetEmpty(char getID)
	{
		for(int i=0; i<letters.Length; ++i)
		{
			if (letters [i].ID == getID.ToString ()) 
			{
				return letters [i].spriteEmpty;
			}
		}

		return null;
	}

	public Sprite GetFull(char getID)
	{
		for(int i=0; i<letters.Length; ++i)
		{
			if (letters [i].ID == getID.ToString ()) 
			{
				return letters [i].spriteFull; 
			}
		}

		return null;
	}

	public Sprite GetLetter(char getID)
	{
		for(int i=0; i<letters.Length; ++i)
		{
			if (letters [i].ID == getID.ToString ()) 
			{
				return letters [i].spriteLetter; 
			}
		}

		return null;
	}

	public AudioClip GetLetterSound(char getID)
	{
		for(int i=0; i<letters.Length; ++i)
		{
			if (letters [i].ID == getID.ToString ()) 
			{
				return letters [i].letterSound; 
			}
		}

		return null;
	}
}
