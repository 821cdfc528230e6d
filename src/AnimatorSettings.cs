/*
 * Pushes a configured list of animator parameter updates onto an animator during Awake, and can
 * push them again on demand.
 */
using UnityEngine;

public class AnimatorSettings : MonoBehaviour
{
    public Animator animator;

    public AnimateStoryAction.ParameterUpdate[] parameters;

    private void Awake()
    {
        Apply();
    }

    /// <summary>
    /// Null entries are skipped. Without an animator, nothing is applied and a warning is logged
    /// with this object as context.
    /// </summary>
    public void Apply()
    {
        if (animator != null)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                if(parameters[i] != null)
                    parameters[i].Apply(animator);
            }
        }
        else
            Debug.LogWarning("AnimatorSettings did not have an animator setup!", this);
    }
}
