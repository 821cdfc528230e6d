/*
 * Shows a readout of the device's hardware details and its quality level on the text mesh on the
 * same object.
 */
using UnityEngine;

[RequireComponent(typeof(BadaTextMesh))]
public class DeviceInfoText : MonoBehaviour
{
    //--------------------------------------------------------------------------
	// fields
	//--------------------------------------------------------------------------
	[SerializeField]
	private DeviceQualityLookup qualityLookup;

	/// <summary>
	/// Taken from the required component in Awake; the text is written once there and not refreshed
	/// later.
	/// </summary>
	private BadaTextMesh textMesh;
	
	//--------------------------------------------------------------------------
	// methods: utility functions
	//--------------------------------------------------------------------------
	
	void Awake()
	{
		textMesh = GetComponent<BadaTextMesh>();
		UpdateInfoText();
	}
	
	private void UpdateInfoText ()
	{
		// get device info
		string deviceName = SystemInfo.deviceModel;
		int coreCount = SystemInfo.processorCount;
		// SystemInfo reports both memory sizes in megabytes.
		int ramSize = SystemInfo.systemMemorySize;
		int vramSize = SystemInfo.graphicsMemorySize;
		int shaderLevel = SystemInfo.graphicsShaderLevel;
		
		// The lookup must be assigned in the inspector; the value is then formatted into the last
		// line of the text.
		DeviceQualityLookup.QualityLevel qualityLevel = qualityLookup.GetQualityLevel();
		
		// update text
		textMesh.text = string.Format(
			"Device:    {0}\n" +
			"Cores:     {1}\n" +
			"RAM:      {2}\n" +
			"VRAM:    {3}\n" +
			"Shader Model:  {4}\n" +
			"Level:      {5}",
			deviceName,
			coreCount,
			ramSize,
			vramSize,
			shaderLevel,
			qualityLevel
		);
	}
}
