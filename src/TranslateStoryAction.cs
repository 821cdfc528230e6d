/*
 * Snaps an actor onto a target transform's pose when executed, copying either world or local
 * position and rotation.
 */
using UnityEngine;

public class TranslateStoryAction : SimpleStoryAction
{
  public Transform actor;
  public Transform translateTo;
  public bool localTranslate;

  public override void InitializeAction(bool repeated)
  {
    base.InitializeAction(repeated);

    // These warnings do not stop execution. ExecuteAction simply skips the copy while either
    // reference is null.
    if (actor == null)
    {
      Debug.LogWarning("TranslateAction does not have an actor to translate.", this);
    }

    if (translateTo == null)
    {
      Debug.LogWarning("TranslateAction does not have a transform to translate to.", this);
    }
  }

  public override void ExecuteAction()
  {
    base.ExecuteAction();

    if (actor != null && translateTo != null)
    {
      // Copying local values lines up in the world only when actor and translateTo share the same
      // parent.
      if (localTranslate)
      {
        actor.localPosition = translateTo.localPosition;
        actor.localRotation = translateTo.localRotation;
      }
      else
      {
        actor.position = translateTo.position;
        actor.rotation = translateTo.rotation;
      }
    }
  }
}
