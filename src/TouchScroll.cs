/*
 * Turns mouse or touch drags into a scroll position clamped to min and max, and writes it straight
 * into the target's world x or y. A drag starts only when the press begins on the touch area's
 * collider, or anywhere if no touch area or camera exists. After release, the velocity decays
 * until it falls below 0.02 and stops.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class TouchScroll : MonoBehaviour {
    private float currentPosition;
    public float min;
    public float max;


    public Transform targetTransform;
    public bool HORIZONTAL;
    public Transform touchArea;

    private float velocity;




    public float Current
    {
        // With min 0, max 200 and position 50, this gives 0.25. It is a 0-to-1 fraction only when
        // min is 0.
        get { return this.currentPosition / this.TotalDistance; }
    }


    public float TotalDistance
    {
        get { return Mathf.Abs( this.max - this.min ); }
    }


    public Vector2 touchOffset = Vector3.zero;
    public float scrollDistance = 10.0f;
    private Vector3 lastMousePosition = Vector3.zero;
    private Rect touchRect;


    private Camera guiCamera;
    private BoxCollider touchCollider;
    private bool mouseDown;




    public bool MouseDown
    {
        get { return this.mouseDown; }
    }




    public bool ReachedMin
    {
        // Exact comparison works because Scroll clamps the position to exactly min or max.
        get { return this.currentPosition == this.min; }
    }


    public bool ReachedMax
    {
        get { return this.currentPosition == this.max; }
    }


    public bool IsDragRight
    {
        get
        {
            // Velocity is the pointer movement in pixels during the last frame, so 0.2 is a
            // per-frame threshold.
            if (this.mouseDown && this.velocity > 0.2f)
            {
                return true;
            }

            return false;
        }
    }


    public bool IsDragLeft
    {
        get
        {
            if (this.mouseDown && this.velocity < -0.2f)
            {
                return true;
            }

            return false;
        }
    }


    public float Velocity
    {
        get { return this.velocity; }
    }



	private void Awake () {
		this.guiCamera = GUICamera.Find( "Overlay" ).camera;
		// touchArea must be assigned before Awake, because its collider is looked up here.
		this.touchCollider = this.touchArea.GetComponentInChildren<BoxCollider>();
	}


	private void Update () {
		// Presses that land on EventSystem UI are ignored and treated like a release.
		bool eventSystemCurrentIsPointerOverGameObject = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

		if (Input.GetMouseButton( 0 ) && !eventSystemCurrentIsPointerOverGameObject) {
			Vector3 mp = Input.mousePosition;

			if (!this.mouseDown) {
				this.lastMousePosition = mp;

				if (this.touchArea != null && this.guiCamera != null) {
					Ray ray = this.guiCamera.ScreenPointToRay( this.lastMousePosition );
					RaycastHit rayHit;
					// Casts up to 1000 units from the overlay camera, against this collider only.
					if (this.touchCollider.Raycast( ray, out rayHit, 1000F )) {
						this.mouseDown = true;
					}
				} else {
					this.mouseDown = true;
				}
			}

			float dist = 0F;
			if (this.HORIZONTAL) {
				// The difference since the previous frame, not the distance from where the press
				// started.
				dist = (mp.x - this.lastMousePosition.x);
			} else {
				dist = (mp.y - this.lastMousePosition.y);
			}

			this.lastMousePosition = mp;

			this.velocity = dist;
		} else {
			if (Mathf.Abs( this.velocity ) > 0.02F) {
				// Decays by 15 per second toward zero: a velocity of 3 at 60 frames per second
				// loses 0.25 a frame and stops after about 12 frames.
				this.velocity -= Mathf.Sign( this.velocity ) * 15F * Time.deltaTime;
			}
			this.mouseDown = false;
		}

		if (Mathf.Abs( this.velocity ) > 0.02F) {
			this.Scroll( this.velocity );
		} else {
			this.velocity = 0F;
		}
	}


    public void SetScrollPosition(float position)
    {
        // Only the stored value changes; the target moves, clamped, on the next Scroll.
        this.currentPosition = position;
    }


    private void Scroll(float distance)
    {
        this.currentPosition += distance;
        // Mathf.Clamp expects min to be no greater than max.
        this.currentPosition = Mathf.Clamp( this.currentPosition, this.min, this.max );

		Vector3 pos = targetTransform.position;
		if (HORIZONTAL) {
			pos.x = currentPosition;
		} else {
			pos.y = currentPosition;
		}

		this.targetTransform.position = pos;
    }

    private void ScrollDown()
    {
        this.Scroll( this.scrollDistance );
    }

    private void ScrollUp()
    {
        this.Scroll( -this.scrollDistance );
    }
}
