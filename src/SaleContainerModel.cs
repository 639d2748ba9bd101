/*
 * Holds sales keyed by sale id. For a product, it picks the entry from the highest-priority sale
 * that is active by server time and contains that product.
 */
using System.Collections.Generic;
using Mitosis;
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class SaleContainerModel
{
	public Dictionary<string, SaleModel> Sales = new Dictionary<string, SaleModel>();

	public SaleContainerModel()
	{
	}

	/// <summary>
	/// Adds a priority-1 sale with two entries: one with a 0.3 discount and no replacement, and one
	/// with no discount that substitutes a replacement product. It then logs the container as JSON;
	/// a second call throws because the "TestSale" key repeats.
	/// </summary>
	public SaleModel GenerateDebugSaleData()
	{
		SaleModel saleModel = new SaleModel();

		saleModel.SaleId = "TestSale";
		saleModel.saleStartDate = (DateTime.Now - TimeSpan.FromDays(1));
		saleModel.saleEndDate = (DateTime.UtcNow + TimeSpan.FromDays(30));
		saleModel.salePrioriry = 1;

		SaleProductEntryModel entryHeartSale = new SaleProductEntryModel();
		entryHeartSale.TargetProductId = "heart_store_05";
		entryHeartSale.PercentDiscount = 0.3f;
		entryHeartSale.FlagText = "30%";
		entryHeartSale.ReplacementProductId = "";
		entryHeartSale.BundleIdSaleAssetBundle = "storesale";
		entryHeartSale.AssetIdSaleFlag = "sale_flag";
		entryHeartSale.AssetIdSaleButtonUp = "sale_button_up";
		entryHeartSale.AssetIdSaleButtonDown = "sale_button_down";
		entryHeartSale.AssetIdSaleButtonFrame = "sale_button_frame";
		entryHeartSale.AssetIdSaleBaking = "sale_backing";

		SaleProductEntryModel entryCoinSale = new SaleProductEntryModel();
		entryCoinSale.TargetProductId = "coin_store_004.99";
		entryCoinSale.PercentDiscount = 0.0f;
		entryCoinSale.FlagText = "80%";
		entryCoinSale.ReplacementProductId = "coin_store_000.99"; // Purchase this instead
		entryCoinSale.BundleIdSaleAssetBundle = "storesale";
		entryCoinSale.AssetIdSaleFlag = "sale_flag";
		entryCoinSale.AssetIdSaleButtonUp = "sale_button_up";
		entryCoinSale.AssetIdSaleButtonDown = "sale_button_down";
		entryCoinSale.AssetIdSaleButtonFrame = "sale_button_frame";
		entryCoinSale.AssetIdSaleBaking = "sale_backing";

		saleModel.ProductsOnSale.Add(entryCoinSale.TargetProductId, entryCoinSale);
		saleModel.ProductsOnSale.Add(entryHeartSale.TargetProductId, entryHeartSale);

		Sales.Add(saleModel.SaleId, saleModel);

		Debug.Log(JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto
		}));

		return saleModel;
	}

	public SaleProductEntryModel GetSaleDataForProduct(StoreProductModel argModel)
	{
		return GetSaleDataForProduct(argModel.ProductId);
	}

	/// <summary>
	/// Example: if active sales A (priority 1) and B (priority 3) both contain the product, B's
	/// entry is returned. On a tie the first sale enumerated wins, because the comparison is
	/// strict, and the result is null when no active sale has the product.
	/// </summary>
	public SaleProductEntryModel GetSaleDataForProduct(string argProductId)
	{
		SaleProductEntryModel result = null;

		int sellePriority = int.MinValue;
		SaleModel priorityModel = null;

		foreach (SaleModel sale in Sales.Values)
		{
			if (sale.IsActiveBasedOnServerTime() && sale.ProductsOnSale.ContainsKey(argProductId))
			{
				if (sale.salePrioriry > sellePriority)
				{
					priorityModel = sale;
					sellePriority = sale.salePrioriry;
				}
			}
		}

		if (priorityModel != null)
		{
			result = priorityModel.ProductsOnSale[argProductId];
		}

		return result;
	}

	/// <summary>
	/// Returns null rather than throwing for an unknown key.
	/// </summary>
	public SaleModel GetSaleModelForKey(string key)
	{
		if (Sales.ContainsKey(key))
		{
			return Sales[key];
		}

		return null;
	}
}
