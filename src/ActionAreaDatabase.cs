using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Catalogue of the action areas and of the in-app products that contain them. An area that no
/// product contains is free; any other area is owned once one of its products is purchased. The
/// purchased product IDs are kept in Storage, so ownership survives a restart.
/// </summary>
public class ActionAreaDatabase : MonoBehaviour
{
	[Serializable]
	public class ActionArea
	{
		public string id = string.Empty;
		/// <summary>
		/// The area whose story must be completed before this one shows on the map; empty for none.
		/// </summary>
		public string requireAreaID = string.Empty;
	}

	[Serializable]
	public class ProductGroup
	{
		public string productID = string.Empty;
		public string[] areaIDs = new string[0];
	}

	/// <summary>
	/// One purchased product ID per line.
	/// </summary>
	private const string StorageCellKey = "PURCHASED-PRODUCTS";

	public ActionArea[] areas = new ActionArea[0];
	public ProductGroup[] products = new ProductGroup[0];

	private HashSet<string> purchasedProducts = new HashSet<string>();

	void Awake()
	{
		LoadPurchases();
	}

	/// <summary>
	/// Returns null when the area is not in the catalogue.
	/// </summary>
	public ActionArea GetArea(string areaID)
	{
		for (int i = 0; i < areas.Length; i++)
		{
			if (areas[i] != null && areas[i].id == areaID)
			{
				return areas[i];
			}
		}

		return null;
	}

	public bool IsProductPurchased(string productID)
	{
		return !string.IsNullOrEmpty(productID) && purchasedProducts.Contains(productID);
	}

	/// <summary>
	/// Free areas (in no product) count as purchased.
	/// </summary>
	public bool IsAreaPurchased(string areaID)
	{
		ProductGroup[] containing = FindProductsContainingArea(areaID);
		if (containing.Length == 0)
		{
			return true;
		}

		for (int i = 0; i < containing.Length; i++)
		{
			if (IsProductPurchased(containing[i].productID))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// An area may be entered when the player owns it.
	/// </summary>
	public bool IsAreaUnlocked(string areaID)
	{
		return IsAreaPurchased(areaID);
	}

	public ProductGroup[] FindProductsContainingArea(string areaID)
	{
		List<ProductGroup> result = new List<ProductGroup>();
		for (int i = 0; i < products.Length; i++)
		{
			ProductGroup product = products[i];
			if (product != null && product.areaIDs != null && Array.IndexOf(product.areaIDs, areaID) >= 0)
			{
				result.Add(product);
			}
		}

		return result.ToArray();
	}

	/// <summary>
	/// Marks the product as purchased or not; with save set the purchases are written to Storage.
	/// </summary>
	public void UpdateProduct(string productID, bool purchased, bool save)
	{
		if (string.IsNullOrEmpty(productID))
		{
			return;
		}

		if (purchased)
		{
			purchasedProducts.Add(productID);
		}
		else
		{
			purchasedProducts.Remove(productID);
		}

		if (save)
		{
			SavePurchases();
		}
	}

	private void LoadPurchases()
	{
		purchasedProducts.Clear();

		string data;
		if (Storage.TryGetCellDataString(StorageCellKey, out data) && data != null)
		{
			string[] lines = data.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < lines.Length; i++)
			{
				string productID = lines[i].Trim();
				if (productID.Length > 0)
				{
					purchasedProducts.Add(productID);
				}
			}
		}
	}

	private void SavePurchases()
	{
		StringBuilder sb = new StringBuilder();
		foreach (string productID in purchasedProducts)
		{
			if (sb.Length > 0)
			{
				sb.Append('\n');
			}
			sb.Append(productID);
		}

		if (Storage.Upload(StorageCellKey, sb) && !Storage.IsSynchronized)
		{
			Storage.QueueSynchronize();
		}
	}
}
