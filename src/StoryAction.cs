using UnityEngine;

public abstract class StoryAction : MonoBehaviour
{
  public bool isRepeatable;
  public bool isOptional;
  public float actionDelay;
  private const int ResetActionFrameWaitCount = 1;

  public StoryCondition[] waitForConditions;
  public StoryAction[] waitForActions;
  public bool waitForAnyAction;
  private float delayTimer = 0.0f;

  protected StoryActionArea parentActionArea;
  protected int parentStageIndex = -1;
  protected StoryGroupAction parentActionGroup;

  private bool conditionsInitialized = false;
  private bool executedAction = false;

  public abstract void InitializeAction(bool repeated);
  public abstract void ExecuteAction();
  public abstract bool IsActionDone();

  public bool ActionWasExecuted { get { return executedAction; } }
  public bool ActionActive { get; set; }
  public int WaitResetFrames { get; set; }
  public virtual bool ActionBlocking { get { return (!isOptional || ActionActive && isRepeatable); } }
  public int StageIndex { get { return parentStageIndex; } }
#if true
  //unity like parameters for inspector to get the position
  [SerializeField]
  Vector2 schemePosition = Vector2.zero;
  public Vector2 SchemePosition { get { return schemePosition; } set { schemePosition = value; } }
#endif
  public virtual Color SchemeColor { get { return Color.blue; } }

  public virtual void ResetExecute()
  {
    delayTimer = 0.0f;
    ActionActive = false;
    executedAction = false;

    StopWaitingForConditions();

    for (int i = 0; i < waitForConditions.Length; ++i)
    {
      if (waitForConditions[i].resetWithRepeatable)
      {
        waitForConditions[i].ResetCondition();
      }
    }

    DeinitializeAction(true);
    InitializeAction(true);
  }

  public virtual void FinalizeAction(bool forced)
  {
    if (ActionActive && !forced && !isOptional)
    {
      Debug.LogWarning("Finalized action that wasn't optional. Something went terribly bad!", this);
    }

    StopWaitingForConditions();

    ActionActive = false;
  }

  public void WaitForExecute(float dt)
  {
    if (!executedAction)
    {
      if (!conditionsInitialized)
      {
        conditionsInitialized = true;

        for (int i = 0; i < waitForConditions.Length; ++i)
        {
          waitForConditions[i].StartWaitingFor(this);
        }
      }

      bool allConditionsMet = true;

      for (int i = 0; i < waitForConditions.Length; ++i)
      {
        if (!waitForConditions[i].IsConditionMet())
        {
          allConditionsMet = false;
          break;
        }
      }

      bool waitForActionsDone = true;

      if (waitForAnyAction)
      {
        waitForActionsDone = (waitForActions.Length == 0);

        for (int i = 0; i < waitForActions.Length; ++i)
        {
          if (waitForActions[i].IsActionDone())
          {
            waitForActionsDone = true;
            break;
          }
        }
      }
      else
      {
        for (int i = 0; i < waitForActions.Length; ++i)
        {
          if (!waitForActions[i].IsActionDone())
          {
            waitForActionsDone = false;
            break;
          }
        }
      }

      bool executeAction = false;

      if (allConditionsMet && waitForActionsDone)
      {
        if (delayTimer < actionDelay)
        {
          delayTimer += dt;
        }

        executeAction = (delayTimer >= actionDelay);
      }

      if (executeAction)
      {
        StopWaitingForConditions();

        if (isRepeatable)
        {
          WaitResetFrames = ResetActionFrameWaitCount;
        }

        ExecuteAction();

        executedAction = true;
        ActionActive = true;
      }
    }
  }

  private void StopWaitingForConditions()
  {
    if (conditionsInitialized)
    {
      conditionsInitialized = false;

      for (int i = 0; i < waitForConditions.Length; ++i)
      {
        waitForConditions[i].StopWaitingFor(this);
      }
    }
  }

  public void SetParentActionArea(StoryActionArea parent, int stageIndex, StoryGroupAction group)
  {
    if (parent != null && parentActionArea != null)
    {
      if (group != parentActionGroup && stageIndex == parentStageIndex)
      {
        string loggStageName = parentActionGroup != null ? parentActionGroup.name : "<root>";
        string newStageName = group != null ? group.name : "<root>";
        Debug.LogWarning($"A story action is referred multiple times in the story action area! Current Group: {loggStageName} New Group: {newStageName}", this);
      }
      else
      {
        Debug.LogWarning($"A story action is referred multiple times in the story action area! Current Stage: {parentStageIndex} New Stage: {stageIndex}", this);
      }
    }

    parentActionArea = parent;
    parentStageIndex = stageIndex;
    parentActionGroup = group;
  }

  public virtual void DeinitializeAction(bool reset = false)
  {
    delayTimer = 0.0f;
    ActionActive = false;
    executedAction = false;

    conditionsInitialized = false;
  }

  public virtual bool EvaluateErrors()
  {
    for (int i = 0; i < waitForConditions.Length; ++i)
    {
      if (waitForConditions[i] == null)
      {
        return true;
      }
    }

    for (int i = 0; i < waitForActions.Length; ++i)
    {
      if (waitForActions[i] == null)
      {
        return true;
      }
    }

    return false;
  }

  public override string ToString()
  {
    return $"{name} - Status: {(ActionActive ? "Executing" : "Waiting")}";
  }
}
