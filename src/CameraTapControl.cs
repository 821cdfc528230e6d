/*
 * Turns the shared touch into OnTouch messages for colliders hit by a ray from the attached
 * camera. On the first down frame HitTest picks the nearest hit on the raycast layer and
 * BeginTouch is sent. While the press is held, a draggable target gets BeginDrag and then Drag
 * once the pointer has moved past its tap distance. On release it sends EndDrag, or re-tests the
 * focused collider alone and sends it Tap, Miss or Cancel. HitTest stores lastHitPosition and
 * lastHitDepth, and later frames read them so drag points stay at the depth of the original hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraTapControl : TapHandler
{
	public bool allowPixelPerfect;

	public bool overridePriority;

	public int newPriority;

	public bool debug;

	private Camera camera;

	private Vector3 lastMousePosition;

	private Vector3 lastHitPosition;

	private float lastHitDepth;

	private bool dragStarted;

	private int layerMask;

	private bool active;

	public string raycastLayerName = "Default";

	private void Start()
	{
		camera = GetComponent<Camera>();
		// A single-bit mask for the named layer; for example layer 8 gives 1 << 8 = 256.
		layerMask = 1 << LayerMask.NameToLayer(raycastLayerName);
	}

	public void SwitchCurrentHitObject(GameObject go)
	{
	}

	public bool isActive
	{
		get
		{
			return active;
		}
	}

	public bool isDragging
	{
		get
		{
			return active && dragStarted;
		}
	}

	public override float tapPriority
	{
		get
		{
			// An override wins. Otherwise the camera depth is used, which is 0 until Start has
			// cached the camera; the sequencer tries higher values first.
			return overridePriority ? newPriority : ((camera == null) ? 0f : camera.depth);
		}
	}

	public void BeginTouch(Collider focusedCollider)
	{
		// Reads lastHitPosition, so it is only meaningful right after a successful HitTest.
		TouchEvent ev = new TouchEvent(TouchFlag.BeginTouch, lastHitPosition);
		focusedCollider.SendMessage("OnTouch", ev, SendMessageOptions.DontRequireReceiver);
	}

	public void EndTouch(Collider focusedCollider)
	{
	}

	public override bool CheckTaps(ref Collider focusedCollider)
	{
		bool result = false;
		if (touch.down)
		{
			if (focusedCollider == null)
			{
				// Focus can only be acquired on the first frame of a press; a press that starts
				// off every collider stays unfocused until release.
				if (touch.first)
				{
					dragStarted = false;
					lastMousePosition = touch.position;
					if (HitTest(ref focusedCollider))
					{
						BeginTouch(focusedCollider);
						result = true;
					}
				}
			}
			else
			{
				TouchBehaviour touchBehaviour = TouchBehaviour.Get(focusedCollider);
				if (touchBehaviour.draggable)
				{
					// Measured in screen pixels from the press position. For example, with
					// tapDistanceLimit 10, a 12-pixel move starts the drag.
					bool movedPastTapLimit = (lastMousePosition - touch.position).magnitude > touchBehaviour.tapDistanceLimit;
					if (dragStarted || movedPastTapLimit)
					{
						Ray ray = camera.ScreenPointToRay(touch.position);
						TouchFlag flags = dragStarted ? TouchFlag.Drag : TouchFlag.BeginDrag;
						// GetPoint(lastHitDepth) projects the pointer at the distance of the
						// original hit, so the dragged point keeps that depth.
						TouchEvent ev = new TouchEvent(flags, ray.GetPoint(lastHitDepth), lastHitPosition);
						focusedCollider.SendMessage("OnTouch", ev, SendMessageOptions.DontRequireReceiver);
						dragStarted = true;
						result = true;
					}
				}
			}
		}
		else if (focusedCollider != null)
		{
			TouchBehaviour.Get(focusedCollider);
			if (dragStarted)
			{
				Ray ray = camera.ScreenPointToRay(touch.position);
				TouchEvent ev = new TouchEvent(TouchFlag.EndDrag, ray.GetPoint(lastHitDepth), lastHitPosition);
				focusedCollider.SendMessage("OnTouch", ev, SendMessageOptions.DontRequireReceiver);
				dragStarted = false;
			}
			else
			{
				// Kept so the release message reaches the pressed collider even if HitTest
				// replaces focusedCollider.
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
			}
			focusedCollider = null;
			result = true;
		}
		// True only while a collider stays focused after this frame.
		active = focusedCollider != null;
		return result;
	}

	private bool HitTest(ref Collider focusedCollider)
	{
		bool result = false;
		Camera tapCamera = GetComponent<Camera>();
		Ray ray = tapCamera.ScreenPointToRay(touch.position);
		List<RaycastHit> list = new List<RaycastHit>();
		// With a focused collider only that collider is tested; otherwise every hit on the layer
		// mask within 1000 units is collected.
		if (focusedCollider != null)
		{
			if (focusedCollider.Raycast(ray, out var hitInfo, 1000f))
			{
				list.Add(hitInfo);
			}
		}
		else
		{
			list = new List<RaycastHit>(Physics.RaycastAll(ray, 1000f, layerMask));
		}
		// RaycastAll returns hits in no set order, so they are sorted nearest first.
		list.Sort((RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
		foreach (RaycastHit item in list)
		{
			TouchBehaviour touchBehaviour = TouchBehaviour.Get(item.collider);
			MeshRenderer meshRenderer = item.collider.gameObject.GetComponent<MeshRenderer>();
			// The pixel test applies only when the main texture's type is exactly Texture2D.
			if (allowPixelPerfect && meshRenderer != null && meshRenderer.material != null && meshRenderer.material.mainTexture != null && meshRenderer.material.mainTexture.GetType() == typeof(Texture2D))
			{
				try
				{
					Texture2D texture2D = meshRenderer.material.mainTexture as Texture2D;
					Vector2 textureCoord = item.textureCoord;
					// Hits whose sampled alpha is at or below alphaLimit are skipped, so the ray
					// passes through transparent texels to the next hit.
					if (texture2D.GetPixelBilinear(textureCoord.x, textureCoord.y).a > touchBehaviour.alphaLimit)
					{
						result = true;
						focusedCollider = item.collider;
						lastHitPosition = item.point;
						lastHitDepth = item.distance;
						break;
					}
					continue;
				}
				catch (Exception)
				{
					// If sampling the texture throws, the hit is accepted as if it were opaque.
					result = true;
					focusedCollider = item.collider;
					lastHitPosition = item.point;
					lastHitDepth = item.distance;
					break;
				}
			}
			// Without the pixel test the nearest hit wins.
			result = true;
			focusedCollider = item.collider;
			lastHitPosition = item.point;
			lastHitDepth = item.distance;
			break;
		}
		return result;
	}
}
