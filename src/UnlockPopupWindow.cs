/*
 * Shows a timed popup announcing an unlocked reward, filling its text and icon from the
 * unlockable. Pressing its button teleports the player to the "party" key. While the window is
 * visible, Update adds frame time and hides the window once visibleTime seconds have passed.
 * OnShown and OnHidden both reset that timer, and they register or unregister the button as an
 * action button, so the two calls must stay paired.
 */
using UnityEngine;

public class UnlockPopupWindow : GUIWindow
{
    public BadaTextMesh unlockableText;
    public SpriteRenderer unlockableIcon;

    public Button popupButton;

    private float visibleTimer = 0.0f;
    public float visibleTime = 6.0f;

    public void SetUnlockableReward(Unlockables.Unlockable unlockable)
    {
        if(unlockableText != null)
        {
            unlockableText.text = Localization.LT(unlockable.nameID);
            unlockableText.RegenerateMesh();
        }
        
        if(unlockable.icon != null)
        {
            unlockableIcon.sprite = unlockable.icon;
        }
    }

    void PopupPressed(Button.Event ev)
    {
        GlobalFarmManagers.instance.map.SavePlayerPos();
        GlobalFarmManagers.instance.map.SaveCameraPos();
        // Player and camera positions are saved before the teleport is requested, and the window
        // hides only when TeleportKey reports success.
        if(GlobalFarmManagers.instance.map.TeleportKey("party", false, false, false, OnTeleported))
        {
            Hide(true);
        }
    }

    void OnTeleported(PlayerActionArea area)
    {
        Map.LastAreaLeave = Map.LeaveType.PromptTeleport;
    }

    void Update()
    {
        if (isVisible)
        {
            visibleTimer += Time.deltaTime;
            if(visibleTimer >= visibleTime)
            {
                Hide(true);
            }
        }
    }

    protected override void OnShown()
    {
        visibleTimer = 0.0f;
        popupButton.RegisterActionButton();

        base.OnShown();
    }

    protected override void OnHidden()
    {
        visibleTimer = 0.0f;
        popupButton.UnregisterActionButton();

        base.OnHidden();
    }
}
