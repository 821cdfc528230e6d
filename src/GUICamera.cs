using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Extended version of the Unity camera component that exposes a static GUICamera.Find to find
/// an GUI camera that renders GUI objects on a specific layer. To use the GUICamera component all cameras that
/// renders GUI objects must have this component attached. Only one camera per layer is allowed.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GUICamera : MonoBehaviour
{
	/// <summary>
	/// Maps a layer index to the camera that renders it; the last camera enabled on a layer wins,
	/// and a layer has no entry while no enabled camera renders it.
	/// </summary>
	static Dictionary<int,GUICamera> guiCameras = new Dictionary<int, GUICamera>(); // Dictionary<int,GUICamera>
	/// <summary>
	/// Holds only the cameras switched off by SetState(false), so SetState(true) turns back on
	/// exactly those and leaves cameras that were already off alone.
	/// </summary>
	static List<GUICamera> disabledCameras = new List<GUICamera>();

    public Camera camera { get; private set; }
	
	void Awake() {
		camera = GetComponent<Camera>();
	}
	
	void OnEnable()
	{
		// Registers this camera under every layer set in its culling mask, so one camera can serve
		// several layers.
		LayerMask mask = camera.cullingMask;
		for (int l = 0; l < 32; ++l)
		{
			if ((mask & (1 << l)) != 0)
			{
				if (guiCameras.ContainsKey(l)) {
					Debug.LogWarning("Found two GUI Cameras on layer: " + LayerMask.LayerToName(l), this);
				}
				
				// Overwrites any earlier camera on this layer after the warning, so Find returns
				// the most recently enabled one.
				guiCameras[l] = this;
			}
		}
	}
	
	void OnDisable()
	{
		// Unregisters by layer, not by instance, so if another camera took over a layer this call
		// still removes that other camera's entry.
		LayerMask mask = camera.cullingMask;
		for (int l = 0; l < 32; ++l)
		{
			if ((mask & (1 << l)) != 0)
			{
				GUICamera c;
				if (guiCameras.TryGetValue(l, out c))
				{
					guiCameras.Remove(l);
				}
			}
		}
	}
	
	// Re-enable the cameras that were disabled, or disable all enabled cameras and remember what was disabled.
	public static void SetState(bool enabled) {
        if (enabled) {
            foreach (GUICamera c in disabledCameras)
            {
                c.camera.enabled = true;
            }
            disabledCameras.Clear();
        }
        else {
            // Clean any
            disabledCameras.Clear();
    
            // hax, since clone the collection because as things gets activated/deactivated etc, the itereator gets invalidated...
            var tmp = new GUICamera[guiCameras.Count];
            guiCameras.Values.CopyTo(tmp, 0);
            
            foreach (GUICamera c in tmp) {
                if (c.camera.enabled)
                {
                    c.camera.enabled = false;
                    disabledCameras.Add(c);
                }
            }
        }
	}
	
	public static GUICamera Find(string layerName) {
		// NameToLayer returns -1 for an unknown name, which the range check in Find turns into
		// null.
		return Find(LayerMask.NameToLayer(layerName));
	}
	
	public static GUICamera Find(int layer) {
		
		GUICamera cam;
		// Layers outside 0 to 31 return null instead of reaching the dictionary.
		if (layer >= 0 && layer < 32 && guiCameras.TryGetValue(layer, out cam))
		{
			return cam;
		}

        return null;
	}
}
