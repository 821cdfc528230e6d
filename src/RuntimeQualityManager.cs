/// <summary>
/// Holds the device quality lookup and the quality manager for the whole run; it creates itself on
/// first use and survives scene loads.
/// </summary>
public class RuntimeQualityManager : GlobalMonoBehaviour<RuntimeQualityManager>
{
	public QualityManager qualityManager = new QualityManager();
	public DeviceQualityLookup deviceQualityLookup = new DeviceQualityLookup();
}
