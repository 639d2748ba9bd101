/*
 * Holds serializable store configuration: sale entries that change how a product's price is shown,
 * store contexts with their layout entries, a product list with an epoch, and a top-level model
 * with three sale slots. GetSaleDisplayCost is the one piece of logic. It formats a product's
 * price, discounted or replaced when that product is the sale's target.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class SaleProductEntryModel
{
    public string TargetProductId = string.Empty;
    public string ReplacementProductId = string.Empty;
    /// <summary>
    /// A fraction of Cost that the sale removes, as GetSaleDisplayCost applies it: 0.2 takes off a
    /// fifth.
    /// </summary>
    public float PercentDiscount;
    public float PayoutIncreasePercent;
    public string FlagText = string.Empty;

    public string BundleIdSaleAssetBundle = string.Empty;
    public string AssetIdSaleFlag = string.Empty;
    public string AssetIdSaleButtonUp = string.Empty;
    public string AssetIdSaleButtonDown = string.Empty;
    public string AssetIdSaleButtonFrame = string.Empty;
    public string AssetIdSaleBaking = string.Empty;

    public string GetSaleDisplayCost(Mitosis.StoreProductModel argProductmodel, bool ignoreReplacementCost = false)
    {
        string loResultString = argProductmodel.GetBaseCostString();

        if(argProductmodel.ProductId.Equals(TargetProductId))
        {
            if (string.IsNullOrEmpty(ReplacementProductId) || ignoreReplacementCost)
            {
                // Cost 499 in cash cents with PercentDiscount 0.2 gives 499 - RoundToInt(99.8) =
                // 399, shown as "$3.99"; 1500 coins with 0.1 gives 1350, shown with group
                // separators.
                int loFinalCost = argProductmodel.Cost - UnityEngine.Mathf.RoundToInt(argProductmodel.Cost * PercentDiscount);
                if (argProductmodel.Currency.Equals("Cash"))
                {
                    loResultString = "$" + (loFinalCost / 100.0f).ToString("F2");
                }
                else
                {
                    loResultString = loFinalCost.ToString("N0");
                }
            }
            else
            {
                // The replacement's own base price is shown; if no product has that id, the
                // target's base price stays.
                Mitosis.StoreProductModel loReplacementModel = Mitosis.StoreManager.Instance.GetProductFromId(ReplacementProductId);
                if (loReplacementModel != null)
                {
                    loResultString = loReplacementModel.GetBaseCostString();
                }
            }
        }

        return loResultString;
    }
}

namespace Mitosis
{
    /// <summary>
    /// for now its one "store", but could later become many storefronts for different nuggets in the store.
    /// there may only ever be one "active" context/"page"
    /// 
    /// - includes context for the store namePlate/territoryName
    /// </summary>
    [Serializable]
    public class StoreContextModel
    {
        public string ContextName;
        public string DisplayedStoreName;
        public string DisplayedStoreIcon;
        public string[] ContextTabs;
        /// <summary>
        /// Layout entries carry a ProductId and display fields, not prices or items.
        /// </summary>
        public StoreProductLayoutModel[] Products;
    }

    [Serializable]
    public class StoreManifest
    {
        public int Epoch;
        public List<StoreProductModel> Products;
    }

    /// <summary>
    /// multiple stores a front, and with over all toggle flags/sale data
    /// </summary>
    [Serializable]
    public class StoreModel
    {
        public StoreSaleCriteriaModel Sale1;
        public StoreSaleCriteriaModel Sale2;
        public StoreSaleCriteriaModel Sale3;
        public StoreContextModel[] Contexts;
    }
}
