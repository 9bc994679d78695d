/*
 * Loads the shop product list, from raw JSON or from the master response, and hands it to the
 * PurchasingManager when that singleton exists.
 */
using System;
using UnityEngine;

/// <summary>
/// Shop products; hands them to the store (PurchasingManager)
/// </summary>
public class ProductDatabase
{
	[Serializable]
	public class product
	{
		public WebApiManager.M_Product[] info;
	}

	private product productTable;

	public void SetupProduct(string json)
	{
		// JsonUtility cannot read a top-level array, so the array is wrapped in an object whose
		// info field matches product.info.
		productTable = JsonUtility.FromJson<product>("{ \"info\": " + json + "}");
		setupProduct();
	}

	public bool SetupProduct(WebApiManager.ApiMaster.Response response)
	{
		// An empty or missing list returns false and keeps the previous table.
		if (response.m_product != null && response.m_product.Length > 0)
		{
			productTable = new product();
			productTable.info = response.m_product;
			setupProduct();
			return true;
		}
		return false;
	}

	private void setupProduct()
	{
		if (EngineSingleton<PurchasingManager>.IsInstanced)
		{
			EngineSingleton<PurchasingManager>.Instance.Setup(productTable.info);
		}
	}
}
