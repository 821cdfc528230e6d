/*
 * Chooses which scene groups stay loaded under a cost budget and loads or unloads them additively
 * over several frames. Each group gets a sorting key built from four parts: whether it is
 * required, whether its bounds are in the camera frustum, and its distance rank to the camera and
 * to the player. The sorted list is then walked, and each group is taken with its dependency chain
 * while it fits the remaining budget or is required. Update runs a small state machine: while
 * groupsLoadingUnloading is set it works the unload and load queues, otherwise it serves queued
 * requests one at a time, or with autoLoadScenes reranks every 20 frames. Camera, player and
 * required-group changes are staged in desired fields and copied to current ones only between
 * passes, so a running pass keeps a fixed view of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// An empty menu path keeps this component out of the Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class RuntimeSceneManager : MonoBehaviour
{
    /// <summary>
    /// Describes one scene group: dependencies are other group names resolved through
    /// GetGroupInfoByName, and cost is counted against the budget. The bounds center ranks distance
    /// and the box feeds the frustum test, while lodObject is shown while the group is unloaded and
    /// hidden once its load finishes.
    /// </summary>
    [System.Serializable]
    public class GroupInfo
    {
        public string groupName;
        public string[] dependencies;
        public int cost;
        public Bounds bounds;
        public GameObject lodObject;
    }

    /// <summary>
    /// One loadable scene and its group, plus ranking state rewritten by UpdatePriorityState:
    /// sortingKey orders the scenes and required records whether the group was in the required set
    /// at that ranking.
    /// </summary>
    [System.Serializable]
    public class SceneData : System.IComparable
    {
        public string sceneName;
        public GroupInfo groupInfo;
        public uint sortingKey;
        public bool required;
        /// <summary>
        /// Set to true as soon as a load starts and back to false once the group's SceneGroup
        /// object is destroyed, so it does not mean the load has finished.
        /// </summary>
        public bool loaded;

        /// <summary>
        /// Negates the key comparison so List.Sort puts the highest key first; keys 9 and 5 sort as
        /// 9 then 5. Any non-null object that is not a SceneData throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            SceneData scene = obj as SceneData;
            if (scene != null)
                return -sortingKey.CompareTo(scene.sortingKey);
            else
                throw new System.ArgumentException("Can only compare with other GroupScenes.");
        }
    }

    /// <summary>
    /// One queued call of UpdateAndLoadGroups; Update takes these in order, one per frame when no
    /// pass is running.
    /// </summary>
    public class PriorityRequest
    {
        public CompletedLoading completedCallback = null;
        public List<string> requiredGroups = null;
    }

    /// <summary>
    /// Pairs a started scene load with its scene; operation is null when LoadSceneAsync started
    /// nothing, and such entries are dropped on the next check.
    /// </summary>
    public class LoadOperation
    {
        public AsyncOperation operation = null;
        public SceneData scene;

        public LoadOperation(AsyncOperation operation, SceneData scene)
        {
            this.operation = operation;
            this.scene = scene;
        }
    }

    public delegate void CompletedLoading();

    /// <summary>
    /// Share of the budget taken by the last desired list; 750 used of 1000 gives 0.75, and
    /// required groups can push it above 1.
    /// </summary>
    public float CurrentBudgetRatio
    {
        get { return (float)currentUsedBudget / (float)budget; }
    }

    public List<SceneData> PriorityList
    {
        // Returns the live list, which is cleared and refilled on every ranking.
        get { return sortedScenes; }
    }

    public bool IsLoadingOrUnloading
    {
        get { return groupsLoadingUnloading; }
    }

    [SerializeField] private SceneData[] sceneData;
    /// <summary>
    /// Replaced in Awake by QualityManager.SceneBudget, so the serialized value does not last past
    /// Awake.
    /// </summary>
    [SerializeField] private int budget = 1000;
    /// <summary>
    /// When set, Resources.UnloadUnusedAssets runs after every pass that finishes.
    /// </summary>
    [SerializeField] private bool autoUnloadAssets = false;

    /// <summary>
    /// When set and no request is queued, groups are reranked every 20 frames and loaded or
    /// unloaded without any request.
    /// </summary>
    [SerializeField]
    private bool autoLoadScenes = true;

    /// <summary>
    /// Ranked groups, highest sorting key first; the first sceneData entry is never added.
    /// </summary>
    List<SceneData> sortedScenes = new List<SceneData>();
    /// <summary>
    /// Names of groups chosen to be loaded, dependencies included, rebuilt by UpdateDesiredList.
    /// </summary>
    List<string> desiredGroups = new List<string>();

    /// <summary>
    /// Staged required groups; they reach currentRequiredGroups, which ranking reads, only through
    /// UpdatePriorityStateData.
    /// </summary>
    List<string> desiredRequiredGroups = new List<string>();
    List<string> currentRequiredGroups = new List<string>();

    List<PriorityRequest> priorityRequests = new List<PriorityRequest>();

    /// <summary>
    /// Player and camera follow the same staging: the setters write the desired fields, and ranking
    /// reads the current ones.
    /// </summary>
    GameObject desiredPlayer;
    GameObject currentPlayer;

    Camera desiredCamera;
    Camera currentCamera;

    // The comparer never reports two distances equal, so groups at the same distance both get a rank.
    SortedList<float, string> groupCameraDistances = new SortedList<float, string>(Comparer<float>.Create((a, b) => a < b ? -1 : 1));
    /// <summary>
    /// Rebuilt only while a current player is set; otherwise the ranks from the last ranking with a
    /// player stay in use.
    /// </summary>
    SortedList<float, string> groupPlayerDistances = new SortedList<float, string>(Comparer<float>.Create((a, b) => a < b ? -1 : 1));

    /// <summary>
    /// True from when a pass finds work until its unload queue is empty and no load operation is
    /// tracked; requests and auto ranking wait while it is set.
    /// </summary>
    bool groupsLoadingUnloading = false;

    List<LoadOperation> loadingOperations = new List<LoadOperation>();
    List<SceneData> loadingQueue = new List<SceneData>();
    List<SceneData> unloadingQueue = new List<SceneData>();

    /// <summary>
    /// Set by the setters when a staged value differs from the current one, cleared when
    /// UpdatePriorityStateData copies the staged values over.
    /// </summary>
    bool priorityStateDataChanged = false;

    /// <summary>
    /// Callback of the request whose pass is running; invoked once and then cleared.
    /// </summary>
    CompletedLoading completedLoadingCallback = null;

    int currentUsedBudget = 0;

    /// <summary>
    /// Counts idle auto-load frames only, to pace reranking.
    /// </summary>
    uint frameCounter = 0;

    /// <summary>
    /// Applies the device's quality level when the quality manager and its lookup both exist, then
    /// takes the scene budget from QualityManager.
    /// </summary>
    void Awake()
    {
        RuntimeQualityManager rqMgr = RuntimeQualityManager.instance;
        if (rqMgr != null && rqMgr.qualityManager != null && rqMgr.deviceQualityLookup != null)
        {
            DeviceQualityLookup.QualityLevel qualityLevel = rqMgr.deviceQualityLookup.GetQualityLevel();
            rqMgr.qualityManager.SetDeviceLevel(qualityLevel);
        }
        budget = QualityManager.SceneBudget;
    }

    /// <summary>
    /// The main camera serves as both camera and player. Because SetCamera and SetPlayer only stage
    /// values, this first ranking still runs without a current camera or player; they take effect
    /// at the next UpdatePriorityStateData.
    /// </summary>
    void Start()
    {
        if (sceneData.Length > 0)
        {
            SetCamera(Camera.main);
            SetPlayer(Camera.main.gameObject);
            UpdatePriorityState();
        }
    }
    
    /// <summary>
    /// Returns the group whose bounds center is nearest by squared distance, which orders the same
    /// as true distance. The first sceneData entry and entries without group info are skipped, ties
    /// keep the earlier entry, and null comes back when nothing qualifies.
    /// </summary>
    public string GetGroupClosestToPosition(Vector3 positionInWorld)
    {
        string closestGroup = null;
        float closestDistance = float.MaxValue;
        for (int i = 1; i < sceneData.Length; ++i)
        {
            SceneData data = sceneData[i];
            if (data.groupInfo != null)
            {
                float distanceToGroup = (positionInWorld - data.groupInfo.bounds.center).sqrMagnitude;
                if (closestGroup == null || distanceToGroup < closestDistance)
                {
                    closestGroup = data.groupInfo.groupName;
                    closestDistance = distanceToGroup;
                }
            }
        }
        return closestGroup;
    }

    /// <summary>
    /// Linear scan returning the first group with that name, or null; dependency lookups go through
    /// here, so unknown dependency names are ignored.
    /// </summary>
    public GroupInfo GetGroupInfoByName(string groupName)
    {
        for (int i = 0; i < sceneData.Length; ++i)
        {
            if (sceneData[i].groupInfo != null && sceneData[i].groupInfo.groupName == groupName)
                return sceneData[i].groupInfo;
        }
        return null;
    }

    /// <summary>
    /// Ranks groups by distance order rather than raw distance: player distances 10, 20 and 30 give
    /// list positions 0, 1 and 2, reversed to ranks 3, 2 and 1, so the nearest gets the largest
    /// number. Ends by rebuilding the desired list from the new order.
    /// </summary>
    void UpdatePriorityState()
    {
        sortedScenes.Clear();
        Plane[] cameraFrustumPlanes = null;

        if (currentCamera != null)
        {
            // update distance to camera, and update view frustum.
            groupCameraDistances.Clear();
            for (int i = 1; i < sceneData.Length; ++i)
            {
                GroupInfo groupInfo = sceneData[i].groupInfo;
                float distance = Vector3.Distance(groupInfo.bounds.center, currentCamera.transform.position);
                groupCameraDistances.Add(distance, groupInfo.groupName);
            }
            // Frustum planes are computed only with a camera, so without one every group counts as
            // out of view.
            cameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(currentCamera);
        }

        if (currentPlayer != null)
        {
            // update distance to player.
            groupPlayerDistances.Clear();
            for (int i = 1; i < sceneData.Length; ++i)
            {
                GroupInfo groupInfo = sceneData[i].groupInfo;
                float distance = Vector3.Distance(groupInfo.bounds.center, currentPlayer.transform.position);
                groupPlayerDistances.Add(distance, groupInfo.groupName);
            }
        }

        // calculate priority key and add to list.
        for (int i = 1; i < sceneData.Length; ++i)
        {
            SceneData data = sceneData[i];
            if (data.groupInfo != null)
            {
                // With no camera ever set, the camera list is empty and IndexOfValue returns -1,
                // which as uint is 4294967295; 0 minus that wraps to a rank of 1 for every group.
                uint playerDistIndex = (uint)groupPlayerDistances.IndexOfValue(data.groupInfo.groupName);
                uint cameraDistIndex = (uint)groupCameraDistances.IndexOfValue(data.groupInfo.groupName);

                // closest index = 0.  we want closest prioritized so reverse.
                playerDistIndex = (uint)groupPlayerDistances.Count - playerDistIndex;
                cameraDistIndex = (uint)groupCameraDistances.Count - cameraDistIndex;

                bool inView = false;

                if (cameraFrustumPlanes != null)
                {
                    Bounds bounds = data.groupInfo.bounds;
                    inView = GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, bounds);
                }

                // Required status comes from the current set, not the staged one.
                bool required = currentRequiredGroups != null && currentRequiredGroups.Contains(data.groupInfo.groupName) ? true : false;

                uint key = CalculateGroupImportance(playerDistIndex, cameraDistIndex, inView, required);
                data.sortingKey = key;
                data.required = required;
                sortedScenes.Add(data);
            }
        }

        // List.Sort is not stable, so groups with equal keys can come out in any order.
        sortedScenes.Sort();
        
        UpdateDesiredList();
    }

    /// <summary>
    /// Copies the staged camera, player and required groups only between passes, so a running pass
    /// keeps the inputs it was ranked with.
    /// </summary>
    private void UpdatePriorityStateData()
    {
        if (!groupsLoadingUnloading && priorityStateDataChanged)
        {
            currentPlayer = desiredPlayer;
            currentCamera = desiredCamera;

            currentRequiredGroups.Clear();
            currentRequiredGroups.AddRange(desiredRequiredGroups);

            priorityStateDataChanged = false;
        }
    }

    /// <summary>
    /// Skips empty names, "root" and names already staged; the change applies at the next
    /// UpdatePriorityStateData.
    /// </summary>
    public void AddRequiredGroup(string group)
    {
        if (!string.IsNullOrEmpty(group) && group != "root" && !desiredRequiredGroups.Contains(group))
        {
            desiredRequiredGroups.Add(group);
            priorityStateDataChanged = true;
        }
    }

    public void RemoveRequiredGroup(string group)
    {
        if (!string.IsNullOrEmpty(group) && group != "root" && desiredRequiredGroups.Contains(group))
        {
            desiredRequiredGroups.Remove(group);
            priorityStateDataChanged = true;
        }
    }

    /// <summary>
    /// Setting the current camera back does not clear a change flagged earlier.
    /// </summary>
    public void SetCamera(Camera camera)
    {
        desiredCamera = camera;
        if (desiredCamera != currentCamera)
            priorityStateDataChanged = true;
    }

    public void SetPlayer(GameObject player)
    {
        desiredPlayer = player;
        if (desiredPlayer != currentPlayer)
            priorityStateDataChanged = true;
    }

    /// <summary>
    /// Flags a change only when the current set held groups, compared by count.
    /// </summary>
    public void ClearRequiredGroups()
    {
        desiredRequiredGroups.Clear();
        if (desiredRequiredGroups.Count != currentRequiredGroups.Count)
            priorityStateDataChanged = true;
    }

    /// <summary>
    /// Only queues the request; Update handles it later. The given groups replace the whole
    /// required set, and a null or empty list leaves no group required.
    /// </summary>
    public void UpdateAndLoadGroups(CompletedLoading completedCallback, List<string> requiredGroups = null)
    {
        PriorityRequest request = new PriorityRequest();
        request.completedCallback = completedCallback;
        request.requiredGroups = requiredGroups;
        priorityRequests.Add(request);
    }

    /// <summary>
    /// Compares each scene's loaded flag with desiredGroups; the Contains checks keep a scene from
    /// being queued twice across frames. Unlike ranking, this covers the first sceneData entry too.
    /// </summary>
    void UpdateLoadingQueues()
    {
        for (int i = 0; i < sceneData.Length; ++i)
        {
            SceneData scene = sceneData[i];
            bool bLoaded = scene.loaded;
            bool bShouldBeLoaded = desiredGroups.Contains(scene.groupInfo.groupName);
            if (bShouldBeLoaded && !bLoaded)
            {
                if (!loadingQueue.Contains(scene))
                    loadingQueue.Add(scene);
            }
            else if (!bShouldBeLoaded && bLoaded)
            {
                if (!unloadingQueue.Contains(scene))
                    unloadingQueue.Add(scene);
            }
        }
    }

    /// <summary>
    /// A scene leaves the queue only once its SceneGroup is registered, and then that object is
    /// destroyed; an entry not yet found stays queued for later frames. The lodObject is activated
    /// on every attempt.
    /// </summary>
    void UnloadFromQueue()
    {
        for (int i = 0; i < unloadingQueue.Count; ++i)
        {
            SceneData scene = unloadingQueue[i];
            SceneGroup sceneGroup = GetSceneObjectForGroup(scene.groupInfo.groupName);
            if (sceneGroup != null)
            {
                Destroy(sceneGroup.gameObject);
                unloadingQueue.RemoveAt(i);
                scene.loaded = false;
            }

            if (scene.groupInfo.lodObject != null)
            {
                scene.groupInfo.lodObject.SetActive(true);
            }
        }
    }

    void LoadFromQueue()
    {
        for (int i = 0; i < loadingQueue.Count; ++i)
        {
            SceneData scene = loadingQueue[i];
            if (!scene.loaded)
            {
                // Marked loaded right when the load starts, so the queue check does not queue it
                // again while it is still loading; a scene not in the build starts no load.
                AsyncOperation asyncOp = SceneManager.LoadSceneAsync(scene.sceneName, LoadSceneMode.Additive);
                scene.loaded = asyncOp != null;
                // Added even when asyncOp is null, so UpdateLoadingOperations drops it on its next
                // run.
                loadingOperations.Add(new LoadOperation(asyncOp, scene));
                loadingQueue.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Drops finished, failed or empty entries and hides the group's lodObject once its scene has
    /// loaded.
    /// </summary>
    void UpdateLoadingOperations()
    {
        for (int i = 0; i < loadingOperations.Count; ++i)
        {
            LoadOperation op = loadingOperations[i];

            if (op == null || op.operation == null || op.operation.isDone)
            {
                loadingOperations.RemoveAt(i);

                if (op != null && op.scene != null && op.scene.groupInfo != null && op.scene.groupInfo.lodObject != null)
                {
                    op.scene.groupInfo.lodObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Finds only groups whose SceneGroup.Start has run and that have not been disabled since.
    /// </summary>
    SceneGroup GetSceneObjectForGroup(string groupName)
    {
        return SceneGroup.FindGroup(groupName);
    }

    /// <summary>
    /// Packs priority into one key: bit 31 marks required, bit 30 marks in view, and the low part
    /// is 255 + camera rank + player rank. Each rank is capped at 255, so the low part stays at
    /// most 765 and never reaches the flag bits. A required, out-of-view group with camera rank 3
    /// and player rank 2 gets 0x80000000 + 260 = 0x80000104. The constant 255 is added to every
    /// key, so it does not change the order.
    /// </summary>
    static uint CalculateGroupImportance(uint pdi, uint cdi, bool inView, bool required)
    {
        uint importance = 0;
        bool bRequired = required;
        bool bInView = inView;
        if (pdi > 255)
            pdi = 255;

        if (cdi > 255)
            cdi = 255;
        
        // required high bit, inview first bit, closest to player 255-255 range,  
        // closest to camera used for front to back ordering when things further away can't be loaded        
        importance |= (bRequired == true ? 0x80000000 : 0x00000000);
        importance |= (bInView == true ? 0x40000000u : 0x00000000u);
        importance += 255+cdi;
        importance += pdi;
        return importance;
    }

    /// <summary>
    /// In debug builds PageUp and PageDown change the budget by 30; the new budget is used at the
    /// next ranking.
    /// </summary>
    void Update()
    {
        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                ChangeBudget(30);
            }
            else if (Input.GetKeyDown(KeyCode.PageDown))
            {
                ChangeBudget(-30);
            }
        }

        // we have loading/unloading going on.
        if (groupsLoadingUnloading)
        {
            // Each frame of a pass works the unload queue, starts queued loads, then prunes
            // finished loads.
            UnloadFromQueue();
            LoadFromQueue();

            UpdateLoadingOperations();

            // The pass ends when nothing waits to unload and no load is tracked.
            bool unloadingOperationsDone = unloadingQueue.Count == 0;
            bool loadingOperationsDone = loadingOperations.Count == 0;

            // all operations done, wait for all ops to finish before checking next loading step.
            if (unloadingOperationsDone && loadingOperationsDone)
            {
                groupsLoadingUnloading = false;
                if (completedLoadingCallback != null)
                {
                    // Invoked only after the pass finishes, then cleared so it runs once.
                    completedLoadingCallback.Invoke();
                    completedLoadingCallback = null;
                }

                if (autoUnloadAssets)
                    Resources.UnloadUnusedAssets();
            }
        }
        // check if we have a new request.
        else if (priorityRequests.Count > 0)
        {
            PriorityRequest request = priorityRequests[0];
            priorityRequests.RemoveAt(0);

            // A request replaces the required set: the set is cleared, then filled from the
            // request.
            ClearRequiredGroups();
            if (request.requiredGroups != null && request.requiredGroups.Count > 0)
            {
                // Added as given, without the empty, "root" and duplicate checks of
                // AddRequiredGroup.
                desiredRequiredGroups.AddRange(request.requiredGroups);
                priorityStateDataChanged = true;
            }

            // if priority data changed, set it here, we don't change it during midpass.
            UpdatePriorityStateData();
            UpdatePriorityState();
            
            // Stored before the queues are built, so it either waits for the pass or is invoked
            // below at once.
            completedLoadingCallback = request.completedCallback;

            UpdateLoadingQueues();

            if (loadingQueue.Count > 0 || unloadingQueue.Count > 0)
            {
                groupsLoadingUnloading = true;
            }
            else if (completedLoadingCallback != null)
            {
                // Nothing to load or unload: the request is complete now.
                completedLoadingCallback.Invoke();
                completedLoadingCallback = null;
            }
        }
        else if (autoLoadScenes)
        {
            // Reranks on counter values 0, 20, 40 and so on, but compares the queues against the
            // desired list every idle frame.
            if (frameCounter % 20 == 0)
            {
                UpdatePriorityStateData();
                UpdatePriorityState();
            }
            ++frameCounter;
            UpdateLoadingQueues();
            if (loadingQueue.Count > 0 || unloadingQueue.Count > 0)
                groupsLoadingUnloading = true;
        }
    }

    /// <summary>
    /// Walks the ranked list greedily: a group is taken with every dependency not yet chosen when
    /// that total is strictly below the remaining budget, or whenever it is required. With budget
    /// 1000, a group costing 600 with a 200 dependency adds 800. A next group of 300 is skipped
    /// since 300 is not below 200, yet a later group of 150 still fits.
    /// </summary>
    void UpdateDesiredList()
    {
        desiredGroups.Clear();

        List<string> checkedGroups = new List<string>();
        int newBudget = budget;
        int cost = 0;
        for (int i = 0; i < sortedScenes.Count; ++i)
        {
            checkedGroups.Clear();
            int possibleTotalCost = CalculateTotalCost(sortedScenes[i].groupInfo, desiredGroups, ref checkedGroups);

            int remainingBudget = newBudget - cost;
            if (possibleTotalCost < remainingBudget || sortedScenes[i].required)
            {
                cost += AddDependencyChain(sortedScenes[i].groupInfo, ref desiredGroups);
            }
        }
        
        // Can exceed the budget, since required groups are added whatever they cost.
        currentUsedBudget = cost;
    }

    /// <summary>
    /// Sums the cost of a group and its dependencies that are not already chosen. checkedGroups
    /// stops a dependency shared by two branches from counting twice and ends cycles, and unknown
    /// dependency names add nothing.
    /// </summary>
    private int CalculateTotalCost(GroupInfo info, List<string> groups, ref List<string> checkedGroups, int totalCost = 0)
    {
        int returnCost = totalCost;
        if (!groups.Contains(info.groupName) && !checkedGroups.Contains(info.groupName))
        {
            returnCost += info.cost;
            checkedGroups.Add(info.groupName);
            for (int i = 0; i < info.dependencies.Length; ++i)
            {
                string groupDepName = info.dependencies[i];
                if (!groups.Contains(groupDepName) && !checkedGroups.Contains(groupDepName))
                {
                    GroupInfo childInfo = GetGroupInfoByName(groupDepName);
                    if (childInfo != null)
                    {
                        returnCost = CalculateTotalCost(childInfo, groups, ref checkedGroups, returnCost);
                    }
                }
            }
        }

        return returnCost;
    }

    /// <summary>
    /// Adds the group and its dependency chain to desiredGroups and returns the cost added. The
    /// only caller passes desiredGroups as groups, so the checks and the additions hit the same
    /// list. A group is added before its dependencies are visited, which ends cycles.
    /// </summary>
    private int AddDependencyChain(GroupInfo info, ref List<string> groups, int addedCost = 0)
    {
        int returnCost = addedCost;
        if (!groups.Contains(info.groupName))
        {
            returnCost += info.cost;
            desiredGroups.Add(info.groupName);
            for (int i = 0; i < info.dependencies.Length; ++i)
            {
                string groupDepName = info.dependencies[i];
                if (!groups.Contains(groupDepName))
                {
                    GroupInfo childInfo = GetGroupInfoByName(groupDepName);
                    if (childInfo != null)
                    {
                        returnCost = AddDependencyChain(childInfo, ref groups, returnCost);
                    }
                }
            }
        }
        return returnCost;
    }

    /// <summary>
    /// Mathf.Clamp with the budget as its own maximum only keeps it from going negative: 20 - 30
    /// gives -10, clamped to 0.
    /// </summary>
    void ChangeBudget(int amount)
    {
        budget += amount;
        budget = Mathf.Clamp(budget, 0, budget);
    }
}
