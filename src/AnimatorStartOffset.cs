using UnityEngine;

/// <summary>
/// This script offsets the start of the animation clip by a random factor. 
/// </summary>
public class AnimatorStartOffset : MonoBehaviour
{
    public Animator animator;
    public string newStateName = "idle";
    public int newStateLayer = 0;
    public float transitionDuration = 0f;
    public float offsetMin = 0;
    public float offsetMax = 1;

    // Use this for initialization
    void Start()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        if (animator != null)
        {
            animator.CrossFade(newStateName, transitionDuration, newStateLayer, Random.Range(offsetMin, offsetMax));
        }
    }


}
