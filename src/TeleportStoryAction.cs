/// <summary>
/// Teleports the player to the map location keyed by areaKey when executed. The action completes
/// only after the map's callback fires and while ActionWasExecuted holds, which the base clears on
/// deinitialization.
/// </summary>
public class TeleportStoryAction : StoryAction
{
  public string areaKey = "start";

  private bool hasTeleported = false;

  public override void InitializeAction(bool repeated)
  {
    hasTeleported = false;
  }

  public override void ExecuteAction()
  {
    hasTeleported = false;

    var map = GlobalFarmManagers.instance.map;

    if (map != null)
    {
      map.TeleportKey(areaKey, false, false, true, OnTeleportDone);
    }
  }

  private void OnTeleportDone(PlayerActionArea area)
  {
    hasTeleported = true;
  }

  public override bool IsActionDone()
  {
    return hasTeleported && ActionWasExecuted;
  }

  public override void DeinitializeAction(bool reset = false)
  {
    hasTeleported = false;

    base.DeinitializeAction(reset);
  }
}
