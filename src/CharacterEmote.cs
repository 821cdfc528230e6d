using UnityEngine;
using System.Collections;

public class CharacterEmote : MonoBehaviour
{
	public GameObject emoteIconPrefab;
	public MCEmoteIDs emoteID;
	public RuntimeAnimatorController controller;
	public Vector3 localIconOffset = Vector3.zero;
	public float timeForScaling = 0.2f;

	private Vector3 velocity;
	private GameObject spawnedEmoteIcon;
	private Vector3 iconTargetScale;

    private void SpawnEmoteIcon()
    {
		if(spawnedEmoteIcon != null) return;

        Vector3 spawnPosition = emoteIconPrefab.transform.position;
        GameObject instance = (GameObject)GameObject.Instantiate(emoteIconPrefab);
        if (instance != null)
        {
            instance.transform.parent = this.transform;

            Vector3 scaleInv = new Vector3(1f / this.transform.localScale.x,
                                            1f / this.transform.localScale.y,
                                            1f / this.transform.localScale.z);

            instance.transform.localPosition = Vector3.Scale(scaleInv, spawnPosition + localIconOffset);
			
			if (controller != null && instance != null) {
				Animator animator = instance.GetComponentInChildren<Animator>();
				if(animator != null) {
					animator.runtimeAnimatorController = controller;
				}
			}
			
			if(instance != null)
			{
				// Force refresh the base position of the floating transform effect.
				FloatingTransformEffect E = instance.GetComponentInChildren<FloatingTransformEffect>();
				if(E != null)
				{
					E.UpdateBasePosition();
				}
			}

            spawnedEmoteIcon = instance;
            iconTargetScale = instance.transform.localScale;
        }
    }

    public void ActivateEmoteIcon()
    {
		if(spawnedEmoteIcon == null)
		{
			SpawnEmoteIcon();
		}

		if(spawnedEmoteIcon != null)
		{
			StopCoroutine("PlayAppearIcon");
			StopCoroutine("PlayDisappearIcon");
			StartCoroutine("PlayAppearIcon");
		}
    }

    public void DeactivateEmoteIcon()
    {
		if(spawnedEmoteIcon != null)
		{
			StartCoroutine("PlayDisappearIcon");
		}
    }

	public void DestroyEmoteIcon()	
	{
		if(spawnedEmoteIcon != null)
		{
			Destroy(spawnedEmoteIcon);
			spawnedEmoteIcon = null;
		}
	}
	
	public void SetEmote(MCEmoteIDs emote)
	{
		if(spawnedEmoteIcon != null)
		{
			Animator animator = spawnedEmoteIcon.GetComponentInChildren<Animator>();
			if(animator != null)
			{
				animator.SetTrigger(emote.ToString().ToLower());
			}
		}
	}

	private IEnumerator PlayAppearIcon()
	{
		Vector3 targetScale = iconTargetScale;
		spawnedEmoteIcon.transform.localScale = Vector3.zero;
		spawnedEmoteIcon.SetActive(true);
		SpriteRenderer sr = spawnedEmoteIcon.GetComponent<SpriteRenderer>();
		Color color = sr.color;
		color.a = 0;
		
		while(Mathf.Abs(Vector3.Distance(spawnedEmoteIcon.transform.localScale, targetScale)) >= 0.1f)
		{
			spawnedEmoteIcon.transform.localScale = Vector3.SmoothDamp(spawnedEmoteIcon.transform.localScale, targetScale, ref velocity, timeForScaling);
			color.a += Time.deltaTime / timeForScaling;
			sr.color = color;
			yield return null;
		}

		sr.color = new Color(color.r, color.g, color.b, 1f);
	}

	private IEnumerator PlayDisappearIcon()
	{
		SpriteRenderer sr = spawnedEmoteIcon.GetComponent<SpriteRenderer>();
		Color color = sr.color;
		color.a = 1f;
		
		while(color.a> 0f) { 
			color.a -= Time.deltaTime / timeForScaling;
			sr.color = color;
			yield return null;
		}

		spawnedEmoteIcon.SetActive(false);
	}
}
