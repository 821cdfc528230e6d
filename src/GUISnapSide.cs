/*
 * Places the object at a screen side or corner anchor, moved inward by distanceX and distanceY
 * scaled by that side's offset. Corners and Center set both axes, Top and Bottom only the vertical
 * one, Left and Right only the horizontal one; rotated writes the vertical value into z.
 */
using UnityEngine;

/// <summary>
/// Automatically aligns an objects transform to one of the sides or corners, with a optional border on one or both axes.
/// </summary>
public class GUISnapSide : MonoBehaviour {
	public bool localPositions = false;
	public float distanceX = 0;
	public float distanceY = 0;
    public bool rotated = false;
	public GUIAnimSide snapSide = GUIAnimSide.Center;
	
    void Awake() {
        // On mobile, non-center sides get 10 extra units on each axis before snapping.
        if (CameraRatioSelector.isMobile && snapSide != GUIAnimSide.Center) {
            distanceX += 10;
            distanceY += 10;
        }
        SnapToSide();
    }

	public void SnapToSide() {
		Vector2 offset = GUIAnimation.GetSideOffset(snapSide);
        Vector2 pos = GUIAnimation.GetSidePosition(snapSide);
	    Vector3 objPos = localPositions ? transform.localPosition : transform.position;
		switch (snapSide) {
		case GUIAnimSide.TopLeft:
		case GUIAnimSide.TopRight:
		case GUIAnimSide.BottomLeft:
		case GUIAnimSide.BottomRight:
		case GUIAnimSide.Center:
			objPos.x = pos.x - offset.x * distanceX;
            if (rotated) {
                objPos.z = pos.y - offset.y * distanceY;
            }
            else {
                objPos.y = pos.y - offset.y * distanceY;
            }
			break;
		case GUIAnimSide.Top:
		case GUIAnimSide.Bottom:
            if (rotated) {
                objPos.z = pos.y - offset.y * distanceY;
            }
            else {
                objPos.y = pos.y - offset.y * distanceY;
            }
            break;
		case GUIAnimSide.Left:
		case GUIAnimSide.Right:
			objPos.x = pos.x - offset.x * distanceX;
			break;
		default:
			Debug.LogWarning("Invalid snapside: " + snapSide);
			return;
		}
        
	    if (localPositions) {
	        transform.localPosition = objPos;
	    }
	    else { 
	        transform.position = objPos;
		}

	    GUIObject guiObj = GetComponent<GUIObject>();
	    if (guiObj != null) {
	        // Makes later Show animations return to the snapped position.
	        guiObj.awakePosition = transform.position;
	    }
	}
}
