using UnityEngine;

/// <summary>
/// The parent options window. With no product it shows the general options; with a product id it shows that product's purchase options, whose buy button makes
/// the purchase through RalvonexIAP. The result goes to IAPGUIController, which closes the buy
/// prompt, and then to its success or failure handler.
/// </summary>
public class IAPParentOptions : GUIWindow
{
	public GameObject generalOptions;
	public GameObject purchaseOptions;
	public BadaTextMesh productNameText;
	public Button buyButton;

	string productID = string.Empty;

	/// <summary>
	/// Opens the window: "" (or null) for the general options, a product id for its purchase
	/// options.
	/// </summary>
	public void DisplayWindow(string productID)
	{
		this.productID = productID ?? string.Empty;
		bool purchase = this.productID.Length > 0;

		if (generalOptions != null)
		{
			generalOptions.SetActive(!purchase);
		}
		if (purchaseOptions != null)
		{
			purchaseOptions.SetActive(purchase);
		}

		if (purchase && productNameText != null)
		{
			productNameText.text = GetProductName(this.productID);
			productNameText.RegenerateMesh();
		}

		if (buyButton != null)
		{
			buyButton.eventReceivers = new GameObject[] { gameObject };
			buyButton.eventMessage = "BuyButtonPressed";
		}

		SetOpen(true);
	}

	void BuyButtonPressed(Button.Event ev)
	{
		if (productID.Length == 0)
		{
			return;
		}

		RalvonexIAP.instance.BuyProduct(productID, OnPurchaseResult);
	}

	void OnPurchaseResult(string productID, RalvonexIAP.PurchaseResult result)
	{
		IAPGUIController iapGUI = FarmGUIController.instance.IAP;
		iapGUI.OnPurchaseResult(productID, result);

		if (result == RalvonexIAP.PurchaseResult.Success)
		{
			SetOpen(false);
			iapGUI.SuccessfullyPurchasedProduct(GetProductName(productID));
		}
		else
		{
			iapGUI.FailedToPurchaseProduct(productID, result.ToString());
		}
	}

	/// <summary>
	/// The store's name for the product, or the product id when the store has none.
	/// </summary>
	static string GetProductName(string productID)
	{
		RalvonexIAP iap = RalvonexIAP.instance;
		RalvonexIAP.ProductInfo info = iap != null ? iap.GetProductInfo(productID) : null;
		return info != null && !string.IsNullOrEmpty(info.name) ? info.name : productID;
	}
}
