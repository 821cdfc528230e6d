/*
 * Gates an interaction behind integer story requirements, then applies assignments and activates a
 * bool condition, sets an integer variable, or does neither, before the base trigger handling
 * runs. After a success the object stays busy for busyTime seconds, counted down in Update, and
 * rejects interactions in that time.
 */
using System;
using UnityEngine;

public class InteractableActivateCondition : InteractableTrigger
{
	public IntStoryVariable.Condition[] requirements;

	public IntStoryVariable.Assignment[] assignments;

	public BoolStoryCondition condition;

	public IntStoryVariable variable;

	public int variableValue;

	public bool onlyIfVarNotSet;

	public string animatorInteractTrigger = string.Empty;

	public float busyTime = 2f;

	private Animator animator;

	private bool isBusy;

	private float waitTimer;

	protected void Awake()
	{
		animator = GetComponent<Animator>();
	}

	protected void Update()
	{
		if (isBusy)
		{
			waitTimer -= Time.deltaTime;
			if (waitTimer <= 00f)
			{
				isBusy = false;
			}
		}
		base.Update();
	}

	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
		if (isBusy)
		{
			return false;
		}
		if (requirements != null && requirements.Length > 0)
		{
			for (int i = 0; i < requirements.Length; i++)
			{
				if (!requirements[i].IsTrue())
				{
					return false;
				}
			}
		}
		// Assignments run once all requirements pass, even if the condition or the variable check
		// below then refuses the interaction.
		for (int j = 0; j < assignments.Length; j++)
		{
			assignments[j].Assign();
		}
		if (condition != null)
		{
			if (condition.Activate(false))
			{
				OnInteraction();
				base.OnPlayerInteraction(playerObject, interactPos);
			}
		}
		else if (variable != null)
		{
			// -1 counts as unset; with onlyIfVarNotSet, any other value rejects the interaction.
			if (onlyIfVarNotSet && variable.value != -1)
			{
				return false;
			}
			variable.value = variableValue;
			OnInteraction();
			base.OnPlayerInteraction(playerObject, interactPos);
		}
		else
		{
			OnInteraction();
			base.OnPlayerInteraction(playerObject, interactPos);
		}
		return true;
	}

	private void OnInteraction()
	{
		isBusy = true;
		waitTimer = busyTime;
		if (!string.IsNullOrEmpty(animatorInteractTrigger))
		{
			if (animator == null)
			{
				// Falls back to a child Animator when this object has none.
				animator = GetComponentInChildren<Animator>();
			}
			if (animator != null)
			{
				animator.SetTrigger(animatorInteractTrigger);
			}
		}
	}
}
