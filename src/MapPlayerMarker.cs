/*
 * Player marker on the map: a Button that shows the current character's sprite and bobs its arrow.
 * MapGUIController positions it and calls SetCurrentCharacter. OnEnable starts a repeating arrow
 * bump, which OnDisable cancels.
 */
using Calm;
using UnityEngine;
using System;

public class MapPlayerMarker : Button
{
	public GUIAnimation arrowAnim;
	public CharacterMarker[] characterSprites;

    protected void Start()
    {
        // Stores the arrow's rest position; every bump returns the arrow here.
        if (arrowAnim != null)
            arrowStartPosition = arrowAnim.transform.localPosition;
    }

    protected void OnEnable()
    {
        base.OnEnable();
        InvokeRepeating("BumpArrow", 0.1f, 2.0f);
    }

    protected void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
    }

    void BumpArrow()
    {
        if (arrowAnim != null && arrowAnim.gameObject.activeInHierarchy)
        {
            Vector3 startPos = arrowAnim.transform.localPosition;
            // The peak is 20 units above the rest position, not above where the arrow is now.
            Vector3 endPos = (arrowStartPosition + new Vector3(0, 20, 0));

            // The path starts from the current position, so a bump that begins before the last one
            // ends does not jump. This can happen because each bump plays for 2.1 seconds but
            // repeats every 2 seconds.
            Vector3[] arr = new Vector3[]
            {
                startPos,
                Vector3.Lerp(startPos, endPos, 0.7f),
                endPos,
                Vector3.Lerp(arrowStartPosition, endPos, 0.3f),
                arrowStartPosition
            };

            arrowAnim.PlayTranslation(arr, 2.1f, true, true);
        }
    }
    
    private Sprite GetIcon(string id)
    {
        for (int i = 0; i < characterSprites.Length; ++i)
        {
            if (characterSprites[i].id == id)
            {
                return characterSprites[i].sprite;
            }
        }

        return null;
    }

    public void SetCurrentCharacter(string character)
    {
        SpriteRenderer renderer = this.gameObject.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            // An id with no match yields null, which clears the sprite.
            Sprite charSprite = GetIcon(character);
            renderer.sprite = charSprite;
        }
    }

    public void SetCurrentLocation(Vector3 position)
    {
        transform.position = position;
    }

    // SERVICE VARIABLES:
    [System.Serializable]
    public class CharacterMarker
    {
        public string id;
        public Sprite sprite;
    };
    Vector3 arrowStartPosition = Vector3.zero;
}
