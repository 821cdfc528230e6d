/*
 * Keeps the inspector-configured list of map areas and finds them by ID, key, name or live action
 * area. An area is visible when it or its required area is unlocked, and it can be teleported to
 * only if it is also owned. Teleporting runs as a coroutine. It fades out, leaves the current
 * action area and resets the player. If the target's action area is not in the scene yet, it loads
 * scene groups through RuntimeSceneManager and waits for them. It then enters the target, places
 * the player at the end of a transition track and fades back in. The current and last areas are
 * static, so every Map shares them. Player and camera poses can be saved and restored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Map : MonoBehaviour
{
    [Serializable]
    public class Area
    {
        public string areaID;
        public string areaKey;
        public string storybookKey;
        public string areaName;
        public PlayerActionArea teleportArea;
        public bool safeTeleporting;
        public bool isTransition;
        public Vector3 areaPosition;

        /// <summary>
        /// A null value means the database has not been read yet. After the first call it holds the
        /// required ID, or an empty string when there is none or the area is missing, so the lookup
        /// runs only once.
        /// </summary>
        private string requireAreaID = null;

        public bool IsUnlocked { get { return PlayerProgression.HasCompletedStory(storybookKey, areaID); } }
        public bool IsOwned { get { return GlobalFarmManagers.instance.actionAreaDB.IsAreaPurchased(areaID); } }

        public bool IsPreviousUnlocked(Map map)
        {
            if (requireAreaID == null)
            {
                ActionAreaDatabase.ActionArea actionArea = GlobalFarmManagers.instance.actionAreaDB.GetArea(areaID);
                if (actionArea != null)
                {
                    requireAreaID = actionArea.requireAreaID;
                }
                else
                {
                    Debug.LogWarning("Unable to find area with ID [" + areaID + "] in action area DB.");
                    requireAreaID = string.Empty;
                }
            }

            // If the required ID names an area this map does not list, the check passes as if
            // nothing were required.
            if (!string.IsNullOrEmpty(requireAreaID))
            {
                Area requiredArea = map.GetAreaByID(requireAreaID);
                if (requiredArea != null)
                {
                    return requiredArea.IsUnlocked;
                }
            }

            return true; // No required area
        }
    }

    public enum LeaveType
    {
        Nothing,
        MoveNext,
        MovePrevious,
        Teleport,
        PromptTeleport,
    }

    public Area[] areas;
    public float fadeTime = 1f;
    public float fadedOutTime = 0.5f;
    /// <summary>
    /// Stays true for the whole teleport coroutine; Teleport refuses a second request while it is
    /// set.
    /// </summary>
    private bool isTeleporting;
    /// <summary>
    /// Cleared by the completion callback of UpdateAndLoadGroups; the coroutine polls it each
    /// frame.
    /// </summary>
    private bool waitingForSceneLoading;

    /// <summary>
    /// Filled by SavePlayerPos and applied by ResetPlayerPos. Without a prior save, the restore
    /// uses a null parent, a zero position and the identity rotation.
    /// </summary>
    private Transform playerSavedParent;
    private Vector3 playerSavedPosition = Vector3.zero;
    private Quaternion playerSavedRotation = Quaternion.identity;
    private bool playerIsEmptyState;
    private bool playerIsSitting;

    private Vector3 cameraSavedPosition = Vector3.zero;
    private Quaternion cameraSavedRotation = Quaternion.identity;

    /// <summary>
    /// Static, so the current action area is shared by all Map instances. The setter re-evaluates
    /// touch permission on every change.
    /// </summary>
    private static PlayerActionArea currentArea = null;
    private static Area lastArea = null;
    private static LeaveType lastAreaLeave = LeaveType.Nothing;
    private static bool lastAreaDone = false;

    public bool IsTeleporting { get { return isTeleporting; } }
    public bool IsBusy { get { return (currentArea != null && currentArea.IsBusy) || IsTeleporting; } }
    /// <summary>
    /// True when no action area is active, or when the active one carries the start area's fixed
    /// ID.
    /// </summary>
    public bool IsAtStart { get { return currentArea == null || currentArea.areaID.ID == "com.solvovex.storytime-start"; } }

    public static PlayerActionArea CurrentArea
    {
        set
        {
            currentArea = value;
            TouchHelper.ReEvaluateAllowTouch();
        }
        get
        {
            return currentArea;
        }
    }
    public static Area LastArea { get { return lastArea; } }
    public static LeaveType LastAreaLeave
    {
        set { lastAreaLeave = value; }
        get { return lastAreaLeave; }
    }
    public static bool LastAreaDone { get { return lastAreaDone; } }

    public void SetLastArea(PlayerActionArea area, LeaveType leaveType, bool areaDone)
    {
        // The leave type and done flag are stored even when area is null; only lastArea is cleared
        // then.
        lastAreaLeave = leaveType;
        lastAreaDone = areaDone;

        if (area != null)
        {
            lastArea = GetAreaByActionArea(area);
        }
        else
        {
            lastArea = null;
            Debug.LogWarning("Unable to set last area. Passed in null reference.");
        }
    }

    public Area GetAreaByID(string areaID)
    {
        // Linear search that returns the first match, so a duplicate ID after the first is never
        // found. A miss logs a warning and returns null.
        for (int i = 0; i < areas.Length; i++)
        {
            if (areas[i].areaID == areaID)
            {
                return areas[i];
            }
        }

        Debug.LogWarning("Unable to find map area with ID: " + areaID);
        return null;
    }

    public Area GetAreaByKey(string areaKey)
    {
        for (int i = 0; i < areas.Length; i++)
        {
            if (areas[i].areaKey == areaKey)
            {
                return areas[i];
            }
        }

        Debug.LogWarning("Unable to find map area with key: " + areaKey);
        return null;
    }

    public Area GetAreaByName(string areaName)
    {
        for (int i = 0; i < areas.Length; i++)
        {
            if (string.Equals(areas[i].areaName, areaName))
            {
                return areas[i];
            }
        }

        Debug.LogWarning("Unable to find map area with name: " + areaName);
        return null;
    }

    /// <summary>
    /// Tries the action area's ID first and falls back to matching its GameObject name against
    /// areaName. When both fail, the ID lookup, the name lookup and this method each log a warning.
    /// </summary>
    public Area GetAreaByActionArea(PlayerActionArea actionArea)
    {
        Area area = null;
        if (!string.IsNullOrEmpty(actionArea.areaID.ID))
        {
            area = GetAreaByID(actionArea.areaID.ID);
        }

        if (area == null)
        {
            area = GetAreaByName(actionArea.name);

        }
        if(area == null)
        {
            Debug.LogWarning("Unable to find area by action area.");
        }

        return area;
    }

    public int GetIndexOfArea(Area area)
    {
        if (area == null)
            return -1;

        // Matches by reference, so an equal-looking Area that is not in the array yields -1.
        for (int i = 0; i < areas.Length; i++)
        {
            if (areas[i] == area)
            {
                return i;
            }
        }

        return -1;
    }

    public Area GetCurrentPlayerArea()
    {
        if (CurrentArea == null)
            return null;
        // An action area with an empty ID counts as no map area, so the search is not run for it.
        if (CurrentArea.areaID.Empty)
            return null;

        return GetAreaByID(CurrentArea.areaID.ID);
    }

    public bool CanSeeOnMapID(string areaID)
    {
        Area area = GetAreaByID(areaID);
        if (area != null)
        {
            return CanSeeOnMap(area);
        }

        return false;
    }

    public bool CanSeeOnMapKey(string areaKey)
    {
        Area area = GetAreaByKey(areaKey);
        if (area != null)
        {
            return CanSeeOnMap(area);
        }

        return false;
    }

    public bool CanSeeOnMap(Area area)
    {
        return area.IsUnlocked || area.IsPreviousUnlocked(this);
    }

    public bool CanTeleportToID(string areaID)
    {
        Area area = GetAreaByID(areaID);
        if (area != null)
        {
            return CanTeleportTo(area);
        }

        return false;
    }

    public bool CanTeleportToKey(string areaKey)
    {
        Area area = GetAreaByKey(areaKey);
        if (area != null)
        {
            return CanTeleportTo(area);
        }

        return false;
    }

    public bool CanTeleportTo(Area area)
    {
        // Uses the same visibility test as CanSeeOnMap and also requires ownership. For example,
        // an area whose required area is unlocked but which is not purchased is visible but
        // returns false.
        return (area.IsUnlocked || area.IsPreviousUnlocked(this)) && area.IsOwned;
    }

    public bool TeleportID(string areaID, bool forced = false, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
    {
        Area area = GetAreaByID(areaID);
        if (area != null)
        {
            return Teleport(area, forced, nextArea, resetAreas, finishCallback);
        }

        return false;
    }

    public bool TeleportKey(string areaKey, bool force = false, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
    {
        Area area = GetAreaByKey(areaKey);
        if (area != null)
        {
            return Teleport(area, force, nextArea, resetAreas, finishCallback);
        }

        return false;
    }

    public bool Teleport(Area area, bool force = false, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
    {
        if (isTeleporting)
        {
            Debug.LogWarning("We are already teleporting!");
            return false;
        }

        // force skips only the unlock and ownership test; the teleport-in-progress check above and
        // the busy and character checks in TeleportNoCheck still apply.
        if (CanTeleportTo(area) || force)
        {
            return TeleportNoCheck(area, nextArea, resetAreas, finishCallback);
        }
        else
        {
            Debug.LogWarning("Failed to teleport to: " + area.areaID);
        }

        return false;
    }

    public bool TeleportNoCheck(Area area, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
    {
        if (area != null)
        {
            PlayerManager pMgr = GlobalFarmManagers.instance.playerManager;
            PlayerManager.SpawnedCharacterInfo currentChar = pMgr.GetCurrentActiveCharacter();
            if (currentChar != null)
            {
                // A true result only means the coroutine started. finishCallback later gets the
                // area actually entered, which may be the fallback current area or its next area.
                if (CurrentArea == null || !CurrentArea.IsBusy)
                {
                    Transform playerTransform = currentChar.characterObject.transform;
                    StartCoroutine(TeleportPlayerRoutine(playerTransform, area, nextArea, resetAreas, finishCallback));
                    return true;
                }
                else
                {
                    Debug.LogWarning("The player is currently busy to teleport!");
                }
            }
            else
            {
                Debug.LogWarning("There is no player set to teleport!");
            }
        }
        else
        {
            Debug.LogWarning("Trying to teleport to null area.");
        }

        return false;
    }

    private IEnumerator TeleportPlayerRoutine(Transform playerTransform, Area area, bool nextArea, bool resetAreas, Action<PlayerActionArea> finishCallback)
    {
        isTeleporting = true;

        // FadeOut is retried each frame until it accepts the request; the next loop then waits
        // until the screen is fully faded.
        while (!ScreenFade.FadeOut(fadeTime))
        {
            yield return null;
        }

        while (!ScreenFade.IsFaded)
        {
            yield return null;
        }

        // The player is unparented before leaving so it does not stay attached to the old area's
        // objects.
        playerTransform.parent = null;

        // This local shadows the static field. It is captured before LeaveArea so it can serve as
        // the source for safe teleporting and as the fallback target.
        PlayerActionArea currentArea = CurrentArea;
        if (currentArea != null)
        {
            currentArea.LeaveArea(false, resetAreas);
        }

        FarmPlayer farmPlayer = playerTransform.GetComponent<FarmPlayer>();
        // The player is forced into idle with sitting and flying stopped, so no state from the old
        // area carries over.
        farmPlayer.stateMachine.SetNewState(new FarmPlayerIdle(null));
        farmPlayer.animationController.StopSitting();
        farmPlayer.animationController.StopFlying();
        farmPlayer.animationController.Idle();

        PlayerActionArea teleportArea = area.teleportArea;
        // A null teleportArea means the target's action area is not present in the loaded scenes
        // yet.
        if (teleportArea == null)
        {
            RuntimeSceneManager runtimeSceneMgr = FindObjectOfType<RuntimeSceneManager>();
            if (runtimeSceneMgr != null)
            {
                List<string> required = new List<string>();
                // For safe teleports, the current area's scene group is also listed as required,
                // so the loader is given both the source and target groups.
                if (area.safeTeleporting && currentArea != null)
                {
                    Area fromArea = GetAreaByActionArea(currentArea);
                    if (fromArea != null)
                    {
                        AreaManager.AreaInfo fromAreaInfo = AreaManager.GetAreaInfo(fromArea.areaName);
                        if (fromAreaInfo != null)
                        {
                            string fromGroupName = fromAreaInfo.sceneGroup;
                            if (!required.Contains(fromGroupName))
                            {
                                required.Add(fromGroupName);
                            }
                        }
                    }
                }

                AreaManager.AreaInfo areaInfo = AreaManager.GetAreaInfo(area.areaName);
                if (areaInfo != null)
                {
                    string loadGroupName = areaInfo.sceneGroup;
                    if (string.IsNullOrEmpty(loadGroupName) == false)
                    {
                        if (!required.Contains(loadGroupName))
                        {
                            required.Add(loadGroupName);
                        }

                        Debug.Log("[Map] Loading group [" + loadGroupName + "] for teleportation.", this);

                        waitingForSceneLoading = true;
                        runtimeSceneMgr.UpdateAndLoadGroups(() =>
                        {
                            waitingForSceneLoading = false;
                        }, required);

                        // The coroutine waits first for the loader callback, then frame by frame
                        // until the loaded scene assigns the target's teleportArea.
                        while (waitingForSceneLoading)
                        {
                            yield return null;
                        }

                        while (area.teleportArea == null)
                        {
                            yield return null; // Wait until the action area has loaded in.
                        }
                    }
                }

                // Reached when the target has no area info or no scene group name; the teleport
                // then falls back to the area being left.
                if (area.teleportArea == null)
                {
                    Debug.LogError("Unable to teleport, the new loaded groups did not contain the area that we needed!");
                    teleportArea = currentArea;
                }
                else
                {
                    yield return null; // Give some time for the new area to initialize first before teleporting there!
                    teleportArea = area.teleportArea;

                    Debug.Log("[Map] Finished loading group, resuming teleportation!");
                }
            }
            else
            {
                Debug.LogError("Unable to teleport to not existing area, and no RuntimeSceneManager found.", this);
                teleportArea = currentArea;
            }
        }

        // With no area to fall back to, the teleport ends here and the screen fades back in.
        if (teleportArea == null)
        {
            ScreenFade.FadeIn(fadeTime);
            isTeleporting = false;
            yield break;
        }

        // With nextArea set, the teleport goes one step further along the target's chain when a
        // next area exists.
        if (nextArea && teleportArea.NextArea != null)
        {
            teleportArea = teleportArea.NextArea;
        }

        if (finishCallback != null)
        {
            // The callback runs before the areas are reset and before the target is entered.
            finishCallback(teleportArea);
        }

        if (resetAreas)
        {
            StoryActionArea.ResetAllAreas();
        }

        teleportArea.EnterArea(true);

        // A transition area before the target places the player at the last point of its path;
        // otherwise a transition area after it places the player at its first point. For example,
        // a previous transition whose path has 5 points uses path[4].
        if (teleportArea.PreviousArea != null || teleportArea.NextArea != null)
        {
            PlayerTransitionArea transitionArea = null;
            bool movingToNext = true;
            
            if (teleportArea.PreviousArea != null)
            {
                transitionArea = teleportArea.PreviousArea as PlayerTransitionArea;
            }

            if (teleportArea.NextArea != null && transitionArea == null)
            {
                transitionArea = teleportArea.NextArea as PlayerTransitionArea;
                movingToNext = false;
            }

            if (transitionArea != null)
            {
                Track track = transitionArea.TransitionAreaPath;
                if (track != null)
                {
                    Transform point = track.path[movingToNext ? track.path.Length - 1 : 0];

                    playerTransform.parent = null;
                    playerTransform.position = point.position;
                    playerTransform.rotation = point.rotation;
                }
            }
        }

        // The screen stays black for fadedOutTime seconds after placement before fading back in.
        yield return new WaitForSeconds(fadedOutTime);

        ScreenFade.FadeIn(fadeTime);
        isTeleporting = false;
    }

    /// <summary>
    /// Records the parent and local pose, plus whether the player was in the empty state and
    /// sitting. ResetPlayerPos restores these later.
    /// </summary>
    public void SavePlayerPos()
    {
        PlayerManager pMgr = GlobalFarmManagers.instance.playerManager;
        if (pMgr != null)
        {
            PlayerManager.SpawnedCharacterInfo currentChar = pMgr.GetCurrentActiveCharacter();
            if (currentChar != null)
            {
                Transform playerTransform = currentChar.characterObject.transform;
                playerSavedParent = playerTransform.parent;
                playerSavedPosition = playerTransform.localPosition;
                playerSavedRotation = playerTransform.localRotation;

                FarmPlayer farmPlayer = playerTransform.GetComponent<FarmPlayer>();
                playerIsEmptyState = farmPlayer.stateMachine.state is FarmPlayerEmpty;
                playerIsSitting = farmPlayer.animationController.sitting;
            }
        }
    }

    public void ResetPlayerPos()
    {
        PlayerManager pMgr = GlobalFarmManagers.instance.playerManager;
        if (pMgr != null)
        {
            PlayerManager.SpawnedCharacterInfo currentChar = pMgr.GetCurrentActiveCharacter();
            if (currentChar != null)
            {
                Transform playerTransform = currentChar.characterObject.transform;
                FarmPlayer farmPlayer = playerTransform.GetComponent<FarmPlayer>();

                // Only the empty state and sitting are put back; in any other case the current
                // state and animation are left as they are.
                if (playerIsEmptyState)
                {
                    farmPlayer.stateMachine.SetNewState(new FarmPlayerEmpty());
                }

                if (playerIsSitting)
                {
                    farmPlayer.animationController.Sit();
                }

                // The parent is restored before the local values, so those values are read
                // relative to the saved parent.
                playerTransform.parent = playerSavedParent;
                playerTransform.localPosition = playerSavedPosition;
                playerTransform.localRotation = playerSavedRotation;
            }
        }
    }

    public void SaveCameraPos()
    {
        FarmCamera farmCam = GlobalFarmManagers.instance.farmCamera;
        if (farmCam != null)
        {
            cameraSavedPosition = farmCam.transform.position;
            cameraSavedRotation = farmCam.transform.rotation;
        }
    }

    public void ResetCameraPos()
    {
        FarmCamera farmCam = GlobalFarmManagers.instance.farmCamera;
        if (farmCam != null)
        {
            farmCam.transform.position = cameraSavedPosition;
            farmCam.transform.rotation = cameraSavedRotation;
            // World position and rotation are restored directly, and the smoothing parameters are
            // then reset after the jump.
            farmCam.ResetSmoothingParameters();
        }
    }
}
