/*
 * Defines the farm player states: a free state, an empty state whose Begin and End do nothing, and
 * a feeding state. FarmPlayerFeed holds food in the left hand for 2 s, flies it along a four-point
 * arc to placePosition over 1 s, then waits for OnFoodCollected before a 2 s pause and a switch to
 * nextState. The single timer field is reused for all three phases.
 */
using UnityEngine;
using RenvoVex;

public class FarmPlayerFree : PlayerStateFree {

}

public class FarmPlayerEmpty : PlayerState {
	protected override void Begin () {

	}

	protected override void End () {

	}
}

public class FarmPlayerFeed : PlayerState {
	/// <summary>
	/// Durations in seconds for the hold, flight and after-collection phases; the height is passed
	/// to the jump curve.
	/// </summary>
	const float TimeToPlaceFood = 2f;
	const float FoodInterpolateTime = 1f;
	const float TimeAfterFood = 2f;
	const float FoodInterpolateHeight = 1f;

	private GameObject foodPrefab;

	private PlayerState nextState;
	private bool hasPlacedFood;
	private bool foodHasBeenCollected;

	private float timer;

	private Spline dropFoodSpline;

	private GameObject foodObj;
	private Vector3 placePosition = Vector3.zero;

	public FarmPlayerFeed(Vector3 placePosition, GameObject foodPrefab, PlayerState nextState) {
		this.placePosition = placePosition;
		this.foodPrefab = foodPrefab;
		this.nextState = nextState;
		hasPlacedFood = false;
	}

	/// <summary>
	/// True once the food has landed, not once it has been collected.
	/// </summary>
	public bool IsDone {
		get { return hasPlacedFood; }
	}

	public GameObject FoodObject {
		get { return foodObj; }
	}

	/// <summary>
	/// Starts the 2 s hold countdown and attaches a new food instance at the hand slot with zero
	/// local offset.
	/// </summary>
	protected override void Begin() {
		SnapPlayerToGround (false);

		player.animationController.Idle ();
		player.animationController.PerformEmote (EmoteIDs.SayingHi);

		timer = TimeToPlaceFood;

		// Create the food in the left hand
		var leftHand = player.transform.Search("LeftHandSlot");
		foodObj = MonoBehaviour.Instantiate (foodPrefab) as GameObject;
		foodObj.transform.parent = leftHand;
		foodObj.transform.localPosition = Vector3.zero;
		foodObj.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// The food object is destroyed whenever the state ends, whether or not it was placed.
	/// </summary>
	protected override void End() {
		if (foodObj != null) {
			MonoBehaviour.Destroy (foodObj);
		}
		foodObj = null;

		SnapPlayerToGround (false);
	}

	public override void Update(float dt) {
		SnapPlayerToGround (false);

		// The spline is null during the hold and set during the flight, so one timer serves both
		// phases.
		if (!hasPlacedFood) {
			if (dropFoodSpline == null) {
				timer -= dt;
				if (timer <= 0f) {
					PlaceFood ();
				}
			} else {
				timer -= dt;
				if (timer > 0f) {
					// t goes from 0 to 1 over the 1 s flight and is scaled to the spline's range,
					// 0..3 for the four points.
					float t = 1f - Mathf.Clamp01(timer / FoodInterpolateTime);
					Vector3 position = dropFoodSpline.GetPosition(t * (dropFoodSpline.Path.Length - 1));
					foodObj.transform.position = position;
				} else {
					foodObj.transform.position = placePosition;
					OnFoodPlaced();
				}
			}
		} else if (foodHasBeenCollected) {
			timer -= dt;
			if (timer <= 0f) {
				player.stateMachine.SetNewState(nextState);
			}
		}
	}

	void PlaceFood() {
		// Unparented so that it keeps its world position as the arc's start point.
		foodObj.transform.parent = null;

		Vector3[] points = new Vector3[4];
		points[0] = foodObj.transform.position;
		points[3] = placePosition;

		// Only the end points are set here; the inner two are left to UpdateJumpCurve.
		ActorJumpStoryAction.UpdateJumpCurve(points, points[0], points[3], FoodInterpolateHeight, ActorJumpStoryAction.JumpCurves.SmoothCurve);

		dropFoodSpline = new Spline(points, false);
		timer = FoodInterpolateTime;
	}

	void OnFoodPlaced() {
		dropFoodSpline = null;
		hasPlacedFood = true;
	}

	public void OnFoodCollected() {
		// Ignored before the food lands and on repeat calls.
		if (hasPlacedFood && !foodHasBeenCollected) {
			foodHasBeenCollected = true;

			// Play emote
			player.animationController.PerformEmote(EmoteIDs.FeelingGreat1);

			timer = TimeAfterFood;
		}
	}
}
