/*
 * On the first down frame it casts a ray from the farm camera through the mouse position, up to
 * 100 units against layerMask, and sends OnGUIHit with the hit object to receiver.
 */
using UnityEngine;

public class GUITapLayer : TapHandler
{
	public GameObject receiver;

	public LayerMask layerMask;

	private bool touchDown;

	public float configuredTapPriority = -1000f;

	public override float tapPriority
	{
		get
		{
			return configuredTapPriority;
		}
	}

	public override bool CheckTaps(ref Collider focusedCollider)
	{
		if (touch.down)
		{
			if (touch.first)
			{
				FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
				Ray ray = farmCamera.camera.ScreenPointToRay(Input.mousePosition);
				if (Physics.Raycast(ray, out var hitInfo, 100f, layerMask))
				{
					receiver.SendMessage("OnGUIHit", hitInfo.transform.gameObject);
					touchDown = true;
				}
			}
		}
		else if (touchDown)
		{
			touchDown = false;
		}
		// Returning true keeps this handler as the sequencer's current one until release, unless
		// it is paused.
		return !paused && touchDown;
	}
}
