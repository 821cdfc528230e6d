using UnityEngine;

/// <summary>
/// Modifies blend values using a single blend value.
/// </summary>
public class TriggerModifyBlend : BaseTrigger
{
    /// <summary>
    /// A blend operator to use
    /// </summary>
	public enum BlendOp
	{
		Add,
		Subtract,
		Multiply,
		Divide,
		Set,
	}

    // Material to change
	public Material blendMaterial;
    // Object with material
    public GameObject blendObject;
    // The material's value on call must be greater than or equal to this
    public float requireMinValue;
    // Value to do the specified operation with
	public float blendValue;
    // The material's value on call must be less than this
    public float requireMaxValue = 1.0f;
    // Blend operator type
	public BlendOp blendOperator;
    // Audio clip to play when the blend value is successfully changed
	public AudioClip successClip;
    // Audio clip to play when the operation does nothing
	public AudioClip failureClip;

    // Called on trigger
    protected override void OnTriggered()
    {
        // Material lookup runs only while no material is set, and renderer.material creates an
        // instance per renderer, so other objects sharing the asset are unaffected.
        if (blendMaterial == null && blendObject != null)
        {
            var rend = blendObject.GetComponentInChildren<Renderer>();

            // Just look for any material with blend value
            if (rend != null)
            {
                blendMaterial = rend.material;
                // Only materials exposing _BlendValue are kept; otherwise the trigger does
                // nothing.
                if (blendMaterial && !blendMaterial.HasProperty("_BlendValue"))
                {
                    blendMaterial = null;
                }
            }
        }
        
        if (blendMaterial)
        {
            float curValue = blendMaterial.GetFloat("_BlendValue");

            // Gate is inclusive at the minimum and exclusive at the maximum: with the default max
            // of 1, a material already at 1 fails.
            if (curValue >= requireMinValue && curValue < requireMaxValue)
            {
                switch (blendOperator)
                {
                    case BlendOp.Add:
                        {
                            curValue += blendValue;
                        }
                        break;
                    case BlendOp.Subtract:
                        {
                            curValue -= blendValue;
                        }
                        break;
                    case BlendOp.Multiply:
                        {
                            curValue *= blendValue;
                        }
                        break;
                    case BlendOp.Divide:
                        {
                            // A blendValue of 0 gives infinity, NaN when the current value is also
                            // 0.
                            curValue /= blendValue;
                        }
                        break;
                    case BlendOp.Set:
                        {
                            curValue = blendValue;
                        }
                        break;
                    default:
                        Debug.LogWarning("Unknown blend operator: " + blendOperator, this);
                        break;
                }

                // Clamp standardize blend value
                curValue = Mathf.Clamp01(curValue);
                // Result is clamped to 0..1; for example 0.8 Add 0.5 stores 1.
                blendMaterial.SetFloat("_BlendValue", curValue);

                if (successClip != null)
                {
                    GlobalCustomSound.Play2DClip(successClip, Vector3.zero, 1f, "global");
                }
            }
            else if (failureClip != null)
            {
                GlobalCustomSound.Play2DClip(failureClip, Vector3.zero, 1f, "global");
            }
        }
    }

    // Gets whether this trigger is done
    public override bool IsTriggerDone()
    {
        // The change is instant, so it always reports done.
        return true;
    }
}
