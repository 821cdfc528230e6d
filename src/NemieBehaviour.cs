using UnityEngine;

/// <summary>
/// A special behaviour a Nemie can start when interacted with, picked by NemieSpecialInteraction.
/// This one fires an animator trigger on the Nemie and on each partner; behaviours that do more
/// derive from it.
/// </summary>
public class NemieBehaviour : MonoBehaviour
{
	public string animatorTrigger = string.Empty;

	/// <summary>
	/// partners is null for the default behaviours, which the Nemie does alone.
	/// </summary>
	public virtual void Initialize(Nemie self, Nemie[] partners)
	{
		Trigger(self);

		if (partners != null)
		{
			for (int i = 0; i < partners.Length; i++)
			{
				Trigger(partners[i]);
			}
		}
	}

	private void Trigger(Nemie nemie)
	{
		if (nemie == null || string.IsNullOrEmpty(animatorTrigger))
		{
			return;
		}

		Animator animator = nemie.GetComponentInChildren<Animator>();
		if (animator != null)
		{
			animator.SetTrigger(animatorTrigger);
		}
	}
}
