using UnityEngine;
/// <summary>
/// Attach this to Dynamically placed objects, like the rocket. It will move itself down onto the
/// ground surface when the scene is first loaded.
/// </summary>
public class StartOnGround : MonoBehaviour {
    /// <summary>
    /// The ray starts half of rayLength above the object, so ground up to half of rayLength above
    /// or below is found.
    /// </summary>
    public float rayLength=6;
    public LayerMask groundMask = -1;
    private bool hasStarted;
    private bool isFinished;
    void Awake()
    {
        SceneGroup.AddListener(gameObject);
    }

    void OnDestroy()
    {
        // A finished snap has already unregistered itself.
        if (!isFinished)
        {
            SceneGroup.RemoveListener(gameObject);
        }
    }

	void Start () {
	    hasStarted = true;
	    SnapToGround();
	}

    void OnLoadedSceneGroup(SceneGroup group)
    {
        // Scene-group loads before Start are ignored; Start snaps on its own, and later loads
        // retry until the ground is hit.
        if(hasStarted)
            SnapToGround();
    }


	private void SnapToGround()
	{
	    var origin = transform.position + Vector3.up * (rayLength * 0.5f);
	    RaycastHit hit;
	    bool rayHit = Physics.Raycast(new Ray(origin, Vector3.down), out hit, rayLength, groundMask);
	    // With no hit, the object stays put and keeps listening, so ground loaded later by a scene
	    // group can still catch it.
	    if (rayHit)
	    {
	        float y = hit.point.y;
	        transform.position = new Vector3(transform.position.x, y, transform.position.z);
	        isFinished = true;
	        SceneGroup.RemoveListener(gameObject);
	        // Only this component is removed; the object stays.
	        Destroy(this);
	    }
	}
}
