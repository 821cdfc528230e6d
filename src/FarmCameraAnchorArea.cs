/*
 * Trigger volume that holds a camera, an anchor point and camera targets. On enter and exit it
 * checks cinematic mode, free-camera mode (on enter only) and whether the collider belongs to the
 * current active player, and in each case takes no further action.
 */
using UnityEngine;

public class FarmCameraAnchorArea : MonoBehaviour
{
    
    public FarmCamera TargetCamera;
    public Transform AnchorPoint;
    public FarmCamera.CameraTarget[] CameraTargets;

    private void OnTriggerEnter(Collider other)
    {
        if (GameSettings.CinematicMode) return;
        if (GameSettings.CameraSetting == GameSettings.CameraMode.FREE) return;
        FarmPlayer player = other.gameObject.GetComponent<FarmPlayer>();
        if (player != null && player == RenvoVex.PlayerOwner.currentActivePlayer)
        {
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (GameSettings.CinematicMode) return;
        FarmPlayer player = other.gameObject.GetComponent<FarmPlayer>();
        if (player != null && player == RenvoVex.PlayerOwner.currentActivePlayer)
        {
        }
    }
}
