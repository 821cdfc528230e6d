using UnityEngine;

/// <summary>
/// Sets animator parameters when executed: bools, floats, integers and triggers, in list order.
/// </summary>
public class AnimateStoryAction : SimpleStoryAction
{
	public enum ParameterType
	{
		Bool,
		Float,
		Int,
		Trigger
	}

	[System.Serializable]
	public class ParameterUpdate
	{
		public string name = string.Empty;
		public ParameterType type;
		public bool boolValue;
		public float floatValue;
		public int intValue;

		public void Apply(Animator animator)
		{
			// An entry with no name is skipped and never reaches the animator.
			if (animator == null || string.IsNullOrEmpty(name))
			{
				return;
			}

			switch (type)
			{
			// Only the value field that matches type is used, and the other fields are ignored.
			case ParameterType.Bool:
				animator.SetBool(name, boolValue);
				break;
			case ParameterType.Float:
				animator.SetFloat(name, floatValue);
				break;
			case ParameterType.Int:
				animator.SetInteger(name, intValue);
				break;
			case ParameterType.Trigger:
				animator.SetTrigger(name);
				break;
			}
		}
	}

	public Animator animator;
	public ParameterUpdate[] parameters = new ParameterUpdate[0];

	public override Color SchemeColor { get { return new Color(0.8f, 0.4f, 1.0f); } }

	public override void ExecuteAction()
	{
		// The base action runs before the animator check, so it runs even when no animator is set.
		base.ExecuteAction();

		if (animator == null)
		{
			Debug.LogWarning("AnimateStoryAction has no animator set.", this);
			return;
		}

		// Entries apply in list order, so a later entry with the same name overrides an earlier
		// one.
		for (int i = 0; i < parameters.Length; i++)
		{
			if (parameters[i] != null)
			{
				parameters[i].Apply(animator);
			}
		}
	}
}
