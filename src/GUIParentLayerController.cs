/*
 * Shows the parent-options button only while it is allowed and the parent options window is
 * closed. It opens that window with an optional product id.
 */
using UnityEngine;

public class GUIParentLayerController : MonoBehaviour
{
    public IAPParentOptions parentOptions;
    public Button parentOptionsButton;
    public bool buttonAvailable = true;
    /// <summary>
    /// The default of true keeps the button hidden whatever buttonAvailable says.
    /// </summary>
    public bool neverShowButton = true;

    void Update()
    {
      // Show and Hide are called only when the button's state must change, not every frame.
      if(this.buttonAvailable && !this.neverShowButton)
      {
        if(this.parentOptions.isShown && this.parentOptionsButton.isShown)
        {
          this.parentOptionsButton.Hide(true);
        }
        else if(!this.parentOptions.isShown && !this.parentOptionsButton.isShown)
        {
          this.parentOptionsButton.Show(true, false);
        }
      }
      else if(this.parentOptionsButton.isShown)
      {
        this.parentOptionsButton.Hide(true);
      }
    }

    /// <summary>
    /// Button handler; opens the options with no product selected.
    /// </summary>
    private void ParentOptionsButton(Button.Event ev)
    {
      this.OpenParentOptionsCallback();
    }

    private void OpenParentOptionsCallback()
    {
      this.parentOptions.DisplayWindow(string.Empty);
    }
    
    public void Open(string productID = "")
    {
      this.parentOptions.DisplayWindow(productID);
    }
}
