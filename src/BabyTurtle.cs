using UnityEngine;
using System;

public class BabyTurtle : MonoBehaviour {
	public LayerMask groundLayer;
	
	private float currentVelocity;
	public float movementSpeed = 2f;
	public float acceleration = 0.2f;
	public float movementRange = 25f;
	private Vector3 movementTarget = Vector3.zero;
	private Vector3 lastPosition = Vector3.zero;

	// Use this for initialization
	void Start () {
		lastPosition = movementTarget;
		movementTarget = FindMovementTarget();
	}
	
	// Update is called once per frame
	void Update () {
		lastPosition = transform.position;
		if (currentVelocity < movementSpeed)
		{
			currentVelocity += acceleration * Time.deltaTime;
			currentVelocity = Mathf.Clamp(currentVelocity, 0f, movementSpeed);
		}


		Vector3 targetVector = movementTarget - transform.position;
		transform.Translate((targetVector.normalized * currentVelocity) * Time.deltaTime, Space.World);

		//Set turtle on ground always
		RaycastHit hit;
		if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 2f, (int)groundLayer))
		{
			transform.position = hit.point;
		}

		//Face the targeted direction
		Vector3 velocity = transform.position - lastPosition;
		Quaternion targetRot = Quaternion.LookRotation(velocity.normalized);
		transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, 150f * Time.deltaTime);
	}

	private Vector3 FindMovementTarget()
	{
		Vector2 point = UnityEngine.Random.insideUnitCircle;
		Vector3 randomPoint = new Vector3(point.x, 0f, point.y);
		Vector3 targetPoint = transform.position + (randomPoint * movementRange);
		return targetPoint;
	}
}
