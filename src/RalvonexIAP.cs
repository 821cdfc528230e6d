using UnityEngine;

using System.Globalization;

public class RalvonexIAP : MonoBehaviour
{
	public class ProductInfo
	{
		public string name;
		public string description;
		public string price;
	}

	public enum PurchaseResult
	{
		Success = 0,
		Cancelled = 1,
		Failed = 2,
		Error = 3
	}
	
	public delegate void PurchaseResultDelegate(string productID, PurchaseResult result);
	
	private class Purchase
	{
		public string productID;
		public PurchaseResultDelegate callback;
		
		public Purchase(string productID, PurchaseResultDelegate callback)
		{
			this.productID = productID;
			this.callback = callback;
		}
	}
	
	public static RalvonexIAP instance;
	
	void Awake()
	{
		instance = this;
	}
	
	void Initialize()
	{


	}
	
	void AnalysticLogPurchase(string purchasedItemName, string isoCurrencySymbol, decimal localCurrency)
	{
	}
	
	System.Globalization.CultureInfo CultureInfoFromCurrencyISO(string isoCode)
	{
		System.Globalization.CultureInfo[] cultures =
			System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);
		
		foreach (System.Globalization.CultureInfo ci in cultures)
		{
			System.Globalization.RegionInfo ri = new System.Globalization.RegionInfo(ci.LCID);
			if (ri.ISOCurrencySymbol == isoCode || ri.CurrencySymbol == isoCode)
			{
				return ci;
			}
		}
		
		return null;	// not found
	}
	
	public bool Initialized()
	{
		return true;
	}
	
	public void BuyProduct(string productID, PurchaseResultDelegate resultCallback = null)
	{
		{
			ActionAreaDatabase actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
			actionAreaDB.UpdateProduct(productID, true, true);
			Debug.Log("[RalvonexIAP] Purchase complete: " + productID);
			
			if (resultCallback != null)
			{
				resultCallback(productID, PurchaseResult.Success);
			}
		}
	}
	
	public int GetPurchasedCount(string itemID)
	{
		return 1;
	}
	
	public ProductInfo GetProductInfo(string productID)
	{
		return null;
	}
	
	public static void ClearTransactions()
	{
	}
	
	public static void RestoreTransactions()
	{
	}
}
