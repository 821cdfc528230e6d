/*
 * Switches a letter icon between its inactive and active objects and plays the active icon's
 * animation on activation; all three references must be assigned in the Inspector.
 */
using UnityEngine;

public class ProductActivateLetterIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject inactiveIcon;
    [SerializeField]
    private GameObject activeIcon;
    [SerializeField]
    private Animation activeIconAnimation;

    public void Activate()
    {
        inactiveIcon.SetActive(false);
        activeIcon.SetActive(true);

        activeIconAnimation.Play();
    }

    public void Deactivate()
    {
        inactiveIcon.SetActive(true);
        activeIcon.SetActive(false);
    }

}
