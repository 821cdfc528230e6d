/*
 * Makes an item float around its parent with lag. Each frame it builds a target from the parent's
 * pose and the stored local offset, adds a circular orbit shared evenly among the GloriaItem
 * components under the parent, and adds a vertical bob. It then smooth-damps toward that target
 * and turns toward the parent's rotation combined with its starting local rotation. Distances are
 * multiplied by 12 in the three scenes listed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GloriaItem : MonoBehaviour {

    private const float SmoothTime = 0.2f;
    private const float RotationSpeed = 100.0f;
    private const float GloriaSpeed = 1.0f;
    private const float GloriaDistance = 0.21f;
    private const float GloriaFloatSpeed = 0.021f;
    private const float GloriaFloatHeight = 0.04f;
    private const float SnapDistance = 10.0f;

    private int gloriaIndex;
    private int gloriaCount;

	private bool initialized;
    private Vector3 offset = Vector3.zero;
    private Quaternion localRot = Quaternion.identity;
	private Vector3 currentPosition = Vector3.zero;
    private Vector3 velocity = Vector3.zero;
    private float scale = 1.0f;

	void Start() {
        // The starting local pose is reused every frame as the offset from the parent.
        offset = transform.localPosition;
        localRot = transform.localRotation;
        currentPosition = transform.position;
		initialized = false;

        Scene activeScene = SceneManager.GetActiveScene();
        if (activeScene.name == "Globals" || activeScene.name == "ToySelection" || activeScene.name == "CustomizeTest") {
            scale = 12.0f;
        } else {
            scale = 1.0f;
        }
	}

	/// <summary>
	/// Uses this item's position in the parent's GetComponentsInChildren result as its orbit index.
	/// Runs only on the first LateUpdate, so items added or removed later do not change the
	/// spacing.
	/// </summary>
	void UpdateGloriaIndex() {
        GloriaItem[] gloriaObjects = transform.parent.GetComponentsInChildren<GloriaItem>();
        gloriaCount = gloriaObjects.Length;
        gloriaIndex = 0;
		foreach (var gloria in gloriaObjects) {
            if (gloria == this) { break; }
            ++gloriaIndex;
        }
	}

    void LateUpdate() {
        float dt = Time.deltaTime;
        Vector3 gloriaPathOffset = Vector3.zero;
        float floatOffset = Time.time;

		if (!initialized) {
			initialized = true;
			UpdateGloriaIndex();
		}

        // A single item skips the orbit and only bobs. For example, with 3 items the phases are
        // 2π/3 apart, so index 2 sits 4π/3 ahead on a circle of radius 0.21 × scale.
        if (gloriaCount > 1) {
            float offset = Mathf.Repeat(Time.time*GloriaSpeed, Mathf.PI*2.0f);
            float degreesToEqualOffset = Mathf.PI*2.0f / gloriaCount;

            offset += degreesToEqualOffset * gloriaIndex;

            gloriaPathOffset = new Vector3(Mathf.Cos(offset) * GloriaDistance, 0.0f, Mathf.Sin(offset) * GloriaDistance) * scale;

            floatOffset += offset;
        }
        
        // PingPong over 0–0.08, minus 0.04, gives a bob of ±0.04 × scale. Adding the orbit phase
        // to floatOffset puts the orbiting items' bobs out of step with each other.
        gloriaPathOffset.y += (Mathf.PingPong(floatOffset * GloriaFloatSpeed, GloriaFloatHeight * 2.0f) - GloriaFloatHeight) * scale;

        var parent = transform.parent;
        
        // Here offset is the field captured in Start, not the angle declared inside the if block.
        Vector3 targetPosition = parent.position + parent.rotation * offset;
        targetPosition += gloriaPathOffset;

        // Beyond 10 × scale from the target, the item jumps straight there instead of smoothing.
        // The velocity is kept as it was.
        if ((currentPosition - targetPosition).sqrMagnitude < (SnapDistance*scale) * (SnapDistance*scale)) {
            currentPosition = Vector3.SmoothDamp(currentPosition, targetPosition, ref velocity, SmoothTime);
        } else {
            currentPosition = targetPosition;
        }
        transform.position = currentPosition;
        // Turns at most 100 degrees per second.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, parent.rotation * localRot, RotationSpeed*dt);
	}
}
