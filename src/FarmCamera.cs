/*
 * Positions a camera rig once per frame in LateUpdate. It first eases the child camera's field of
 * view toward the active configuration. It then runs one of five placement routines chosen by
 * GameSettings.CameraSetting (free/zones, set point, rail, track or zoo), and finally applies or
 * damps out a local shake on the child camera. Free, point, zoo and most rail cases build
 * desiredCameraPosition and desiredLookRotation, call MoveToTarget, then turn the rig either by
 * smooth damping or by a capped RotateTowards. The damping velocity fields are shared by every
 * mode. Targets are averaged by weight into one look point, and SetCameraFocus temporarily swaps
 * them together with the FOV.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmCamera : MonoBehaviour
{
    /// <summary>
    /// Ordered nodes: free mode uses the first as a fixed pose, point mode uses the first as a base
    /// position, zoo mode uses those within 35 units of the target, and rail mode blends
    /// neighbouring indices.
    /// </summary>
    public Transform[] CameraControlNodes;
    /// <summary>
    /// Entries with active false are ignored when averaging; SetCameraFocus replaces this array and
    /// later restores it.
    /// </summary>
    public CameraTarget[] Targets = null;
    /// <summary>
    /// When true, rail mode takes its frame from the three override vectors below instead of from
    /// the track or the control nodes; SetOverride writes all four together.
    /// </summary>
    [HideInInspector] public bool OverrideControlNodes = false;
    [HideInInspector] public Vector3 overridePosition = Vector3.zero;
    [HideInInspector] public Vector3 overrideForward = Vector3.zero;
    [HideInInspector] public Vector3 overrideRailDirection = Vector3.zero;
    /// <summary>
    /// Layer mask for the four near-plane corner raycasts in GetCameraIntersection.
    /// </summary>
    public LayerMask CameraCollisionLayers;

    /// <summary>
    /// Used whenever OverrideSettings receives null; Awake makes it the active configuration.
    /// </summary>
    [HideInInspector] public CameraConfiguration defaultSettings = new CameraConfiguration();
    //CURRENT CONTROLLING SETTINGS

    private Quaternion desiredLookRotation = Quaternion.identity;
    /// <summary>
    /// Goal written by the mode routines and consumed by MoveToTarget in the same frame.
    /// </summary>
    private Vector3 desiredCameraPosition = Vector3.zero;
    /// <summary>
    /// FollowTargets orbits around this value before LookAtTargets refreshes it, so in zones mode
    /// the position is built from the previous frame's look point.
    /// </summary>
    private Vector3 currentCameraLookPosition = Vector3.zero;
    /// <summary>
    /// Child camera transform; only its local position is changed, for shake, while the rig's own
    /// transform carries the placement.
    /// </summary>
    private Transform CameraTransform;
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Rail direction used only when rail mode has no override and no track, and no control node
    /// blend could be built.
    /// </summary>
    public Vector3 RailCameraMovementVector = Vector3.right;
    private Vector3 motion = Vector3.zero;

    /// <summary>
    /// Sampled by track mode and by the track branch of rail mode; its path length bounds
    /// currentTrackPosition.
    /// </summary>
    public Track currentTrack = null;
    /// <summary>
    /// Fractional index along currentTrack.path; track mode clamps it to [0, path.Length], while
    /// rail mode recomputes it every frame from the target.
    /// </summary>
    public float currentTrackPosition = 0f;

    /// <summary>
    /// Looked up with the distance to the goal divided by 7 and clamped to 0..1; the result
    /// multiplies CameraMovementSpeed in MoveToTarget.
    /// </summary>
    public AnimationCurve DistanceSpeedRatio;
    /// <summary>
    /// Rail mode: extra length added along the look vector, keyed by norDist.
    /// </summary>
    public AnimationCurve DistanceAngleRatio;
    /// <summary>
    /// Scales CameraHeight from norDist in rail mode; in the rail track branch its raw value is
    /// added to the path point as height.
    /// </summary>
    public AnimationCurve DistanceHeightRatio;
    /// <summary>
    /// Rail mode: added to CameraDistance along the frame forward, keyed by norDist2, which is
    /// measured from the node to the target.
    /// </summary>
    public AnimationCurve DistanceDistanceRatio;

    private CameraConfiguration overrideSettings = null;
    /// <summary>
    /// Active configuration read by every routine; OverrideSettings falls back to defaultSettings
    /// when it is given null.
    /// </summary>
    private CameraConfiguration settings = null;

    /// <summary>
    /// First Camera in this object or its children; Awake needs one because it reads the camera's
    /// transform straight away.
    /// </summary>
    public UnityEngine.Camera camera { get; private set; }
    public CameraConfiguration CurrentCameraSettings
    {
        get { return settings;  }
    }

    /// <summary>
    /// When true, free mode pulls the rig in along the look line if geometry lies between it and
    /// the minimum-distance point.
    /// </summary>
    public bool intersectionTest = false;

    private void Awake()
    {
        camera = GetComponentInChildren<UnityEngine.Camera>();
        CameraTransform = camera.transform;

        // This is a reference to defaultSettings, not a copy, so FOV writes from SetCameraFocus
        // land in defaultSettings until an override is set.
        settings = defaultSettings;
    }

    /// <summary>
    /// The position source has a priority order: the first control node as a fixed pose, else an
    /// orbit in zones mode, else a chase behind the first target. When targets exist, the look
    /// rotation from the weighted targets replaces any node rotation.
    /// </summary>
    private void UpdateFreeCamera()
    {
        // the rotation and the position are going to be define by the zone.
        if (CameraControlNodes != null && CameraControlNodes.Length > 0)
        {
            // A null first node leaves the previous desired pose unchanged.
            if (CameraControlNodes[0] != null)
            {
                desiredCameraPosition = CameraControlNodes[0].position;
                desiredLookRotation = CameraControlNodes[0].rotation;
            }
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.ZONES)
        {
            // Orbits at CameraDistance and CameraHeight around last frame's look point and keeps
            // the current horizontal bearing.
            FollowTargets();
        }
        else if (Targets.Length > 0)
        {
            FollowTransform(Targets[0].target);
        }

        if (Targets != null && Targets.Length > 0)
        {
            LookAtTargets();
        }
        else
        {
            // With no targets, the look point sits one unit ahead, and the intersection test
            // pivots on it.
            currentCameraLookPosition = transform.position + transform.forward;
        }

        // Moving before rotating means the rotation and the optional pull-in act on this frame's
        // new position.
        MoveToTarget();

        if (settings.CameraSmoothRotation)
        {
            transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd,ref smoothRotUp, settings.CameraRotationTime);
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }

        if (intersectionTest)
        {
            // The pull-in is applied directly, without the smoothing MoveToTarget uses.
            transform.position = GetCameraIntersection(currentCameraLookPosition, settings.MinimumDistance);
        }
    }

    /// <summary>
    /// Stands the rig at the first control node raised by CameraHeight and turns it toward the
    /// weighted target point; returns early when there are no nodes.
    /// </summary>
    private void UpdatePointCamera()
    {
        if (CameraControlNodes == null || CameraControlNodes.Length == 0)
        {
            return;
        }

        // the rotation and the position are going to be define by the zone.
        desiredCameraPosition = CameraControlNodes[0].position;
        if (settings != null)
        {
            // The height lift is skipped when no configuration is active.
            desiredCameraPosition.y += settings.CameraHeight;
        }

        Vector3 targetPosition = GetTargetsPosition();
        // Aims from the rig's current position rather than the goal, so the aim trails while the
        // rig travels; null Targets gives Vector3.zero, which makes it face the world origin.
        Vector3 desiredDirection = targetPosition - transform.position;
        desiredDirection.Normalize();

        desiredLookRotation = Quaternion.LookRotation(desiredDirection);

        if (settings != null)
        {
            if (settings.CameraSmoothRotation)
            {
                transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
            }
            else
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
            }
        }

        MoveToTarget();
    }

    /// <summary>
    /// Moves and turns the rig toward the pose stored on currentTrack at currentTrackPosition; it
    /// ignores targets and does nothing without a track.
    /// </summary>
    private void UpdateTrackCamera()
    {
        if (currentTrack != null)
        {
            // For example, on a 5-node path a stored 7.3 becomes 5 before sampling.
            currentTrackPosition = Mathf.Clamp(currentTrackPosition, 0f, currentTrack.path.Length);

            Vector3 point = currentTrack.GetWorldPositionAtIndex(currentTrackPosition);
            Quaternion rot = currentTrack.GetWorldRotationAtIndex(currentTrackPosition);
            
            if (settings.CameraSmoothMovement)
            {
                transform.position = Vector3.SmoothDamp(transform.position, point, ref smoothMovement, settings.CameraMovementTime);
            }
            else
            {
                // Uses MoveTowards directly, so DistanceSpeedRatio and CameraHeightSmoothing have
                // no effect in track mode.
                transform.position = Vector3.MoveTowards(transform.position, point, settings.CameraMovementSpeed * Time.deltaTime);
            }

            if (settings.CameraSmoothRotation)
            {
                transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, rot, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
            }
            else
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, settings.CameraRotationSpeed * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Saved state restored when SetCameraFocus is called with null; it is captured only on the
    /// first call of a focus.
    /// </summary>
    private float fovBeforeFocus = 0;
    private CameraTarget[] targetsBeforeFocus = null;
    public float focusCameraFOV = 20f;
    bool focusing = false;
    /// <summary>
    /// Frames the first current target together with another transform. Both get weight 0.5, so the
    /// look point is their midpoint, and the FOV becomes the angle that spans height units at the
    /// other transform's present distance. Null restores the saved targets and FOV if a focus is
    /// active, and otherwise does nothing.
    /// </summary>
    public void SetCameraFocus(Transform target, float height = 3f)
    {
        if (target == null)
        {
            if (focusing)
            {
                Targets = targetsBeforeFocus;
                settings.CameraFOV = fovBeforeFocus;
                focusing = false;
            }
            return;
        }

        if (!focusing)
        {
            targetsBeforeFocus = Targets;
            fovBeforeFocus = settings.CameraFOV;
        }

        float distance = Vector3.Distance(transform.position, target.position);
        // Example: height 3 at distance 10 gives 2 * atan(0.15), about 17.1 degrees.
        float angle = 2f * Mathf.Atan(height * .5f / distance) * Mathf.Rad2Deg;

        CameraTarget[] cameraTargets = new CameraTarget[2];
        // While focusing, Targets[0] still holds the original first target, so repeated calls keep
        // framing it.
        cameraTargets[0] = new CameraTarget(Targets[0].target, .5f);
        cameraTargets[1] = new CameraTarget(target, .5f);

        Targets = cameraTargets;

        // LateUpdate then damps camera.fieldOfView toward this value.
        settings.CameraFOV = angle;
        focusing = true;
    }


    // UTILITIES
    public void ForceTrackCameraPosition()
    {
        // Snaps the rig to the track pose in track mode only; the damping velocities are not
        // cleared.
        if (GameSettings.CameraSetting == GameSettings.CameraMode.TRACK && currentTrack != null)
        {
            currentTrackPosition = Mathf.Clamp(currentTrackPosition, 0f, currentTrack.path.Length);
            Vector3 point = currentTrack.GetWorldPositionAtIndex(currentTrackPosition);
            Quaternion rot = currentTrack.GetWorldRotationAtIndex(currentTrackPosition);
            transform.position = point;
            transform.rotation = rot;
        }
    }

    /// <summary>
    /// Zeroes the movement and rotation damping velocities so the next smoothed step starts from
    /// rest; smoothShake and smoothFov are left as they are.
    /// </summary>
    public void ResetSmoothingParameters()
    {
        smoothMovement = Vector3.zero;
        smoothRotUp = Vector3.zero;
        smoothRotFwd = Vector3.zero;
    }


    /// <summary>
    /// Weight is relative, because GetTargetsPosition divides by the sum over active entries; the
    /// two-argument constructor makes the target active.
    /// </summary>
    [System.Serializable]
    public class CameraTarget
    {
        public Transform target;
        public float weight;
        public bool active;

        public CameraTarget(Transform target, float weight)
        {
            this.target = target;
            this.weight = weight;
            this.active = true;
        }
        
        public CameraTarget(Transform target, float weight, bool active)
        {
            this.target = target;
            this.weight = weight;
            this.active = active;
        }
    }

    /// <summary>
    /// Speeds are per second (units, or degrees for rotation) on the unsmoothed paths, and the
    /// times are SmoothDamp smoothing times on the smoothed ones.
    /// </summary>
    [System.Serializable]
    public class CameraConfiguration
    {
        //REALLY NEEDED DATA WHILE CAMERA IS SPINNING AROUND
        public bool CameraSmoothMovement = false;
        public bool CameraSmoothRotation = false;
        public float CameraMovementSpeed = 3f;
        public float CameraRotationSpeed = 30f;
        public float CameraMovementTime = 0.2f;
        public float CameraRotationTime = 0.2f;
        /// <summary>
        /// Lower clamp applied to target distances before they are divided by TargetMaxDistance in
        /// rail mode.
        /// </summary>
        public float TargetMinDistance = 0f;
        /// <summary>
        /// Rail mode: true puts the height relative to the target's y, false adds it to the
        /// computed y; it also enables the curve-driven lift in the track branch.
        /// </summary>
        public bool TargetControlledHeight = true;
        public float CameraHeight = 3f;
        public float CameraDistance = 3f;
        public float CameraSideOffset = 0f;
        /// <summary>
        /// Closest distance to the look point that GetCameraIntersection moves the rig to.
        /// </summary>
        public float MinimumDistance = 1f;
        public float CameraTargetHeightOffset = 1f; // offset del target, indica che guarda + in alto.
        public float CameraFOV = 70f;

        //REALLY NEEDED DATA WHILE CAMERA IS SPINING OR TRACKING TARGETS BUT NOT CAMERA SPINING
        public float TargetMaxDistance = 10f;

        //SOME CINEMATICS DATA
        public float CameraHeightSmoothing = 0.7f;

        //SHAKING
        public bool ShakeEnabled = false;
        public bool ShakeInterpolate = true;
        /// <summary>
        /// Angular rates for the x cosine and y sine of the shake offset; ShakeIntensity scales the
        /// offset in local units.
        /// </summary>
        public Vector2 ShakeFrequency = new Vector2(1.5f, 1.2f);
        public float ShakeIntensity = 1f;
    }
    /// <summary>
    /// Damping velocities carried between frames, one per smoothed quantity.
    /// </summary>
    Vector3 smoothShake = Vector3.zero;
    Vector3 smoothMovement = Vector3.zero;
    Vector3 smoothRotFwd = Vector3.zero;
    Vector3 smoothRotUp = Vector3.zero;
    float smoothFov = 0f;

    /// <summary>
    /// Moves the child camera along a Lissajous path in local x/y; at time 0 the offset is
    /// (ShakeIntensity, 0, 0). With interpolation on it eases toward the offset with a 0.5 s
    /// smoothing time instead of snapping.
    /// </summary>
    private void UpdateShaking()
    {
        Vector3 move = new Vector3(Mathf.Cos(Time.time * settings.ShakeFrequency.x), Mathf.Sin(Time.time * settings.ShakeFrequency.y), 0f) * settings.ShakeIntensity;
        if (settings.ShakeInterpolate)
        {
            CameraTransform.localPosition = Vector3.SmoothDamp(CameraTransform.localPosition, move, ref smoothShake, .5f);
        }
        else
        {
            CameraTransform.localPosition = move;
        }
    }

    /// <summary>
    /// Takes the nodes within 35 units of the target and uses the rotation of the nearest, or a
    /// blend of the nearest two. It places the rig behind the target along that rotation's
    /// horizontal forward, at CameraDistance and CameraHeight, looking at the target. With no
    /// nearby node the rotation is identity, so the rig sits on the world -z side.
    /// </summary>
    private void UpdateZooCamera()
    {
        //try to gather all the nodes in which the player is putted. get the interpolated position and rotation
        Vector3 targetPosition = GetTargetsPosition();

        List<Transform> candidates = new List<Transform>();
        for (int i = 0; i < CameraControlNodes.Length; i++)
        {
            // Null entries are skipped, and 35 units is the radius within which a node counts.
            if (CameraControlNodes[i] != null)
            {
                float distance = Vector3.Distance(targetPosition, CameraControlNodes[i].position);
                if (distance < 35f)
                {
                    candidates.Add(CameraControlNodes[i]);
                }
            }
        }

        // Sorts nearest first; distances are recomputed inside the comparer.
        candidates.Sort((Transform t1, Transform t2) =>
           {
               float d1 = Vector3.Distance(t1.position, targetPosition);
               float d2 = Vector3.Distance(t2.position, targetPosition);
               if (d1 < d2)
               {
                   return -1;
               }
               else if (d1 > d2)
               {
                   return 1;
               }
               else{
                   return 0;
               }
           }

        );

        Quaternion q = Quaternion.identity;
        if (candidates.Count == 1)
        {
            q = candidates[0].rotation;            
        }
        else if (candidates.Count > 1)
        {
            Transform first = candidates[0];
            Transform second = candidates[1];
            float d1 = Vector3.Distance(first.position, targetPosition);
            float d2 = Vector3.Distance(second.position, targetPosition);
            // Example: d1 21 and d2 28 give 0.4 and 0.2, so inter = 0.4, 40% toward the second
            // node. Close nodes such as 7 and 14 sum past 1 and clamp, so inter = 0 and the
            // nearest rotation is used alone.
            float inter1 = 1f - (d1 / 35f);
            float inter2 = 1f - (d2 / 35f);
            float inter = 1f - Mathf.Clamp01(inter1 + inter2);
            q = Quaternion.Slerp(first.rotation, second.rotation, inter);
        }

        Vector3 desiredDirection = q * Vector3.forward;
        // Flattening stops node pitch from tilting the offset; a node looking straight up or down
        // normalizes to zero and puts the goal just above the target.
        desiredDirection.y = 0f;
        desiredDirection.Normalize();

        Vector3 c = -desiredDirection;

        Vector3 pos = targetPosition + c * CurrentCameraSettings.CameraDistance;
        
        pos.y += CurrentCameraSettings.CameraHeight;

        // Aims from the rig's position before MoveToTarget moves it this frame.
        desiredLookRotation = Quaternion.LookRotation(targetPosition - transform.position);
        desiredCameraPosition = pos;
        MoveToTarget();
        
        //try to place the camera with the right distance and heights essentially.
        if (settings.CameraSmoothRotation)
        {
            transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Slides the rig along a rail beside the target. The rail frame comes from a track (its own
    /// branch returns early), from the nodes nearest the target, or from the override vectors. In
    /// the last two cases the goal is the frame origin plus the target offset projected on the
    /// rail, pushed out along the frame forward, raised by a curve-scaled height and shifted by
    /// CameraSideOffset.
    /// </summary>
    private void UpdateRailCamera()
    {
        Vector3 targetPosition = GetTargetsPosition();

        Vector3 railDirection = RailCameraMovementVector.normalized;

        Vector3 controlNodePosition = Vector3.zero;
        Vector3 controlNodeForward = Vector3.forward;

        if (!OverrideControlNodes)
        {
            // Estimates the target's progress between the first and last path nodes from its
            // distances to both, maps that fraction to a path index and moves there; the rig then
            // looks horizontally at the target.
            if (currentTrack != null)
            {
                //new value between 0 and the max of the array...
                float distToA = 0;
                float distToB = 0;
                int curveNum = currentTrack.path.Length;
                Transform point0 = currentTrack.path[0];
                Transform point1 = currentTrack.path[curveNum - 1];
                distToA = Vector3.Distance(targetPosition, point0.position);
                distToB = Vector3.Distance(targetPosition, point1.position);
                float totalDist = Vector3.Distance(point0.position, point1.position);

                float addedDist = distToA + distToB;
                float normalized = 0.5f;
                Vector2 ratio = new Vector2(distToA, distToB);
                // Off the straight line the two distances sum past the endpoint span, and the
                // excess is added to the larger one. Example: span 10 with distances 8 and 6 gives
                // excess 4, so ratio.x = 12 and normalized = 1.2; with 5 nodes that is index 4.8.
                if (addedDist > totalDist)
                {
                    float dif = addedDist - totalDist;
                    if (ratio.x > ratio.y)
                    {
                        ratio.x = ratio.x + dif;
                        ratio.y = ratio.y - dif;
                    }
                    else
                    {
                        ratio.x = ratio.x - dif;
                        ratio.y = ratio.y + dif;
                    }
                }

                normalized = ratio.x / totalDist;
                float inserter = normalized * (curveNum - 1);
                currentTrackPosition = inserter;
                currentTrackPosition = Mathf.Clamp(currentTrackPosition, 0f, currentTrack.path.Length);
                Vector3 cameraPathPosition = currentTrack.GetWorldPositionAtIndex(currentTrackPosition);

                if (CurrentCameraSettings.TargetControlledHeight)
                {
                    // The distance is clamped to [TargetMinDistance, TargetMaxDistance] and
                    // divided by the max, and the curve value is added in world units.
                    float clampedDistance = Mathf.Clamp(Vector3.Distance(targetPosition, transform.position), CurrentCameraSettings.TargetMinDistance, CurrentCameraSettings.TargetMaxDistance);
                    float distanceEvaluation = DistanceHeightRatio.Evaluate(clampedDistance / CurrentCameraSettings.TargetMaxDistance);
                    cameraPathPosition.y += distanceEvaluation;
                }

                if (settings.CameraSmoothMovement)
                {
                    transform.position = Vector3.SmoothDamp(transform.position, cameraPathPosition, ref smoothMovement, settings.CameraMovementTime);
                }
                else
                {
                    transform.position = Vector3.MoveTowards(transform.position, cameraPathPosition, settings.CameraMovementSpeed * Time.deltaTime);
                }
                Vector3 lookDirection = (targetPosition) - transform.position;
                lookDirection.y = 0f;
                lookDirection.Normalize();

                Vector3 frontDirection = transform.forward;
                frontDirection.y = 0f;
                frontDirection.Normalize();
                float angle = Vector3.Dot(lookDirection, frontDirection);

                // A dot product below 0.8 means about 37 degrees between the flattened look and
                // the facing; the look is then tilted up by CameraTargetHeightOffset.
                if (angle < .8f)
                {
                    lookDirection.y += settings.CameraTargetHeightOffset;
                }

                desiredLookRotation = Quaternion.LookRotation(lookDirection);

                if (settings.CameraSmoothRotation)
                {
                    transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
                }
                else
                {
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
                }

                return;
            }

            // Distances feed the nearest-pair search below, and the pair is reordered so the lower
            // index comes first. Example: nodes 2 and 3 at distances 4 and 12 give t = 0.25 and
            // reference 2.25.
            float[] distances = new float[CameraControlNodes.Length];
            for (int i = 0; i < distances.Length; i++)
            {
                float distance = Vector3.Distance(targetPosition, CameraControlNodes[i].position);
                distances[i] = distance;
            }

            int smallerIndex = 0;
            int secondSmaller = 0;
            // Finds the nearest node and the second nearest one; with one node both stay 0.
            for (int i = 0; i < distances.Length; i++)
            {
                if (distances[i] < distances[smallerIndex])
                {
                    secondSmaller = smallerIndex;
                    smallerIndex = i;
                }
                else if (i != smallerIndex && (secondSmaller == smallerIndex || distances[i] < distances[secondSmaller]))
                {
                    secondSmaller = i;
                }
            }

            if (secondSmaller < smallerIndex)
            {
                int temp = smallerIndex;
                smallerIndex = secondSmaller;
                secondSmaller = temp;
            }

            // Fraction toward the next node; equal distances give 0.5, and a single node gives 0.
            // Both zero distances divide by zero.
            float t = (secondSmaller == smallerIndex) ? 0f : (distances[smallerIndex] / (distances[smallerIndex] + distances[secondSmaller]));
            int integerIndex = smallerIndex;
            float reference = (integerIndex) + t;
            InterpolatedTransform node = GetControlNode(reference);
            if (node != null)
            {
                // The blended node's right vector becomes the rail, and its forward is the
                // direction the rig is pushed out along.
                railDirection = node.right;
                controlNodePosition = node.position;
                controlNodeForward = node.forward;
            }
        }
        else
        {
            railDirection = overrideRailDirection;
            controlNodePosition = overridePosition;
            controlNodeForward = overrideForward;
        }

        float norDist = 0f;
        Vector3 t2C = targetPosition - transform.position;
        // desiredMove is the rig-to-target vector projected on the frame forward;
        // controlNode2Point does the same from the node.
        Vector3 desiredMove = Vector3.Project(t2C, controlNodeForward);
        float norDist2 = 0f;
        Vector3 controlNode2Target = targetPosition - controlNodePosition;
        Vector3 controlNode2Point = Vector3.Project(controlNode2Target, controlNodeForward);

        if (settings.TargetMaxDistance > 0f)
        {
            float clampDist = Mathf.Clamp(desiredMove.magnitude, settings.TargetMinDistance, settings.TargetMaxDistance);
            // Example: max 10, min 0 and a projected length of 4 give 0.4; lengths beyond the max
            // give 1.
            norDist = clampDist / settings.TargetMaxDistance;
            norDist = Mathf.Clamp01(norDist);
            
            float clampDist2 = Mathf.Clamp(controlNode2Point.magnitude, settings.TargetMinDistance, settings.TargetMaxDistance);
            norDist2 = clampDist2 / settings.TargetMaxDistance;
            norDist2 = Mathf.Clamp01(norDist2);
        }

        Vector3 upMove = targetPosition - controlNodePosition;
        // Projecting on the rail keeps the rig level with the target along the rail while holding
        // it on the node's line across it.
        Vector3 projectRail = Vector3.Project(upMove, railDirection);
        desiredCameraPosition = controlNodePosition + projectRail + controlNodeForward * (settings.CameraDistance + DistanceDistanceRatio.Evaluate(norDist2));
        if (settings.TargetControlledHeight)
        {
            // Relative to the target's y when TargetControlledHeight is set; otherwise added to
            // the y already derived from the node and projection.
            desiredCameraPosition.y = targetPosition.y + settings.CameraHeight *  DistanceHeightRatio.Evaluate(norDist);
        }
        else
        {
            desiredCameraPosition.y += settings.CameraHeight * DistanceHeightRatio.Evaluate(norDist);
        }

        desiredCameraPosition = desiredCameraPosition + railDirection.normalized*settings.CameraSideOffset;

        MoveToTarget();

        if (Targets != null && Targets.Length > 0)
        {
            // The look vector keeps the frame-forward heading of desiredMove, lengthened by the
            // curve, while its y is replaced by the real vertical gap plus the offset, so pitch
            // follows the target.
            desiredMove = desiredMove + desiredMove.normalized * DistanceAngleRatio.Evaluate(norDist);
            desiredMove.y = t2C.y + settings.CameraTargetHeightOffset;
            Debug.DrawLine(transform.position, transform.position + desiredMove);
            desiredLookRotation = Quaternion.LookRotation(desiredMove.normalized);
        }
        else
        {
            // Without targets it looks along the frame forward, raised by CameraTargetHeightOffset
            // per unit ahead.
            currentCameraLookPosition = transform.position + controlNodeForward;
            currentCameraLookPosition.y += settings.CameraTargetHeightOffset;
            desiredLookRotation = Quaternion.LookRotation((currentCameraLookPosition - transform.position).normalized);
        }

        if (settings.CameraSmoothRotation)
        {
            transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd,ref smoothRotUp, settings.CameraRotationTime);
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Running in LateUpdate lets targets finish their Update movement before the camera follows.
    /// </summary>
    void LateUpdate()
    {
        /* QUI CONTROLLARE IL FOV E APPLICARLO CON MODO SMOOTH.*/
        if (camera.fieldOfView != settings.CameraFOV)
        {
            float difference = Mathf.Abs(camera.fieldOfView - settings.CameraFOV);
            // The FOV is damped over about a second while it is more than 0.1 degrees off; it
            // snaps when the gap is smaller or while ScreenFade.IsFaded is true.
            if (difference > .1f && !ScreenFade.IsFaded)
            {
                camera.fieldOfView = Mathf.SmoothDamp(camera.fieldOfView, settings.CameraFOV, ref smoothFov, 1f);
            }
            else
            {
                camera.fieldOfView = settings.CameraFOV;
            }
        }

        // ZONES and FREE share one routine, which differs only where FollowTargets is chosen.
        if (GameSettings.CameraSetting == GameSettings.CameraMode.ZONES || GameSettings.CameraSetting == GameSettings.CameraMode.FREE)
        {
            UpdateFreeCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.SET_POINT)
        {
            UpdatePointCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.RAIL)
        {
            UpdateRailCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.TRACK)
        {
            UpdateTrackCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.ZOO)
        {
            UpdateZooCamera();
        }

        if (settings.ShakeEnabled)
        {
            UpdateShaking();
        }
        else
        {
            // With shake off, the child camera eases back to its local origin using the same
            // velocity.
            CameraTransform.localPosition = Vector3.SmoothDamp(CameraTransform.localPosition, Vector3.zero, ref smoothShake, .5f);
        }
    }

    /// <summary>
    /// The object is used by reference, so later edits to it take effect at once; null returns to
    /// defaultSettings.
    /// </summary>
    public void OverrideSettings(CameraConfiguration settings)
    {
        overrideSettings = settings;
        this.settings = overrideSettings != null ? overrideSettings : defaultSettings;
    }

    /// <summary>
    /// Passing false keeps the stored vectors but returns rail mode to track or node sampling.
    /// </summary>
    public void SetOverride(Vector3 overridePosition, Vector3 overrideForward, Vector3 overrideRail, bool overrideActive = true)
    {
        this.overridePosition = overridePosition;
        this.overrideForward = overrideForward;
        this.overrideRailDirection = overrideRail;
        this.OverrideControlNodes = overrideActive;
    }

    /// <summary>
    /// Turns a fractional index into a blend of the nodes at its floor and ceiling. 2.25 gives
    /// nodes 2 and 3 at 0.25, 3.0 gives node 3 alone, and zero or negative gives node 0. Returns
    /// null for a null or empty array.
    /// </summary>
    private InterpolatedTransform GetControlNode(float interpolation)
    {
        if (CameraControlNodes == null) return null;

        int c = CameraControlNodes.Length;

        if (c == 0)
        {
            return null;
        }
        else if (interpolation > 0)
        {
            float floatingInc = interpolation;
            int ia = Mathf.FloorToInt(floatingInc);
            int ib = Mathf.CeilToInt(floatingInc);

            if (ia != ib)
            {
                float inter = floatingInc - (int)floatingInc;
                return new InterpolatedTransform(CameraControlNodes[ia], CameraControlNodes[ib], inter);
            }
            else
            {
                return new InterpolatedTransform(CameraControlNodes[ia], CameraControlNodes[ib], 0f);
            }
        }
        else
        {
            return new InterpolatedTransform(CameraControlNodes[0], CameraControlNodes[0], 0f);
        }
    }

    /// <summary>
    /// Blends two transforms at a factor clamped to 0..1 on every read, so it follows the nodes if
    /// they move; the direction vectors come from the slerped rotation.
    /// </summary>
    private class InterpolatedTransform
    {
        public float interpolationValue;
        public Transform transformA;
        public Transform transformB;

        public InterpolatedTransform(Transform a, Transform b, float interpolation)
        {
            transformA = a;
            transformB = b;
            interpolationValue = Mathf.Clamp01(interpolation);
        }

        public Vector3 position
        {
            get { return Vector3.Lerp(transformA.position, transformB.position, interpolationValue); }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Slerp(transformA.rotation, transformB.rotation, interpolationValue); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 back
        {
            get { return rotation * Vector3.back; }
        }

        public Vector3 left
        {
            get { return rotation * Vector3.left; }
        }
    }

    /// <summary>
    /// If the rig is directly above the look point, the flattened vector is zero and the goal
    /// becomes the look point raised by CameraHeight.
    /// </summary>
    void FollowTargets()
    {
        Vector3 d = (transform.position - currentCameraLookPosition);
        d.y = 0f;
        d.Normalize();
        desiredCameraPosition = currentCameraLookPosition + d * settings.CameraDistance;
        desiredCameraPosition.y += settings.CameraHeight;
    }

    /// <summary>
    /// Casts one ray per near-plane corner, starting at the point minimumDistance from the look
    /// point (shifted by that corner's offset from the rig) and ending at the corner. The nearest
    /// hit as a fraction of dif places the rig that far between the inner point and its current
    /// spot. With no hit, or when the rig is already within minimumDistance, the current position
    /// is returned.
    /// </summary>
    private Vector3 GetCameraIntersection(Vector3 targetPosition, float minimumDistance)
    {
        Vector3[] points = new Vector3[4];
        float fieldOfView = camera.fieldOfView;
        float nearClipPlane = camera.nearClipPlane;
        float aspectRatio = camera.aspect;
        float halfFOV = (fieldOfView * 0.5f) * Mathf.Deg2Rad;
        // Example: 60 degrees and near plane 0.3 give height 2 * tan(30°) * 0.3, about 0.346.
        float height = 2 * Mathf.Tan(halfFOV) * nearClipPlane;
        float width = height * aspectRatio;

        float halfWidth = width / 2;
        float halfHeight = height / 2;

        Vector3 up = transform.up;
        Vector3 right = transform.right;

        Vector3 nearPlanePosition = camera.transform.position + camera.transform.forward * nearClipPlane;

        // Corners use the rig's up and right but the child camera's position and forward; the
        // order is top-left, bottom-right, top-right, bottom-left.
        points[0] = nearPlanePosition + (up * halfHeight - right * halfWidth);
        points[1] = nearPlanePosition - (up * halfHeight - right * halfWidth);
        points[2] = nearPlanePosition + (up * halfHeight + right * halfWidth);
        points[3] = nearPlanePosition - (up * halfHeight + right * halfWidth);

        float distance = Vector3.Magnitude(transform.position - targetPosition);
        float dif = distance - minimumDistance;

        if (dif <= 0f)
        {
            return transform.position;
        }

        Vector3 directionNormalized = Vector3.Normalize(transform.position - targetPosition);
        Vector3 subtract = targetPosition + directionNormalized * minimumDistance;

        float interpolation = 1f;
        for (int i = 0; i < 4; i++)
        {
            Vector3 point = points[i];

            Vector3 cameraToPointDirection = point - transform.position;
            Vector3 newPoint = subtract + cameraToPointDirection;
            Vector3 newTargetPosition = point;

            float magnitude = Vector3.Magnitude(newPoint - newTargetPosition);
            Vector3 ray = Vector3.Normalize(newTargetPosition - newPoint);
            Ray r = new Ray(newPoint, ray);

            Debug.DrawRay(newPoint, newTargetPosition - newPoint, Color.red);

            RaycastHit result;
            if (Physics.Raycast(r, out result, magnitude, CameraCollisionLayers.value))
            {
                // Example: dif 4 and a hit at 1 give 0.25, placing the rig 1 unit beyond the
                // minimum distance.
                float test = (result.distance) / (dif);
                Debug.DrawLine(newPoint, result.point, Color.blue);
                if (test < interpolation)
                {
                    interpolation = test;
                }
            }
        }

        if (interpolation < 1f)
        {
            return subtract + directionNormalized * (dif * interpolation);
        }

        return transform.position;
    }

    /// <summary>
    /// The unsmoothed path scales speed by distance: the gap divided by 7 and clamped is looked up
    /// in DistanceSpeedRatio and multiplied by CameraMovementSpeed. Example: gap 3.5, curve 0.5 at
    /// 0.5 and speed 3 give 1.5 units per second, with the vertical part of the step scaled by
    /// CameraHeightSmoothing.
    /// </summary>
    void MoveToTarget()
    {
        if (settings.CameraSmoothMovement)
        {
            transform.position = Vector3.SmoothDamp(transform.position, desiredCameraPosition, ref smoothMovement, settings.CameraMovementTime);
        }
        else
        {
            
            float mag = Vector3.Magnitude(transform.position - desiredCameraPosition);
            float norMag = Mathf.Clamp01(mag / 7f);
            float speedRatio = DistanceSpeedRatio.Evaluate(norMag) * settings.CameraMovementSpeed;
            Vector3 test = Vector3.MoveTowards(transform.position, desiredCameraPosition, speedRatio * Time.deltaTime);
            Vector3 dif = test - transform.position;
            dif.y *= settings.CameraHeightSmoothing;
            transform.position += dif;
        }
    }

    /// <summary>
    /// Weighted mean of active targets with a transform, plus CameraTargetHeightOffset on y.
    /// Example: weights 1 and 3 at x 0 and 8 give x 6. Null Targets returns Vector3.zero with no
    /// offset.
    /// </summary>
    Vector3 GetTargetsPosition()
    {
        Vector3 targetPosition = Vector3.zero;
        if (Targets != null)
        {
            float weightSum = 0f;
            for (int i = 0; i < Targets.Length; i++)
            {
                if (!Targets[i].active) continue;
                weightSum += Targets[i].weight;
            }

            for (int i = 0; i < Targets.Length; i++)
            {
                if (Targets[i].target == null || !Targets[i].active) continue;
                targetPosition += Targets[i].target.position * (Targets[i].weight / weightSum);
            }

            // then I should add a fixed offset...
            targetPosition.y += settings.CameraTargetHeightOffset;
        }

        return targetPosition;
    }

    void LookAtTargets()
    {
        // Stores the look point for later use by FollowTargets and the intersection test, then
        // aims from the current rig position with world up.
        currentCameraLookPosition = GetTargetsPosition();
        Vector3 delta = currentCameraLookPosition - transform.position;
        Quaternion look = Quaternion.LookRotation(delta.normalized, Vector3.up);
        desiredLookRotation = look;
    }

    void FollowTransform(Transform target)
    {
        // Uses the target's full forward, so a pitched target also shifts the goal vertically
        // before CameraHeight is added.
        desiredCameraPosition = target.position - target.forward * settings.CameraDistance;
        desiredCameraPosition.y += settings.CameraHeight;
    }
}
