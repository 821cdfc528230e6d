/*
 * Picks and starts a NemieBehaviour when this nemie is interacted with, based on which other
 * nemies are found for each entry's letters and on this nemie's defines. Without randomizeEntry,
 * OnInteraction takes the first possible entry in array order. With it, OnInteraction gathers
 * every possible entry with its nemie list and chooses one by weighted chance. If no entry
 * applies, a weighted pick from defaultBehaviours runs. The chosen behaviour is initialized with
 * this nemie and the matched nemies.
 */
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;
using System;

public class NemieSpecialInteraction : MonoBehaviour
{
	[SerializeField]
	public bool randomizeEntry;

	[Serializable]
	public class BehaviourEntry
	{
		public string nemieInteractionLetters;
		public bool requireAllLetters;
		public bool canDoAlone;
		public string[] onlyWithDefines;
		public string[] onlyWithoutDefines;
		public float chance;
		public NemieBehaviour[] availableBehaviours;
	}

	[Serializable]
	public class DefaultBehaviourEntry
	{
		public float chance;
		public NemieBehaviour behaviour;
	}

	public BehaviourEntry[] interactionEntries;
	public DefaultBehaviourEntry[] defaultBehaviours;

	private Nemie nemie;

	void Start()
	{
		// The owning Nemie is taken from the parent, so this component must sit on a direct child
		// of it. The loops below only warn about bad entries and do not remove them.
		nemie = transform.parent.GetComponent<Nemie>();

		for(int i = 0; i < interactionEntries.Length; i++) {
			if(interactionEntries[i].availableBehaviours.Length == 0) {
				Debug.LogWarning("Interaction entry [index:" + i + "] contains a list of zero available behaviours.", this);
			}
			else {
				NemieBehaviour[] behaviours = interactionEntries[i].availableBehaviours;
				for(int j = 0; j < behaviours.Length; j++) {
					if(behaviours[j] == null) {
						Debug.LogWarning("Interaction entry [index:" + i + "] contains a null behaviour [index:" + j + "].", this);
					}
				}
			}
		}
	}

	public bool OnInteraction()
	{
		if(randomizeEntry) {
			List<BehaviourEntry> possibleEntries = new List<BehaviourEntry>();

			int numEntries = interactionEntries.Length;
			// possibleEntryNemies is kept index-aligned with possibleEntries, so the chosen
			// entry's index also selects its nemie list.
			List<List<Nemie>> possibleEntryNemies = new List<List<Nemie>>(numEntries);

			for(int i = 0; i < numEntries; i++) {
				List<Nemie> entryNemies = new List<Nemie>();
				Nemie.GetNemies(entryNemies, interactionEntries[i].nemieInteractionLetters, false, false, this.nemie);
				if(IsEntryPossible(interactionEntries[i], entryNemies)) {
					possibleEntryNemies.Add(entryNemies);
					possibleEntries.Add(interactionEntries[i]);
				}
			}

			if(possibleEntries.Count > 0) {
				TriggerRandom(possibleEntries, possibleEntryNemies);
				return true;
			}
		}
		else { //read interationEntries in order until we find one that works.
			foreach(BehaviourEntry entry in interactionEntries) {
				if(TryEntry(entry)) {
					return true;
				}
			}
		}

		// Reached both when no randomized entry was possible and when the in-order scan found
		// none. It returns false only if there are no defaults either.
		return TriggerDefault();
	}

	private bool TryEntry(BehaviourEntry entry)
	{
		List<Nemie> nemies = new List<Nemie>();

		Nemie.GetNemies(nemies, entry.nemieInteractionLetters, false, false, this.nemie);

		if(IsEntryPossible(entry, nemies)) {
			InteractWithNemies(nemies.ToArray(), entry.availableBehaviours);
			return true;
		}

		return false;
	}

	private bool IsEntryPossible(BehaviourEntry entry, List<Nemie> nemies)
	{
		// An entry needs behaviours, at least one found nemie unless canDoAlone is set, every
		// onlyWithDefines present and none of onlyWithoutDefines present. With requireAllLetters,
		// each letter must also be matched by a distinct nemie.
		if(entry.availableBehaviours.Length != 0) {
			if(nemies.Count > 0 || entry.canDoAlone) {
				if(HasAllDefines(entry.onlyWithDefines) && HasNoneOfDefines(entry.onlyWithoutDefines)) {
					if(!entry.requireAllLetters || HasAllLetters(nemies.ToArray(), entry.nemieInteractionLetters)) {
						return true;
					}
				}
			}
		}
		return false;
	}

	private bool TriggerDefault()
	{
		if (defaultBehaviours != null && defaultBehaviours.Length > 0) {
			NemieBehaviour[] randomBehaviours = new NemieBehaviour[defaultBehaviours.Length];
			float[] chances = new float[defaultBehaviours.Length];
			
			for(int i = 0; i < defaultBehaviours.Length; i++) {
				randomBehaviours[i] = defaultBehaviours[i].behaviour;
				chances[i] = defaultBehaviours[i].chance;
			}
			
			TriggerRandom(randomBehaviours, chances, null);
			
			return true;
		}
		return false;
	}
	
	private void TriggerRandom(List<BehaviourEntry> entries, List<List<Nemie>> nemies)
	{
		if(entries.Count > 0 && (entries.Count == nemies.Count)) {
			NemieBehaviour[] behaviours = new NemieBehaviour[entries.Count];
			float[] chances = new float[entries.Count];

			for(int i = 0; i < entries.Count; i++) {
				// One behaviour is drawn uniformly from each entry first, and then the entries
				// compete by their chance values.
				behaviours[i] = entries[i].availableBehaviours.Random();
				chances[i] = entries[i].chance;
			}

			TriggerRandom(behaviours, chances, nemies);
		}
	}

	private void TriggerRandom(NemieBehaviour[] behaviours, float[] chances, List<List<Nemie>> nemies)
	{
		if(behaviours.Length > 0 && (behaviours.Length == chances.Length)) {
			
			// Chances are relative weights. For example, chances 1 and 3 normalize to 0.25 and
			// 0.75, giving cumulative bounds of 0.25 and 1.0, so a Random.value of 0.4 picks the
			// second.
			float[] normalizedChances = new float[chances.Length];
			
			// Normalize available event chances
			float totChance = 0f;
			for (int i = 0; i < chances.Length; ++i)
			{
				normalizedChances[i] = chances[i];
				totChance += chances[i];
			}
			for (int i = 0; i < normalizedChances.Length; ++i)
			{
				normalizedChances[i] /= totChance;
			}
			
			// Choose and run a random behavior
			float randomChance = Random.value;
			float tmpChance = 0f;
			bool triggeredBehaviour = false;
			for (int i = 0; i < normalizedChances.Length; i++)
			{
				tmpChance += normalizedChances[i];
				if (randomChance <= tmpChance) {
					// Default behaviours receive null instead of a nemie array.
					behaviours[i].Initialize(nemie, nemies != null ? nemies[i].ToArray() : null);
					triggeredBehaviour = true;
					break;
				}
			}
			// Covers a random value left just above the final cumulative sum when float rounding
			// keeps that sum below 1.
			if (!triggeredBehaviour) { // Run the last behavior in the random sequence if none was triggered
				int index = behaviours.Length - 1;
				behaviours[index].Initialize(nemie, nemies != null ? nemies[index].ToArray() : null);
			}
		}
	}
	
	private bool HasAllDefines(string[] defines)
	{
		if(defines == null || defines.Length == 0) {
			return true;
		}

		for(int i = 0; i < defines.Length; i++) {
			if(!nemie.HasDefine(defines[i])) {
				return false;
			}
		}

		return true;
	}

	private bool HasNoneOfDefines(string[] defines)
	{
		if(defines == null || defines.Length == 0) {
			return true;
		}
		
		for(int i = 0; i < defines.Length; i++) {
			if(nemie.HasDefine(defines[i])) {
				return false;
			}
		}
		
		return true;
	}
	
	private static bool HasAllLetters(Nemie[] nemies, string filter)
	{
		if(filter == null || filter.Length == 0) {
			return true;
		}

		for(int i = 0; i < nemies.Length && filter.Length > 0; i++) {
			// Each nemie consumes at most one matching letter, so duplicate letters count. For
			// example, filter "AAB" with nemies A and B leaves "A" and fails.
			int indexOf = filter.IndexOf(nemies[i].nemieCharacter[0]);
			if(indexOf != -1) {
				filter = filter.Remove(indexOf, 1);
			}
		}

		return filter.Length == 0;
	}

	private void InteractWithNemies(Nemie[] nemies, NemieBehaviour[] availableBehaviours)
	{
		if(availableBehaviours.Length > 0) {
			NemieBehaviour chosenBehaviour = availableBehaviours.Random();
			// A null slot is skipped silently here, while the entry still counts as handled.
			if(chosenBehaviour != null) {
				chosenBehaviour.Initialize(nemie, nemies);
			}
		}
	}
}
