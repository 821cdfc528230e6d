using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	public Camera cam;
	public bool reverseDirection;
	public bool ignoreYaxis = true;

	public void OnWillRenderObject()
	{
		if (cam == null && GlobalFarmManagers.instance != null && GlobalFarmManagers.instance.farmCamera != null) {
			cam = GlobalFarmManagers.instance.farmCamera.camera;
		}
		if (cam != null) {
			Vector3 dir = (cam.transform.position - transform.position);
			if (ignoreYaxis)
				dir.y = 0f;
			
			if (reverseDirection)
				dir = -dir;
			
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}
