using UnityEngine;
using System.Collections;

public class BalloonInteractible : InteractibleObject
{
	public Transform interactionTarget;
	public float timeForMoving;

    private Vector3 velocity;
    private Vector3 originalPos;

    protected void Awake()
    {
        this.originalPos = transform.position;
    }

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
		base.OnPlayerInteraction(playerObject, interactPos);

        if (interactionTarget != null)
        {
            StopCoroutine("MovePosition");
            StartCoroutine("MovePosition");
        }

		return true;
    }

    IEnumerator MovePosition()
    {
        while (Mathf.Abs(Vector3.Distance(transform.position, interactionTarget.position)) >= 0.1f)
        {
             transform.position = Vector3.SmoothDamp(transform.position, interactionTarget.position, ref velocity, timeForMoving);
            yield return null;
        }

        while (Mathf.Abs(Vector3.Distance(transform.position, originalPos)) >= 0.01f)
        {
            transform.position = Vector3.SmoothDamp(transform.position, originalPos, ref velocity, this.timeForMoving);
            yield return null;
        }
        transform.position = this.originalPos;
    }
}
