/*
 * Camera-based tapping for objects with per-object distance rules and no drag handling. A press on
 * a collider sends BeginTouch, and the release sends Tap, Miss or Cancel to that same collider.
 * HitTest filters hits through each object's ObjectTouchBehaviour, adding a default one when it is
 * missing, and it skips colliders tagged PlayerSelf.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ObjectTapControl : TapHandler
{
	private Camera camera;

	private Vector3 lastHitPosition;

	public LayerMask raycastLayerMask;

	public float raycastDistance = 1000f;

	public override float tapPriority
	{
		get
		{
			return (camera == null) ? 0f : camera.depth;
		}
	}

	protected void Start()
	{
		camera = GetComponent<Camera>();
	}

	public override bool CheckTaps(ref Collider focusedCollider)
	{
		if (touch.down)
		{
			if (focusedCollider == null)
			{
				// Unlike CameraTapControl, every down frame without focus retries the hit test, so
				// a press that starts off an object can later land on one.
				if (HitTest(ref focusedCollider))
				{
					TouchEvent ev = new TouchEvent(TouchFlag.BeginTouch, lastHitPosition);
					focusedCollider.SendMessage("OnTouch", ev, SendMessageOptions.DontRequireReceiver);
					return true;
				}
				return false;
			}
			// A held press with focus keeps the touch without sending anything.
			return true;
		}
		if (focusedCollider != null)
		{
			Collider collider = focusedCollider;
			if (HitTest(ref focusedCollider))
			{
				TouchFlag flags = ((focusedCollider != collider) ? TouchFlag.Miss : TouchFlag.Tap);
				TouchEvent ev = new TouchEvent(flags, lastHitPosition);
				collider.SendMessage("OnTouch", ev, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				TouchEvent ev = new TouchEvent(TouchFlag.Cancel, lastHitPosition);
				collider.SendMessage("OnTouch", ev, SendMessageOptions.DontRequireReceiver);
			}
			focusedCollider = null;
			return true;
		}
		return false;
	}

	private bool HitTest(ref Collider focusedCollider)
	{
		bool result = false;
		Camera tapCamera = GetComponent<Camera>();
		Ray ray = tapCamera.ScreenPointToRay(touch.position);
		List<RaycastHit> list = new List<RaycastHit>();
		if (focusedCollider != null)
		{
			if (focusedCollider.Raycast(ray, out var hitInfo, raycastDistance))
			{
				list.Add(hitInfo);
			}
		}
		else
		{
			list = new List<RaycastHit>(Physics.RaycastAll(ray, raycastDistance, raycastLayerMask));
		}
		// Nearest first, because RaycastAll gives no set order.
		list.Sort((RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
		foreach (RaycastHit item in list)
		{
			if (!item.collider.CompareTag("PlayerSelf"))
			{
				ObjectTouchBehaviour touchBehaviour = ObjectTouchBehaviour.Get(item.collider.gameObject);
				// Get adds the component when it is missing, so it is never null here. A hit
				// counts only within [minTouchDistance, maxTouchDistance]; for example, with 2 and
				// 20, a hit at 25 is skipped.
				if (touchBehaviour != null && item.distance >= touchBehaviour.minTouchDistance && item.distance <= touchBehaviour.maxTouchDistance)
				{
					focusedCollider = item.collider;
					lastHitPosition = item.point;
					result = true;
					// After a non-exclusive object the search goes on, and a farther hit takes the
					// touch from it.
					if (touchBehaviour.touchExclusive)
					{
						break;
					}
				}
			}
		}
		return result;
	}
}
