/*
 * Singleton that reads mouse button 0 into a shared TouchInfo each Update and hands it to the
 * registered TapHandlers. When no handler is current, it sorts the handlers by descending
 * tapPriority on a held frame and keeps the first active one whose CheckTaps returns true. That
 * handler then gets every frame, sharing focusedCollider, until it returns false with the button
 * up. Removals are queued and applied at the start of the next Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TapSequencer : MonoBehaviour
{
	private Collider focusedCollider;

	private TapHandler currentHandler;

	private static TapSequencer mInstance;

	public static bool exiting;

	private List<TapHandler> handlers = new List<TapHandler>();

	private List<TapHandler> toBeRemoved = new List<TapHandler>();

	public TapHandler focusedHandler
	{
		get;
		private set;
	}

	public static TouchInfo touch { get; private set; }

	public static TapSequencer instance
	{
		get
		{
			// Created on first access; Awake marks it to survive scene loads.
			if (mInstance == null)
			{
				GameObject gameObject = new GameObject("Tap Sequencer");
				mInstance = gameObject.AddComponent<TapSequencer>();
			}
			return mInstance;
		}
	}

	public void ChangeFocusedCollider(Collider focus)
	{
		if (focus == null || currentHandler == null || focusedCollider == null)
		{
			Debug.Log("No collider!");
		}
		else
		{
			// Simulates a release on the old collider and then a fresh press on the new one, both
			// through the current handler.
			touch = new TouchInfo(false, false, true, Input.mousePosition);
			currentHandler.CheckTaps(ref focusedCollider);
			focusedCollider = focus;
			touch = new TouchInfo(true, true, false, Input.mousePosition);
			currentHandler.CheckTaps(ref focusedCollider);
		}
	}

	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		touch = new TouchInfo();
	}

	private int CompareTapHandler(TapHandler x, TapHandler y)
	{
		// Negated so that higher priorities sort first; for example, depths 1 and 0 put the
		// handler at depth 1 first.
		return -x.tapPriority.CompareTo(y.tapPriority);
	}

	private void Update()
	{
		bool pointerOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
		if (!pointerOverUI)
		{
			touch.down = Input.GetMouseButton(0);
			touch.first = Input.GetMouseButtonDown(0);
			touch.last = Input.GetMouseButtonUp(0);
		}
		else
		{
			// While over a UI element the touch is reported as up, so handlers do not act through
			// the UI.
			touch.last = !touch.down;
			touch.down = false;
			touch.first = false;
		}
		touch.position = Input.mousePosition;
		if (touch.first)
		{
			touch.ResetTouch();
		}
		for (int i = 0; i < toBeRemoved.Count; i++)
		{
			handlers.Remove(toBeRemoved[i]);
		}
		toBeRemoved.Clear();
		if (currentHandler == null)
		{
			// Reads the physical button rather than touch.down. Over UI, handlers may still be
			// polled, but they see the touch as up.
			if (!Input.GetMouseButton(0))
			{
				return;
			}
			handlers.Sort(CompareTapHandler);
			for (int j = 0; j < handlers.Count; j++)
			{
				TapHandler tapHandler = handlers[j];
				if (tapHandler.gameObject.activeInHierarchy && tapHandler.CheckTaps(ref focusedCollider))
				{
					currentHandler = tapHandler;
					focusedHandler = tapHandler;
					break;
				}
			}
		}
		else if (currentHandler.gameObject.activeInHierarchy)
		{
			// The current handler keeps control while it returns true or while the button stays
			// held.
			if (!currentHandler.CheckTaps(ref focusedCollider) && !Input.GetMouseButton(0))
			{
				currentHandler = null;
			}
		}
		else if (!Input.GetMouseButton(0))
		{
			currentHandler = null;
			focusedCollider = null;
		}
	}

	public void Add(TapHandler handler)
	{
		// Re-adding a handler cancels its pending removal.
		if (toBeRemoved.Contains(handler))
		{
			toBeRemoved.Remove(handler);
		}
		if (!handlers.Contains(handler))
		{
			handlers.Add(handler);
		}
	}

	public void Remove(TapHandler handler)
	{
		toBeRemoved.Add(handler);
	}

	protected void OnApplicationQuit()
	{
		// Lets handlers destroyed during quit skip instance, whose getter would otherwise create a
		// new sequencer.
		exiting = true;
	}
}
