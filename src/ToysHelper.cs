/*
 * Provides lookups for the ToyType enum: the fixed list of playable characters, a character's
 * index in that list, display and lowercase names, and a product category enum.
 */
using UnityEngine;
using System;
using Toys;




public static class ToysHelper
{
	public static readonly Toys.ToyType[] PlayableCharacters = new ToyType[] { ToyType.Tobbins, ToyType.Sofia, ToyType.Brug, ToyType.Marlin, ToyType.Percy, ToyType.Milli };


	public static string GetCharacterName(ToyType toyType)
	{
		string name = toyType.ToString();
		// Upper-cases the first letter and lower-cases the rest, so an enum name written in all
		// capitals comes out as a capitalized word.
		name = Char.ToUpper(name[ 0 ]) + name.Substring( 1 ).ToLower();
		return name;
	}

	public static int GetCharacterIndex(ToyType toyType)
	{
		for(int i=0; i<ToysHelper.PlayableCharacters.Length; i++) {
			if(ToysHelper.PlayableCharacters[i] == toyType)
				return i;
		}
		// -1 means the type is not in PlayableCharacters.
		return -1;
	}
	
	public static bool IsToyCharacter(ToyType toyType)
	{
		return ( GetCharacterIndex(toyType) != -1 );
	}


	public static string ToyTypeString(ToyType type)
	{
		return type.ToString().ToLower();
	}


	public enum ProductType : byte
	{
		Character = 0,
		Toy = 1,
		Action = 2,
		
		Letter = 3,

		/// <summary>
		/// Takes the next value, 4, so it equals the number of categories above it.
		/// </summary>
		TypeCount
	}
}
