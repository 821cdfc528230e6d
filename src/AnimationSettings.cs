/*
 * Maps animation names to base velocities that are set in the inspector.
 */
using UnityEngine;

public class AnimationSettings : MonoBehaviour
{
    [System.Serializable]
    public class Anim
    {
        public string animName;
        public float baseAnimationVelocity;
    }

    [SerializeField]
    private Anim[] animations;

    /// <summary>
    /// Returns the first entry whose name matches exactly. When nothing matches, it outputs 0 and
    /// returns false.
    /// </summary>
    public bool GetBaseAnimationVelocity(string animName, out float baseAnimVel)
    {
        for(int i = 0; i < animations.Length; i++)
        {
            if(animations[i].animName == animName)
            {
                baseAnimVel = animations[i].baseAnimationVelocity;
                return true;
            }
        }
        baseAnimVel = 0;
        return false;
    }
}
