using UnityEngine;

/// <summary>
/// The buy prompt for one product: shows its name and price, and calls back with the product id
/// when its buy button is pressed. IAPGUIController answers with the parent lock; the purchase
/// itself is made from the parent options.
/// </summary>
public class IAPPurchaseProductWindow : GUIWindow
{
	public delegate void BuyButton(string productID);

	public BadaTextMesh productNameText;
	public BadaTextMesh productPriceText;
	public Button buyButton;

	string productID = string.Empty;
	BuyButton onBuy;

	/// <summary>
	/// Opens the prompt for the product. Without store details the name is the product id and
	/// the price is left empty.
	/// </summary>
	public void ShowBuyPrompt(string productID, bool showAnimations, BuyButton onBuy)
	{
		this.productID = productID;
		this.onBuy = onBuy;

		RalvonexIAP iap = RalvonexIAP.instance;
		RalvonexIAP.ProductInfo info = iap != null ? iap.GetProductInfo(productID) : null;
		SetText(productNameText, info != null && !string.IsNullOrEmpty(info.name) ? info.name : productID);
		SetText(productPriceText, info != null ? info.price : string.Empty);

		if (buyButton != null)
		{
			buyButton.eventReceivers = new GameObject[] { gameObject };
			buyButton.eventMessage = "BuyButtonPressed";
		}

		SetOpen(true, showAnimations);
	}

	public void HideBuyPrompt()
	{
		onBuy = null;
		SetOpen(false);
	}

	void BuyButtonPressed(Button.Event ev)
	{
		if (onBuy != null)
		{
			onBuy(productID);
		}
	}

	static void SetText(BadaTextMesh textMesh, string text)
	{
		if (textMesh != null)
		{
			textMesh.text = text;
			textMesh.RegenerateMesh();
		}
	}
}
