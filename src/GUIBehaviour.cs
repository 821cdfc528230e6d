using UnityEngine;

/// <summary>
/// Base of the GUI objects: gives them the GUIAnimation on their own GameObject.
/// </summary>
public abstract class GUIBehaviour : MonoBehaviour
{
	GUIAnimation mGuiAnimation;

	/// <summary>
	/// The GUIAnimation on this GameObject; one is added the first time it is asked for if the
	/// object has none.
	/// </summary>
	public GUIAnimation guiAnimation
	{
		get
		{
			if (mGuiAnimation == null)
			{
				mGuiAnimation = GetComponent<GUIAnimation>();
				if (mGuiAnimation == null)
				{
					mGuiAnimation = gameObject.AddComponent<GUIAnimation>();
				}
			}
			return mGuiAnimation;
		}
	}
}
