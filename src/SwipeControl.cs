/*
 * A base class turns touches into swipe events. Each frame Update looks at up to four touches,
 * notes those that begin inside swipeCollisionRect, and when a noted finger ends, or moves while
 * registerSwipeEveryFrame is set, classifies its movement as up, down, left or right. Fingers
 * agreeing on one direction are counted and their lengths averaged, then handed to the subclass in
 * a single OnSwipeMotion call. Start can replace the rectangle with one built from a BoxCollider,
 * which it then destroys. Per-finger state lives in arrays indexed by fingerId, so fingers with an
 * id of 4 or more are never tracked.
 */
using System;
using UnityEngine;

/* ******************** DISCLAIMER *************************
 * This script should be attached to anything that is suppos
 * to accept finger swipe as valid input. */

public abstract class SwipeControl : GUIObject
{
    public bool registerSwipeEveryFrame = false;
    public bool swipeCollisionFromCollisionBox = false;
    /// <summary>
    /// Tested against touch positions rescaled to a 1280 by 720 space in Update; the default covers
    /// all of that space.
    /// </summary>
    public Rect swipeCollisionRect = new Rect(0, 0, 2000, 2000);

    const int NumTouchesSupported = 4; // We won't support more than 4 touches even if tablets will be able to

    /// <summary>
    /// Indexed by fingerId; true only for fingers whose touch began inside the rectangle.
    /// </summary>
    bool[] touchesActive = new bool[NumTouchesSupported];

    Vector2[] startPositions = new Vector2[NumTouchesSupported];
    public float minSwipeLength = 60.0f; // Must swipe X 'units' in direction
    /// <summary>
    /// Upper bound on the ratio of a move's minor axis to its major axis; 0.14 allows roughly 8
    /// degrees off the axis.
    /// </summary>
    public float swipeSlopeLimit = 0.14f;

    float startTime; // We need some timing to separate finger scrolls from swipes
    bool swipeStarted; // Have we registered swipe start? Needed for timing

    protected new void Awake()
    {
        base.Awake();

        for (int i = 0; i < NumTouchesSupported; i++)
            this.touchesActive[i] = false;
    }

    protected void Start()
    {
        if (swipeCollisionFromCollisionBox)
        {
            BoxCollider col = GetComponent<Collider>() as BoxCollider;
            if (col != null)
            {
                Vector3 center = col.center;
                Vector3 scale = col.size;
                Vector3 halfScale = scale * 0.5f;

                Vector2 screenSize = GUIAnimation.GetScreenSize();

                // The collider centre is shifted by awakePosition and by half the screen size from
                // GetScreenSize, moving a centre-origin position into the corner-origin space that
                // touch positions use.
                center += awakePosition;

                center += new Vector3(screenSize.x * 0.5f, screenSize.y * 0.5f, 0.0f);

                swipeCollisionRect = new Rect(center.x - halfScale.x, center.y - halfScale.y, scale.x, scale.y);

                // The collider goes once its box has been copied into the rectangle.
                Destroy(col);
            }
        }
    }

    protected void Update()
    {
        // Touch positions are divided by these ratios, so on a 2560 by 1440 screen a touch at
        // (1280, 720) becomes (640, 360) for the rectangle test.
        float xRatio = Screen.width / 1280.0f;
        float yRatio = Screen.height / 720.0f;

        var touches = Input.touches;

        SwipeType foundSwipeType = SwipeType.Unknown; // Assume finger scroll
        int foundSwipes = 0;
        float foundSwipeLength = 0.0f;
        // Turns false once a tracked finger is examined while still moving, so SwipeData.ended
        // reports whether all examined fingers were lifted.
        bool ended = true;
        for (int i = 0; i < touches.Length && i < NumTouchesSupported; ++i)
        {
            // Stop if screen has more touches than this script supports
            Vector2 pos = new Vector2(touches[i].position.x / xRatio, touches[i].position.y / yRatio);

            var touchInSwipeSpace = false;
            touchInSwipeSpace |= swipeCollisionRect.Contains(pos);
            if (touches[i].phase == TouchPhase.Began)
            {
                // Active state and start positions are both stored by finger id.
                if (touches[i].fingerId < NumTouchesSupported)
                    touchesActive[touches[i].fingerId] = touchInSwipeSpace;
                // Start positions keep raw screen pixels, not the rescaled pos, so move lengths
                // and minSwipeLength are in pixels.
                if (touchInSwipeSpace)
                {
                    int fingerId = touches[i].fingerId;
                    if (fingerId < NumTouchesSupported)
                        startPositions[fingerId] = touches[i].position;

                    // Timing starts at the first finger landing in the rectangle and runs until a
                    // frame passes with no swipe found.
                    if (!swipeStarted)
                    {
                        swipeStarted = true;
                        startTime = Time.time;
                    }
                }
            }
            // If we registered drag start and user hasn't lifted his finger yet..
            else if (touches[i].phase == TouchPhase.Ended || (registerSwipeEveryFrame && touches[i].phase == TouchPhase.Moved))
            {
                if (touches[i].fingerId < NumTouchesSupported && touchesActive[touches[i].fingerId])
                {
                    if (touches[i].phase != TouchPhase.Ended)
                    {
                        ended = false;
                    }

                    int fingerId = touches[i].fingerId;
                    if (fingerId < NumTouchesSupported)
                    {
                        Vector2 move = touches[i].position - startPositions[fingerId];

                        // E.g. move (200, 20) is horizontal with gradient 0.1 below 0.14 and
                        // length 200 above 60, so Right; (200, 40) gives 0.2 and is rejected.
                        if (Mathf.Abs(move.x) < Mathf.Abs(move.y)) // See if movement is mainly vertical or horizontal
                        {
                            // Get the gradient
                            float grad = move.x / move.y;

                            float absY = Mathf.Abs(move.y);

                            // If it's a valid vertical swipe..
                            if (absY >= minSwipeLength && Mathf.Abs(grad) < swipeSlopeLimit)
                            {
                                SwipeType swipe = (move.y > 0) ? SwipeType.Up : SwipeType.Down;

                                // A finger disagreeing with the direction already found this frame
                                // is ignored rather than cancelling it.
                                if (foundSwipeType == SwipeType.Unknown || foundSwipeType == swipe)
                                {
                                    foundSwipeType = swipe;
                                    ++foundSwipes;
                                    foundSwipeLength += absY;
                                }
                            }
                        }
                        else
                        {
                            // Get the gradient
                            float grad = move.y / move.x;

                            // See if horizontal swipe is long enough
                            float absX = Mathf.Abs(move.x);

                            // If it's a valid horizontal swipe..
                            if (absX >= minSwipeLength && Mathf.Abs(grad) < swipeSlopeLimit)
                            {
                                SwipeType swipe = (move.x > 0) ? SwipeType.Right : SwipeType.Left;

                                if (foundSwipeType == SwipeType.Unknown || foundSwipeType == swipe)
                                {
                                    foundSwipeType = swipe;
                                    ++foundSwipes;
                                    foundSwipeLength += absX;
                                }
                            }
                        }
                    }
                }
            }
        }

        if (foundSwipes > 0)
        {
            // The length passed is the average over agreeing fingers: two fingers moving 100 and
            // 140 give 120.
            OnSwipeMotion(new SwipeData(ended, foundSwipeType, foundSwipes, foundSwipeLength / foundSwipes, Time.time - startTime));
        }
        else
        {
            // Clearing the flag lets the next touch start inside the rectangle restart the clock.
            swipeStarted = false;
        }
    }

    /// <summary>
    /// Called at most once per frame; with registerSwipeEveryFrame set it can fire on several
    /// frames of one drag.
    /// </summary>
    protected abstract void OnSwipeMotion(SwipeData swipeData);

    protected struct SwipeData
    {
        public bool ended;
        public SwipeType swipeType;
        public int numFingers;
        public float swipeLength;
        public float swipeTime;

        public SwipeData(bool ended, SwipeType swipeType, int numFingers, float swipeLength, float swipeTime)
        {
            this.ended = ended;
            this.swipeType = swipeType;
            this.numFingers = numFingers;
            this.swipeLength = swipeLength;
            this.swipeTime = swipeTime;
        }

        public override string ToString()
        {
            return string.Format("{{Type:{0} Fingers:{1} Len:{2}}}", swipeType, numFingers, swipeLength);
        }
    }
}
