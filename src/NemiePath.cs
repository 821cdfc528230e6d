using UnityEngine;
using System;

/// <summary>
/// A track whose path nodes also carry timed events and movement flags for creatures walking it.
/// </summary>
public class NemiePath : Track {
	
	//Events//
	[Serializable]
	//Settings for an event - this determines what it is and when it happens
	public class Event
	{
		//what kind of event is it?
		public EventTypes eventType;
		//the time it will occur at
		public float eventTime;

		//extra values, use watcher/labels in the editor to figure out what it does
		public float eventValue;
		public int eventInt;
	}

	//Events currently assigned to this path
	public Event[] events;

	///////////////// CONTROLS /////////////////
	//How long to wait in seconds before in the area before starting to recieve
	// path data (kind of like a timer blocker)
	public float startAfterTime = 0;
	//If true, we will send out the onground event when we are this high or lower
	public bool moveOnGround = false;
	//If true, we will send out the climbing event when we are this high or higher
	public bool moveClimbing = false;
	public float climbAngle = 0;

	//toggle for larger or smaller raycast distance
	public float customRaycastDist = 20f;
	public bool useCustomRaycastDist = false;

	/// <summary>
	/// Enum defining susbcribeable path events that occur anytime.
	/// </summary>
	public enum EventTypes
	{
		/// <summary>
		/// Event values are read by code that consumes the path; the comments give the intended use
		/// of each.
		/// </summary>
		SetSpeed, //set the nemie speed to the speed in the speedToSet value (0 to stop, 300 to walk)
		ResetSpeed, // reset the speed to what it was before this area/set speed settings
		Wait, // hijack controls to happen on signal. e.g. {"SigName":"subscriber","Cmd":["fuseWire"]}
		RESERVED,
		SetDefaultSpeed, // Set the nemie to use this track as its speed.
		SetSpeedMod, // set the nemie's speed modifier (multiplies its overall speed)
		RotateZ,
		SetZRotation,
	}

	//Will reset the speed of the nemie (without applying onEachPass again) at the end of the path, defaulting to achieving a walk
	public bool resetSpeedAtEnd = true;

	/// <summary>
	/// Get the offset between the object's center and the path position at a location.
	/// </summary>
	public Vector3 GetPathOffset (float s) {
		// Returns the gap between the linearly blended node position and the spline sample, so a
		// creature can follow the nodes instead of the smoothed curve.
		s = WrapS(s);
		
		int i = Mathf.FloorToInt(s);
		int j = i + 1;
		
		// On a loop the upper index wraps to the first node; otherwise both are clamped, so past
		// the end i equals j and the offset is the last node's.
		if (loopable) {
			i %= path.Length;
			j %= path.Length;
		} else {
			if (i < 0) {
				i = 0;
			} else if (i >= path.Length) {
				i = path.Length - 1;
			}
			
			if (j < 0) {
				j = 0;
			} else if (j >= path.Length) {
				j = path.Length - 1;
			}
		}
		
		// Fractional part of s; with s = 2.25 this blends node 2 and 3 at 0.25.
		float lerpVal = s - i;
		
		Vector3 splinePos = Vector3.Lerp(spline.Path[i], spline.Path[j], lerpVal);
		
		Vector3 nodePos;
		if(useLocals)
		{
			nodePos = Vector3.Lerp(path[i].localPosition, path[j].localPosition, lerpVal);
		}
		else
		{
			nodePos = Vector3.Lerp(path[i].position, path[j].position, lerpVal);
		}

		return nodePos - splinePos;
	}
	
}
