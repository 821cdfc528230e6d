/*
 * Routes the in-app purchase UI. BuyProduct shows a buy prompt whose button leads to a parent-lock
 * challenge, and passing the challenge opens the parent options for the chosen product. The
 * product id is kept in a field between the prompt callback and the challenge success, then
 * cleared once used.
 */
using UnityEngine;

public class IAPGUIController : MonoBehaviour
{
  public IAPPurchaseProductWindow PurchaseProductWindow;
  public IAPPurchaseSuccessWindow PurchaseSuccessfulWindow;
  public IAPProductWindow ProductWindow;
  public GUIWindow ReceiptWindow;
  public IAPProductBrowserWindow ProductBrowser;

  private string productID = string.Empty;

  public void SuccessfullyPurchasedProduct(string itemName)
  {
    if(this.PurchaseSuccessfulWindow != null)
    {
      this.PurchaseSuccessfulWindow.SuccessfulPurchase(itemName);
    }
  }

  public void FailedToPurchaseProduct(string productID, string errorCode)
  {
  }

  public void BuyProduct(string productID)
  {
    // Does nothing if the prompt window is missing or already open, so repeated taps do not reopen
    // it.
    if(this.PurchaseProductWindow != null && !this.PurchaseProductWindow.isOpen)
    {
      this.PurchaseProductWindow.ShowBuyPrompt(productID, true, new IAPPurchaseProductWindow.BuyButton(this.BuyProductEvent));
    }
  }
  
  private void BuyProductEvent(string productID)
  {
    this.productID = productID;
    ParentLockWindow parentLock = FarmGUIController.instance.ParentLock;
    // A new random challenge is drawn for each purchase attempt.
    ParentLockWindow.ParentPromptChallenge challenge = ParentLockWindow.RandomChallenge();
    parentLock.DisplayParentPrompt(challenge, new ParentLockWindow.SuccessfulCallback(this.ParentLockSuccess));
  }

  public void OnPurchaseResult(string productID, RalvonexIAP.PurchaseResult result)
  {
    // Every purchase result just closes the buy prompt; the result value is not examined.
    this.PurchaseProductWindow.HideBuyPrompt();
  }

  void ParentLockSuccess()
  {
    GUIParentLayerController parentLayers = FarmGUIController.instance.Parents;
    parentLayers.Open(this.productID);
    // Cleared so a later success without a new purchase opens the options with no product.
    this.productID = string.Empty;
  }
}
