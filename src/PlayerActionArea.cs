/*
 * Runs the areas the player moves through, which are linked in a chain by NextArea and
 * PreviousArea; the static Map.CurrentArea holds the active one. EnterArea drops the player
 * straight into an area and LeaveArea takes it out of the chain. EnterNextArea and
 * EnterPreviousArea step along the chain: they run the current area's OnExitArea coroutine to the
 * end, then hand control to the neighbour's OnEnterArea. Each change also loads or unloads the
 * neighbours through PrepareArea and UnloadArea, sets or clears the camera override, moves the NFC
 * toy listeners, updates the scene groups that RuntimeSceneManager must keep, records the last
 * area on the map and sends analytics events. IsExiting is true while an exit coroutine runs and
 * stops a second step from starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using UnityEngine;
using Toys;

public abstract class PlayerActionArea : MonoBehaviour
{
    /// <summary>
    /// Analytics category for every Teleport and Enter event this class sends.
    /// </summary>
    public const string AnalyticsActionAreaId = "ActionArea";
    
    // Keys to lock/unlock events
    public ActionAreaID areaID;
    /// <summary>
    /// Neighbours in the chain; null ends the chain in that direction, and a step toward a null
    /// neighbour does nothing.
    /// </summary>
    public PlayerActionArea NextArea;
    public PlayerActionArea PreviousArea;
    /// <summary>
    /// When true, entering applies cameraSettings to the farm camera; when false, entering clears
    /// any override by passing null.
    /// </summary>
    public bool overrideCameraSettings = false;
    public FarmCamera.CameraConfiguration cameraSettings = new FarmCamera.CameraConfiguration();
    public bool allowPlayerInteraction = true;
    //Default this to true for when the area is done, it should be usable.
    public bool defaultInteraction = true;
    
    // Nfc Things
    [System.Serializable]
    public class NFCInteractables
    {
        /// <summary>
        /// When listeners are added, each of these objects gets nfcDisk written into its
        /// inputToyType.
        /// </summary>
        public InteractibleObject[] interactables;
        public ToyType nfcDisk;
    }    
	/// <summary>
	/// Read by AddNfcListener and RemoveNfcListener each time this area becomes current or stops
	/// being current.
	/// </summary>
	public List<NFCInteractables> nfcInteractables = new List<NFCInteractables>();

    [System.Serializable]
    public class NFCNemieSpawn 
    {
      public NemieSpecialInteraction[] nemie;
      public ToyType nfcDisk;
      
    }
    


    /// <summary>
    /// Inspector flag; AlwaysAllowTouch is also true whenever
    /// AllowTouchOverride.ShouldOverrideTouch says so.
    /// </summary>
    [SerializeField]
    private bool alwaysAllowTouch = false;
    /// <summary>
    /// Set by subclasses; IsBusy also reports true while an exit coroutine runs.
    /// </summary>
    protected bool isBusy = false;
    /// <summary>
    /// Set by CancelLeaveArea. EnterNextAreaRoutine reads it after OnExitArea finishes; it clears
    /// the flag and stops without moving to the next area.
    /// </summary>
    private bool cancelLeaveArea = false;
    
    public bool AlwaysAllowTouch
    {
        get { return alwaysAllowTouch || AllowTouchOverride.ShouldOverrideTouch(); }
    }

    /// <summary>
    /// True only while EnterNextAreaRoutine or EnterPreviousAreaRoutine waits for OnExitArea;
    /// EnterArea and LeaveArea set it back to false.
    /// </summary>
    public bool IsExiting { get; private set; }

    public bool IsBusy
    {
        get { return isBusy || IsExiting; }
    }

    public virtual bool IsMajor
    {
        get { return false; }
    }
    
    /// <summary>
    /// fromPrevious is true when the player arrives going forward (EnterArea or a next step) and
    /// false when stepping back; EnterArea always passes false for fastForward.
    /// </summary>
    protected abstract void OnEnterArea(bool fromPrevious, bool fastForward);
    /// <summary>
    /// The step routines wait for this coroutine before they change Map.CurrentArea, so everything
    /// it yields runs while IsExiting is true.
    /// </summary>
    protected abstract IEnumerator OnExitArea(bool toNext);
    /// <summary>
    /// Called by LeaveArea. By default it starts OnExitArea without waiting for it and ignores
    /// reset.
    /// </summary>
    protected virtual void OnForceLeaveArea(bool toNext, bool reset)
    {
        StartCoroutine(OnExitArea(toNext));
    }

    

    /// <summary>
    /// Called on the area ahead (and on the area behind after a teleport) so it can load before the
    /// player enters it; does nothing by default.
    /// </summary>
    public virtual void PrepareArea()
    {
    }

    /// <summary>
    /// Unloads the area.
    /// </summary>
    public virtual void UnloadArea()
    {
    }
    /// <summary>
    /// Puts the player straight into this area without running another area's exit. A teleport with
    /// a non-empty key sends a Teleport event. Otherwise an Enter event is sent, unless the key is
    /// empty or "start".
    /// </summary>
    public virtual void EnterArea(bool teleported)
    {
        // Only a warning: the old current area is replaced without being left, so its listeners
        // and groups stay as they were.
        if(Map.CurrentArea != null)
        {
            Debug.LogWarning("PlayerActionArea.EnterArea should only be used when the player is not in an area already!");
        }

        Debug.Log("Entering action area: " +  gameObject.name);

        // Made current before OnEnterArea, so the subclass entry code already sees itself as
        // Map.CurrentArea.
        Map.CurrentArea = this;
        IsExiting = false;
        
        UpdateRequiredGroups(true);

        // special-case handling for paygate - override camera
        if (overrideCameraSettings)
        {
            var farmCamera = GlobalFarmManagers.instance.farmCamera;
            if(farmCamera != null)
            {
                farmCamera.OverrideSettings(cameraSettings);   
            }
        }
        else
        {
            var farmCamera = GlobalFarmManagers.instance.farmCamera;
            if(farmCamera != null)
            {
                farmCamera.OverrideSettings(null);   
            }
        }
        
        AddNfcListener();
        
        if (teleported && !string.IsNullOrEmpty(areaID.key))
        {
            AnalyticsEventData data = AnalyticsAPI.GetEvent();
            data.Add("event", "Teleport");
            data.Add("key", areaID.key);

            AnalyticsAPI.SendEvent(AnalyticsActionAreaId, data);
        }
        else if(!string.IsNullOrEmpty(areaID.key) && areaID.key != "start")
        {
            AnalyticsEventData data = AnalyticsAPI.GetEvent();
            data.Add("event", "Enter");
            data.Add("key", areaID.key);

            AnalyticsAPI.SendEvent(AnalyticsActionAreaId, data);
        }

        if (teleported && PreviousArea != null)
        {
            // We just teleported in, so the previous area has to be prepared as well
            PreviousArea.PrepareArea();
        }

        // Enter should begin the loading of the next area!
        OnEnterArea(true, false);

        WarnAboutTouch();
        
        if (NextArea != null)
        {
            NextArea.PrepareArea();
        }
    }
    
    /// <summary>
    /// Takes the player out of the chain without entering a neighbour; it returns early unless this
    /// area is Map.CurrentArea. The map stores where to resume, with LeaveType.Teleport.
    /// </summary>
    public void LeaveArea(bool toNext = true, bool reset = true)
    {
        if(Map.CurrentArea == null)
        {
            Debug.LogWarning("PlayerActionArea.LeaveArea can only be used once the player is in an area.");
            return;
        }

        if(Map.CurrentArea != this)
        {
            Debug.LogWarning("PlayerActionArea.LeaveArea can only be used on the current area.");
            return;
        }
        
        bool isAreaDone = false;
        if(this is StoryActionArea)
        {
            
            isAreaDone = (this as StoryActionArea).AreaDone;
        }

        Debug.Log("Leaving action area: " +  gameObject.name); 

        // Reset current area.
        Map.CurrentArea = null;
        
        // A StoryActionArea whose AreaDone is true and that has a NextArea stores NextArea; an
        // unfinished story area, or any other kind of area, stores itself.
        PlayerActionArea next = (isAreaDone && NextArea != null ? NextArea : this);
        GlobalFarmManagers.instance.map.SetLastArea(next, Map.LeaveType.Teleport, isAreaDone);

        IsExiting = false;
        
        // Runs after Map.CurrentArea has been cleared, so subclass exit code sees no current area.
        OnForceLeaveArea(toNext, reset); 
        
        AreaControlsGUIController.instance.resetButtonAvailable = false;
        
		// special-case handling for paygate - reset camera
		var farmCamera = GlobalFarmManagers.instance.farmCamera;
		if(farmCamera != null)
		{
			farmCamera.OverrideSettings(null);   
		}
        
        // A paygate keeps the area just before it loaded and unloads the one two steps back; any
        // other area unloads the area just before it.
        if (PreviousArea != null)
        {
            if (this is PaygateActionArea)
            {
                if (PreviousArea.PreviousArea != null)
                {
                    PreviousArea.PreviousArea.UnloadArea();
                }
            }
            else
            {
                PreviousArea.UnloadArea();
            }
        }
        
        RemoveNfcListener();
        
        // Clears every required scene group, not only this area's, unlike
        // UpdateRequiredGroups(false).
        ClearRequiredGroups();
    }

    /// <summary>
    /// Walks forward from NextArea until it meets a story area with a non-empty areaID or a
    /// paygate. A paygate counts as done and allows the move. A story marker allows it only if
    /// actionAreaDB reports its ID unlocked. With no marker, or with no database, the move is
    /// allowed, and a paygate can always move on. Example: a plain area followed by a locked story
    /// area logs an error and the player stays.
    /// </summary>
    public virtual void EnterNextArea(bool fastForward=false)
    {
        if(NextArea != null && !IsExiting)
        {
            bool unlocked = true;
            bool isAreaDone = false;
            bool isPaygate = ((this as PaygateActionArea) != null);

            ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
            if(actionAreaDB != null)
            {
                PlayerActionArea markerArea = null;
                for(PlayerActionArea nextAreaCheck = NextArea;
                    markerArea == null && nextAreaCheck != null; nextAreaCheck = nextAreaCheck.NextArea)
                {
                    StoryActionArea nextStoryArea = nextAreaCheck as StoryActionArea;
                    PaygateActionArea nextPaygateArea = nextAreaCheck as PaygateActionArea;

                    if(nextStoryArea != null && !nextStoryArea.areaID.Empty)
                    {
                        markerArea = nextAreaCheck;
                        break;
                    }
                    else if(nextPaygateArea != null)
                    {
                        markerArea = nextAreaCheck;
                        isAreaDone = true;
                        break;
                    }
                }

                if(isAreaDone)
                {
                    unlocked = true;
                }
                else if(markerArea != null && markerArea.areaID != null && !markerArea.areaID.Empty)
                {
                    unlocked = actionAreaDB.IsAreaUnlocked(markerArea.areaID.ID);
                }
            }

            if(unlocked || isAreaDone || isPaygate)
            {
                StartCoroutine(EnterNextAreaRoutine(fastForward));
            }
            else 
            {
                Debug.LogError("Next area is locked");
            }
        }
    }

    /// <summary>
    /// Stepping back checks no locks; it is blocked only by a missing PreviousArea or an exit that
    /// is already running.
    /// </summary>
    public void EnterPreviousArea(bool fastForward=false)
    {
        if(PreviousArea != null && !IsExiting)
        {
            StartCoroutine(EnterPreviousAreaRoutine(fastForward));
        }
    }

    /// <summary>
    /// Runs OnExitArea(true) to the end in the same frame by stepping the enumerator directly; it
    /// ignores what is yielded, including waits. The counter stops after about 10001 steps so an
    /// endless exit cannot freeze the frame. It does not change IsExiting or Map.CurrentArea.
    /// </summary>
    protected void ProcessExitArea()
    {
        IEnumerator exitIt = OnExitArea(true);
        int i = 10000;
        while(exitIt.MoveNext() && i>=0)
        {
            i--;
        }
    }
    
    /// <summary>
    /// Only EnterNextAreaRoutine reads this flag, after its exit coroutine has finished.
    /// </summary>
    protected void CancelLeaveArea()
    {
        cancelLeaveArea = true;
    }

    public void VerifyKeys()
    {

    }
    
    /// <summary>
    /// Searches every active PlayerActionArea in the loaded scenes and returns the first one found
    /// whose areaID.ID equals id, or null if none does.
    /// </summary>
    public static PlayerActionArea FindActionArea(string id)
    {
        PlayerActionArea[] areas = FindObjectsOfType<PlayerActionArea>();
        for (int i = 0; i < areas.Length; i++)
        {
            if (areas[i].areaID.ID == id)
            {
                return areas[i];
            }
        }
        return null;
    }
    
    // ================ Private/helpers ================ //
    
    protected void AddNfcListener()
    {
        // Registers every non-null interactable with the NFC action button and sets it to its
        // group's toy type. If there is no action button, nothing is registered. An object listed
        // in two groups keeps the toy type of the last group.
        var gmgrs = GlobalFarmManagers.instance;
        var buttonNfc  = gmgrs.actionButtonNFC;
        if (buttonNfc != null)
        {
            foreach (NFCInteractables nfcInfo in nfcInteractables)
            {
                foreach(InteractibleObject obj in nfcInfo.interactables)
                {
                    if (obj != null)
                    {
                        obj.inputToyType = nfcInfo.nfcDisk;
                        buttonNfc.AddListener(obj.gameObject, false);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Undoes AddNfcListener for the same objects; the toy types stamped on them stay in place.
    /// </summary>
    protected void RemoveNfcListener()
    {
        var globalManagers = GlobalFarmManagers.instance;
        var buttonNfc  = globalManagers.actionButtonNFC;
        if (buttonNfc != null)
        {
            foreach (NFCInteractables nfcInfo in nfcInteractables)
            {
                foreach(InteractibleObject obj in nfcInfo.interactables)
                {
                    if (obj != null)
                    {
                        buttonNfc.RemoveListener(obj.gameObject);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Looks up this area's scene groups through AreaManager. Entering requires its own group and
    /// the next area's group; leaving releases its own group and the previous area's group. Without
    /// a RuntimeSceneManager or area info, it does nothing.
    /// </summary>
    protected void UpdateRequiredGroups(bool enter)
    {
        var runtimeSceneManager = FindObjectOfType<RuntimeSceneManager>();
        if(runtimeSceneManager != null)
        {
            AreaManager.AreaInfo info = AreaManager.GetAreaInfo(this);

            if(info != null)
            {
                if (enter)
                {
                    runtimeSceneManager.AddRequiredGroup(info.sceneGroup);
                    runtimeSceneManager.AddRequiredGroup(info.nextSceneGroup);
                }
                else
                {
                    runtimeSceneManager.RemoveRequiredGroup(info.sceneGroup);
                    runtimeSceneManager.RemoveRequiredGroup(info.previousSceneGroup);
                }
            }
        }
    }

    protected void ClearRequiredGroups()
    {
        RuntimeSceneManager runtimeSceneManager = FindObjectOfType<RuntimeSceneManager>();
        if(runtimeSceneManager != null)
        {
            runtimeSceneManager.ClearRequiredGroups();
        }
    }

    /// <summary>
    /// Asks the device input warning to check the input state again after each entry.
    /// </summary>
    private void WarnAboutTouch()
    {
        DeviceInputWarning deviceWarn = FarmGUIController.instance.deviceInputWarning;
        if(deviceWarn != null)
        {
            deviceWarn.UpdateDeviceState();
        }
    }

	/// <summary>
	/// Moves forward: waits for this area's exit, then sets the camera for NextArea, records this
	/// area as left, hands listeners and scene groups to NextArea, enters it, loads the area after
	/// it, unloads behind, and sends the analytics event.
	/// </summary>
	private IEnumerator EnterNextAreaRoutine(bool fastForward)
    {
        // While this is true, EnterNextArea and EnterPreviousArea will not start a second routine.
        IsExiting = true;
        yield return StartCoroutine(OnExitArea(true));
        IsExiting = false;
        
        if(cancelLeaveArea)
        {
            cancelLeaveArea = false;
            yield break;
        }

        Debug.Log("Entering action area: " +  NextArea.gameObject.name);

        AreaControlsGUIController.instance.resetButtonAvailable = false;
        
        if (NextArea.overrideCameraSettings)
        {
            var farmCamera = GlobalFarmManagers.instance.farmCamera;
            if(farmCamera != null)
            {
                farmCamera.OverrideSettings(NextArea.cameraSettings);   
            }
        }
        else
        {
            var farmCamera = GlobalFarmManagers.instance.farmCamera;
            if(farmCamera != null)
            {
                farmCamera.OverrideSettings(null);   
            }
        }
        
        //Save the last area before it is set to null
        bool isAreaDone = false;
        if(this is StoryActionArea)
        {
            isAreaDone = (this as StoryActionArea).AreaDone;
        }
        // Records the area being left, with MoveNext, before Map.CurrentArea points to NextArea.
        GlobalFarmManagers.instance.map.SetLastArea(this, Map.LeaveType.MoveNext, isAreaDone);

        // This area's groups are released before NextArea adds its own group and the group of the
        // area after it.
        UpdateRequiredGroups(false);
        RemoveNfcListener();
        
        // Switched before NextArea.OnEnterArea, so the entered area sees itself as current.
        Map.CurrentArea = NextArea;
        NextArea.AddNfcListener();
        NextArea.OnEnterArea(true, fastForward);
        NextArea.WarnAboutTouch();
        
        NextArea.UpdateRequiredGroups(true);

        // Start up the next area
        if (NextArea.NextArea != null)
        {
            NextArea.NextArea.PrepareArea();
        }

        // Same unloading rule as LeaveArea: a paygate unloads two steps back, any other area one
        // step back.
        if (PreviousArea != null)
        {
            if (this is PaygateActionArea)
            {
                if (PreviousArea.PreviousArea != null)
                {
                    PreviousArea.PreviousArea.UnloadArea();
                }
            }
            else
            {
                PreviousArea.UnloadArea();
            }
        }
        
        if(!string.IsNullOrEmpty(NextArea.areaID.key))
        {
            AnalyticsEventData data = AnalyticsAPI.GetEvent();
            data.Add("event", "Enter");
            data.Add("key", NextArea.areaID.key);

            AnalyticsAPI.SendEvent(AnalyticsActionAreaId, data);
        }
    }
    
    /// <summary>
    /// Moves back. Unlike the forward step, it does not check the cancel flag, does not touch the
    /// reset button, and does not update required scene groups; it unloads the area ahead instead
    /// of the area behind.
    /// </summary>
    private IEnumerator EnterPreviousAreaRoutine(bool fastForward)
    {
        IsExiting = true;
        yield return StartCoroutine(OnExitArea(false));
        IsExiting = false;
        
        Debug.Log("Entering action area: " +  PreviousArea.gameObject.name);
        
        if (PreviousArea.overrideCameraSettings)
        {
            var farmCamera = GlobalFarmManagers.instance.farmCamera;
            if(farmCamera != null)
            {
                farmCamera.OverrideSettings(PreviousArea.cameraSettings);   
            }
        }
        else
        {
            var farmCamera = GlobalFarmManagers.instance.farmCamera;
            if(farmCamera != null)
            {
                farmCamera.OverrideSettings(null);   
            }
        }
        
        //Save the last area before it is set to null
        bool isAreaDone = false;
        if(this is StoryActionArea)
        {
            isAreaDone = (this as StoryActionArea).AreaDone;
        }
        // Records the area being left, with MovePrevious, before Map.CurrentArea changes.
        GlobalFarmManagers.instance.map.SetLastArea(this, Map.LeaveType.MovePrevious, isAreaDone);
        RemoveNfcListener();
        
        Map.CurrentArea = PreviousArea;
        PreviousArea.AddNfcListener();
        PreviousArea.OnEnterArea(false, fastForward);
        PreviousArea.WarnAboutTouch();
        
        // Start up the previous area
        if (PreviousArea.PreviousArea != null)
        {
            PreviousArea.PreviousArea.PrepareArea();
        }
        
        // After moving back, the area ahead of the one just left is no longer needed and is
        // unloaded.
        if (NextArea != null)
        {
            NextArea.UnloadArea();
        }
        
        if(!string.IsNullOrEmpty(PreviousArea.areaID.key))
        {
            AnalyticsEventData data = AnalyticsAPI.GetEvent();
            data.Add("event", "Enter");
            data.Add("key", PreviousArea.areaID.key);

            AnalyticsAPI.SendEvent(AnalyticsActionAreaId, data);
        }
    }
}	
