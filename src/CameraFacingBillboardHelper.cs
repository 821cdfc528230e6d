using UnityEngine;

public class CameraFacingBillboardHelper : MonoBehaviour
{
	public CameraFacingBillboard cameraBillboard;

	void OnWillRenderObject()
	{
		if (cameraBillboard != null)
			cameraBillboard.OnWillRenderObject();
	}
}
