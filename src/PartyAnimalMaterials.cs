/*
 * Applies one of several configured material sets to the first enabled skinned mesh renderer under
 * this object, chosen by spawn index.
 */
using UnityEngine;

public class PartyAnimalMaterials : MonoBehaviour
{
	[System.Serializable]
	public class Entry
	{
		public Material[] materials;
	}
	
	public Entry[] choices;
	
	public void SetMaterial(int spawnIndex)
	{
		if (choices != null && choices.Length > 0)
		{
			// Wraps the index around: with 3 choices, spawnIndex 4 picks entry 1.
			int index = spawnIndex % choices.Length;
			SkinnedMeshRenderer[] renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
			for (int i = 0; i < renderers.Length; ++i)
			{
				if (renderers[i].enabled)
				{
					renderers[i].sharedMaterials = choices[index].materials;
					break;
				}
			}
		}
	}
}
