/*
 * Runs a nested stage of story actions as one action. InitializeAction hands the stage the parent
 * area, stage index and this group. After execution, Update advances the stage every frame through
 * StoryActionArea.UpdateStage until it reports completion, then finalizes the stage's actions.
 * anythingExecuting records whether any child has executed and feeds blocking and the status text.
 * Reset and finalize reach the children before the group's own base handling.
 */
using UnityEngine;

public class StoryGroupAction : StoryAction
{
  public bool allowOptionalAbort = false;
  public StoryActionArea.StoryStage groupStage;

  private bool allActionsDone = false;
  private bool anythingExecuting = false;
  private bool hasRunOneUpdate = false;

  /// <summary>
  /// The group is non-blocking only when allowOptionalAbort and isOptional are both set, no child
  /// has executed, and it is either inactive or has had an Update. An optional, abortable group
  /// executed this frame stays blocking until its first Update.
  /// </summary>
  public override bool ActionBlocking { get { return !allowOptionalAbort || !isOptional || anythingExecuting || ActionActive && !hasRunOneUpdate; } }
  public bool IsAnythingExecuting { get { return anythingExecuting; } }
  public override Color SchemeColor { get { return new Color(1.0f, 0.11f, 0.57f); } }

  public override void InitializeAction(bool repeated)
  {
    allActionsDone = false;
    anythingExecuting = false;
    hasRunOneUpdate = false;

    groupStage.Initialize(parentActionArea, parentStageIndex, this, repeated);
  }

  public override void DeinitializeAction(bool reset = false)
  {
    allActionsDone = false;
    anythingExecuting = false;
    hasRunOneUpdate = false;

    groupStage.Deinitialize();

    base.DeinitializeAction(reset);
  }

  public override void ExecuteAction()
  {
    allActionsDone = false;
    anythingExecuting = false;
    hasRunOneUpdate = false;
  }

  public override void FinalizeAction(bool forced)
  {
    groupStage.FinalizeActions(forced);

    base.FinalizeAction(forced);
  }
  
  protected void Update()
  {
    if (ActionActive && !allActionsDone)
    {
      hasRunOneUpdate = true;

      allActionsDone = StoryActionArea.UpdateStage(groupStage);

      // Once set, this stays true until InitializeAction, ExecuteAction or DeinitializeAction
      // clears it.
      if (!anythingExecuting)
      {
        for (int i = 0; i < groupStage.stageActions.Count; ++i)
        {
          if (groupStage.stageActions[i] != null && groupStage.stageActions[i].ActionWasExecuted)
          {
            anythingExecuting = true;
            break;
          }
        }
      }

      if (allActionsDone)
      {
        // Once allActionsDone is true, the guard above stops further stage updates.
        groupStage.FinalizeActions(false);
      }
    }
  }

  public override bool IsActionDone()
  {
    return allActionsDone;
  }

  /// <summary>
  /// Children reset first. The base then calls DeinitializeAction(true) and InitializeAction(true),
  /// which tear down and reinitialize groupStage.
  /// </summary>
  public override void ResetExecute()
  {
    anythingExecuting = false;

    for (int i = 0; i < groupStage.stageActions.Count; ++i)
    {
      if (groupStage.stageActions[i] != null)
      {
        groupStage.stageActions[i].ResetExecute();
      }
    }

    base.ResetExecute();
  }

  /// <summary>
  /// A null child action or condition counts as an error, and children are checked recursively.
  /// </summary>
  public override bool EvaluateErrors()
  {
    if (base.EvaluateErrors())
    {
      return true;
    }

    for (int i = 0; i < groupStage.stageActions.Count; ++i)
    {
      if (groupStage.stageActions[i] == null || groupStage.stageActions[i].EvaluateErrors())
      {
        return true;
      }
    }

    for (int i = 0; i < groupStage.stageConditions.Count; ++i)
    {
      if (groupStage.stageConditions[i] == null || groupStage.stageConditions[i].EvaluateErrors())
      {
        return true;
      }
    }

    return false;
  }

  public override string ToString()
  {
    return $"{name} - Status: {(ActionActive ? (anythingExecuting ? "Executing" : "Idling") : "Waiting")}";
  }
}
