/*
 * Base for story conditions. Initialization marks a condition active and adds it to a static
 * registry, and deinitialization reverses both. Actions announce through StartWaitingFor and
 * StopWaitingFor that they await a condition, and subclasses use WaitingForCount to accept input
 * only while awaited. Static queries filter the registry by type, by being awaited, and by
 * readiness. Readiness asks whether a waiting action has everything else it needs besides the
 * queried condition.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class StoryCondition : MonoBehaviour
{
	/// <summary>
	/// Shared by all conditions; List.Remove takes out one occurrence, so each InitializeCondition
	/// needs exactly one matching DeinitializeCondition.
	/// </summary>
	private static List<StoryCondition> activeConditions = new List<StoryCondition>();

	[SerializeField]
	private Vector2 schemePosition = Vector2.zero;
	public bool resetWithRepeatable;

	private StoryActionArea parentActionArea;
	private int parentStageIndex = -1;
	private StoryGroupAction parentActionGroup;

	/// <summary>
	/// The same action added twice counts twice in WaitingForCount and needs two StopWaitingFor
	/// calls to leave.
	/// </summary>
	private List<StoryAction> waitingForUs = new List<StoryAction>();

	/// <summary>
	/// Subclasses check this before accepting input.
	/// </summary>
	public bool IsActive { get; private set; }
	public int WaitingForCount { get { return this.waitingForUs.Count; } }

	public Vector2 SchemePosition { get { return this.schemePosition; } set { this.schemePosition = value; } }
	public virtual Color SchemeColor { get { return Color.yellow; } }

	public virtual void InitializeCondition()
	{
		IsActive = true;
		StoryCondition.activeConditions.Add(this);
	}

	public virtual void DeinitializeCondition()
	{
		IsActive = false;
		StoryCondition.activeConditions.Remove(this);
	}

	public virtual void ResetCondition()
	{ }

	/// <summary>
	/// When an area is already stored and a non-null one arrives, a warning names the groups if the
	/// stage is the same but the group differs, and the stages otherwise. The new values are stored
	/// in every case; passing null clears without warning.
	/// </summary>
	public void SetParentActionArea(StoryActionArea parent, int stageIndex, StoryGroupAction group)
	{
		if( this.parentActionArea != null && parent != null )
		{
			if (group != this.parentActionGroup && stageIndex == this.parentStageIndex)
			{
				string parentGroupName = this.parentActionGroup != null ? this.parentActionGroup.name : "<root>";
				string newGroupName = group != null ? group.name : "<root>";
				Debug.LogWarning("A story condition is referred multiple times in the story action area! Current Group: " + parentGroupName + " New Group: " + newGroupName, this);
			}
			else
			{
				Debug.LogWarning("A story condition is referred multiple times in the story action area! Current Stage: " + this.parentStageIndex + " New Stage: " + stageIndex, this);
			}
		}
		this.parentActionArea = parent;
		this.parentStageIndex = stageIndex;
		this.parentActionGroup = group;
	}

	public virtual bool EvaluateErrors()
	{
		return false;
	}

	public void StartWaitingFor(StoryAction action)
	{
		this.waitingForUs.Add(action);
	}

	public void StopWaitingFor(StoryAction action)
	{
		this.waitingForUs.Remove(action);
	}

	public static StoryCondition[] GetAllConditions()
	{
		// A scene search through FindObjectsOfType, so unlike the registry queries it also returns
		// conditions that were never initialized.
		return FindObjectsOfType<StoryCondition>();
	}

	public static T[] GetAllConditions<T>() where T : StoryCondition
	{
		return FindObjectsOfType<T>();
	}

	public static StoryCondition[] GetActiveAreaConditions()
	{
		return activeConditions.ToArray();
	}

	public static T[] GetActiveAreaConditions<T>() where T : StoryCondition
	{
		List<T> conditions = new List<T>();

		foreach (StoryCondition condition in activeConditions)
		{
			if (condition is T)
				conditions.Add(condition as T);
		}

		return conditions.ToArray();
	}

	/// <summary>
	/// Only registered conditions that at least one action is waiting for.
	/// </summary>
	public static StoryCondition[] GetActiveConditions()
	{
		List<StoryCondition> conditions = new List<StoryCondition>();

		foreach (StoryCondition condition in activeConditions)
		{
			if (condition.WaitingForCount > 0)
				conditions.Add(condition);
		}

		return conditions.ToArray();
	}

	public static T[] GetActiveConditions<T>() where T : StoryCondition
	{
		List<T> conditions = new List<T>();

		foreach (StoryCondition condition in activeConditions)
		{
			if (condition.WaitingForCount > 0 && condition is T)
				conditions.Add(condition as T);
		}

		return conditions.ToArray();
	}

	/// <summary>
	/// Adds two filters to the waiting ones: not yet met, and some waiting action that is held back
	/// only by this condition.
	/// </summary>
	public static StoryCondition[] GetActiveAndReadyConditions()
	{
		List<StoryCondition> conditions = new List<StoryCondition>();

		foreach (StoryCondition condition in activeConditions)
		{
			if (condition.WaitingForCount > 0 && !condition.IsConditionMet() && IsAnyActionReady(condition))
				conditions.Add(condition);
		}

		return conditions.ToArray();
	}

	public static T[] GetActiveAndReadyConditions<T>() where T : StoryCondition
	{
		List<T> conditions = new List<T>();

		foreach (StoryCondition condition in activeConditions)
		{
			if (condition.WaitingForCount > 0 && condition is T && !condition.IsConditionMet() && IsAnyActionReady(condition))
				conditions.Add(condition as T);
		}

		return conditions.ToArray();
	}

	/// <summary>
	/// Stops at the first ready waiting action, passing this condition as the one to skip.
	/// </summary>
	protected static bool IsAnyActionReady(StoryCondition condition)
	{
		for (int j = 0; j < condition.waitingForUs.Count; ++j)
		{
			if (IsActionReady(condition.waitingForUs[j], condition))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Ready means every awaited action is done, or at least one with waitForAnyAction, and every
	/// other awaited condition is met; the given condition is skipped so it does not block itself.
	/// </summary>
	static private bool IsActionReady(StoryAction action, StoryCondition exceptCondition)
	{
		// Example with waitForAnyAction and done states false, true, false: index 0 is undone but
		// not last, so the loop continues; index 1 is done and breaks. Without waitForAnyAction,
		// the first undone action returns false. Empty arrays pass, so an action awaiting nothing
		// else is ready.
		for (int i = 0; i < action.waitForActions.Length; ++i)
		{
			bool done = action.waitForActions[i].IsActionDone();
			// With waitForAnyAction only the last awaited action being undone means none is done.
			if (!done && (!action.waitForAnyAction || i == action.waitForActions.Length - 1))
				return false;
			if (done && action.waitForAnyAction)
				break;
		}

		for (int i = 0; i < action.waitForConditions.Length; ++i)
		{
			if (action.waitForConditions[i] != exceptCondition && !action.waitForConditions[i].IsConditionMet())
				return false;
		}

		return true;
	}

	/// <summary>
	/// The readiness check calls this on every awaited condition other than the one being queried.
	/// </summary>
	public abstract bool IsConditionMet();
}
