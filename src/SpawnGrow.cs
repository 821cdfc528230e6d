/*
 * Grows an object from zero scale to a randomly enlarged target size under a random yaw. After
 * DestoryMe is called, it shrinks the object to zero over shrinkTime and destroys its GameObject.
 */
using UnityEngine;

public class SpawnGrow : MonoBehaviour {
    public float sizeRange=1;
    public float rotationRange;
    public float growTime=1;
    public float shrinkTime=.1f;
    public Vector3 targetSize= Vector3.one;
    public bool destory;
    Vector3 currentSize = Vector3.zero;
    private float startTime;
    private float endTime;
	// Use this for initialization
	void Start () {
        transform.localScale = currentSize;
        // The field becomes a random multiplier between 1 and its inspector value, e.g. 1.5 may
        // yield 1.2, which then scales targetSize.
        sizeRange = UnityEngine.Random.Range(1, sizeRange);
        targetSize = targetSize * sizeRange;

	    Quaternion rot = Quaternion.Euler(0, UnityEngine.Random.Range(-rotationRange, rotationRange),0);
        transform.localRotation=rot;
	}
	
	// Update is called once per frame
	void Update () {
        if (!destory)
	    {
	        startTime += Time.deltaTime;
	        float t = Mathf.Clamp01(startTime / growTime);
	        transform.localScale = Vector3.Slerp(currentSize, targetSize, t);
	    }
	    else
	    {
	        endTime += Time.deltaTime;
	        float t = Mathf.Clamp01(endTime / shrinkTime);
	        // The shrink always starts from the full target size, so a call made mid-growth jumps
	        // up to full size first.
	        transform.localScale = Vector3.Slerp(targetSize, Vector3.zero, t);
            if (endTime >= shrinkTime)
                Destroy(gameObject);
	    }
	}

    public void DestoryMe()
    {
        destory = true;
    }
}
