/*
 * Passes an unlocked reward to the popup window, then shows that window.
 */
using UnityEngine;
using UnityEngine.UI;


public class UnlockPopupGUIController : MonoBehaviour
{
    public UnlockPopupWindow unlockablePopup;



    public void UnlockedReward(Unlockables.Unlockable unlockable )
    {
        unlockablePopup.SetUnlockableReward( unlockable );
        unlockablePopup.Show( true, false );
    }
}
