/*
 * Reacts to a collision with a Nemie in two independent steps: it plays a random clip at this
 * object's position, and it runs a random emote through the PlayerAnimationControl on the same
 * object.
 */
using UnityEngine;

public class PlayerSounds : MonoBehaviour
{
    public AudioClip selectSound;

    public AudioClip[] nemieCollideSounds;

    public EmoteIDs[] nemieCollideEmotes;

    /// <summary>
    /// An empty array skips its step. A null clip or an Undefined emote drawn at random plays
    /// nothing, so such entries give that collision no sound or no emote.
    /// </summary>
    public void OnNemieCollision(Nemie nemie, Vector3 relativeVelocity)
    {
        if (nemieCollideSounds.Length > 0)
        {
            AudioClip clip = Utility.Random(nemieCollideSounds);
            if (clip != null)
            {
                GlobalCustomSound.PlayClipAtPoint(clip, this.transform.position);
            }
        }

        if (nemieCollideEmotes.Length > 0)
        {
            EmoteIDs emoteId = Utility.Random(nemieCollideEmotes);
            if (emoteId != EmoteIDs.Undefined)
            {
                PlayerAnimationControl playerAnims = GetComponent<PlayerAnimationControl>();
                if (playerAnims != null)
                {
                    playerAnims.PerformEmote(emoteId);
                }
            }
        }
    }
}
