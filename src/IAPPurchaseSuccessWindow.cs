/// <summary>
/// Tells that a purchase went through, naming what was bought.
/// </summary>
public class IAPPurchaseSuccessWindow : GUIWindow
{
	public BadaTextMesh itemNameText;

	public void SuccessfulPurchase(string itemName)
	{
		if (itemNameText != null)
		{
			itemNameText.text = itemName;
			itemNameText.RegenerateMesh();
		}

		SetOpen(true);
	}
}
