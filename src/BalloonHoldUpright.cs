using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps a balloon trailing above its holder and tilting toward it, with lag from SmoothDamp.
/// </summary>
public class BalloonHoldUpright : MonoBehaviour {

	public bool oppositeRotation;
	
	// The balloon's current rotation
	private float currentY = 0;
	// Used to smooth our y rotation value
	private float yVelocity = 0;
	// Determines how long it takes the smoothed values to reach the target value
	public float smoothTime = 0.30f;
    private const float SnapDistance = 10.0f;
    public Vector3 balloonOffset = new Vector3(0, 13.0f, 0);
    private Vector3 balloonVelocity = Vector3.zero;
    private Vector3 lastPosition = Vector3.zero;
    private float scale = 1.0f;

	void Start() {
        transform.eulerAngles = Vector3.zero;
        currentY = transform.parent.eulerAngles.y;
        // Start the smoothed point at the holder's position so the first frame does not swing in
        // from the origin.
        lastPosition = transform.position + transform.rotation * balloonOffset;

        Scene activeScene = SceneManager.GetActiveScene();
        // These scenes show the toy much larger, so offset and snap distance are scaled by 12 to
        // match.
        if (activeScene.name == "Globals" || activeScene.name == "ToySelection" || activeScene.name == "CustomizeTest") {
            scale = 12.0f;
        } else {
            scale = 1.0f;
        }
	}

    void LateUpdate() {
        Vector3 balloonTargetPosition = transform.position + balloonOffset * scale;
        // Past the snap distance (10, or 120 when scaled) the balloon jumps to the target instead
        // of sweeping across the scene.
        if ((lastPosition - balloonTargetPosition).sqrMagnitude < SnapDistance*scale*(SnapDistance*scale)) {
            lastPosition = Vector3.SmoothDamp(lastPosition, balloonTargetPosition, ref balloonVelocity, smoothTime);
            
            Vector3 lookDir = lastPosition - transform.position;
            Vector3 up = lookDir;
            Vector3 axis = oppositeRotation ? transform.right : -transform.right;
            // Crossing with the side axis turns the string direction into a facing direction, so
            // the balloon's up follows its string.
            lookDir = Vector3.Cross(lookDir, axis);
            
            Vector3 targetRotation = Quaternion.LookRotation(lookDir, up).eulerAngles;
            // Smoothly damp the balloon's rotation, along the y axis
            currentY = Mathf.SmoothDampAngle(currentY, transform.parent.eulerAngles.y, ref yVelocity, smoothTime);
            targetRotation.y = currentY;

            // Set the balloon's rotation to our smooth damped value
            transform.eulerAngles = targetRotation;
        } else {
            lastPosition = balloonTargetPosition;
        }
    }
}
