/*
 * Swaps one material slot on a renderer when executed. It can restore the slot's previous material
 * at deinitialize. Every step rechecks the renderer, the material and the slot index, so a bad
 * setup only logs a warning.
 */
using UnityEngine;

public class MaterialStoryAction : SimpleStoryAction {
	public Renderer renderer;
	public int materialIndex;
	public Material material;
	public bool resetAtDeinitialize;
	
	/// <summary>
	/// Holds the slot's material from initialize for the restore. It is saved only when the whole
	/// setup is valid.
	/// </summary>
	private Material initMaterial;

	public override void InitializeAction (bool repeated) {
		if (renderer == null) {
			Debug.LogWarning("MaterialStoryAction needs a renderer set!", this);
		} else if (materialIndex < 0 || materialIndex >= renderer.sharedMaterials.Length) {
			Debug.LogWarning("MaterialStoryAction has invalid material index set!", this);
		}
		if (material == null) {
			Debug.LogWarning("MaterialStoryAction needs a material set!", this);
		}
		if (renderer != null && material != null && materialIndex >= 0 && materialIndex < renderer.sharedMaterials.Length) {
			initMaterial = renderer.sharedMaterials[materialIndex];
		}
		
		base.InitializeAction(repeated);
	}

	public override void ExecuteAction () {
		if (renderer != null && material != null && materialIndex >= 0 && materialIndex < renderer.sharedMaterials.Length) {
			// sharedMaterials returns a copy of the array, so the slot is changed on the copy and
			// then assigned back.
			Material[] materials = renderer.sharedMaterials;
			materials[materialIndex] = material;
			renderer.sharedMaterials = materials;
		}

		base.ExecuteAction ();
	}
	
	public override void DeinitializeAction (bool reset=false) {
		// If resetAtDeinitialize is set, restores the material saved at initialize, using the same range checks as execute.
		if (resetAtDeinitialize && renderer != null && material != null && materialIndex >= 0 && materialIndex < renderer.sharedMaterials.Length) {
			Material[] materials = renderer.sharedMaterials;
			materials[materialIndex] = initMaterial;
			renderer.sharedMaterials = materials;
		}
		
		base.DeinitializeAction(reset);
	}
}
