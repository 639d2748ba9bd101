using System;
using System.Collections.Generic;
using Mitosis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mitosis
{
    [Serializable]
    public class StoreProductModel
    {
        public string ProductId = string.Empty;
        public string DisplayName = "(missing)";
        public int Cost;
        public string Currency = StoreProductModel.CURRENCY_CASH;
        public InventoryQuantity[] Items;

        [Serializable]
        public class InventoryQuantity
        {
            public string InventoryID = string.Empty;
            /// <summary>
            /// ulong, so amounts beyond int range fit.
            /// </summary>
            public ulong Amount;   // this is a uint64
        }

        public const string CURRENCY_CASH = "Cash";
        public const string CURRENCY_COIN = "Coins";

        public string GetDisplayNameIncludingCurrencyName()
        {
            string retStr = DisplayName;
            // Items must be non-null. Only the first item decides the suffix.
            if (Items.Length > 0)
            {
                if (Items[0].InventoryID.Equals(CURRENCY_COIN))
                {
                    // For example, "500" becomes "500 Coins".
                    retStr += " Coins";
                }
            }

            return retStr;
        }

        public string GetFinalCostStringIncludingSale()
        {
            // The final cost comes from StoreManager and can differ from Cost while a sale
            // applies.
            ulong loCostInt = BaseManager<StoreManager>.Instance.GetFinalCostIncludingSale(this);

            if (Currency.Equals(CURRENCY_CASH))
            {
                // Cash is in cents: 1999 is shown as "$19.99".
                return "$" + (loCostInt / 100.0f).ToString("F2");
            }

            return loCostInt.ToString("N0");
        }

        public string GetBaseCostString()
        {
            if (Currency.Equals(CURRENCY_CASH))
            {
                return "$" + (Cost / 100.0f).ToString("F2");                 
            }
            return Cost.ToString("N0");
        }

        /// <summary>
        /// Any Currency other than exactly "Cash" counts as an in-game purchase.
        /// </summary>
        public bool IsRealCashPurchase()
        {
            return Currency.Equals(CURRENCY_CASH);
        }
    }

    /*
     * final fields for the layout and status of a given store product on the panel.
     * code explicitly dealing with a considering the flow/layout of the UI you 
     * should be looking at this over the raw model
     */
    [Serializable]
    public class StoreProductLayoutModel
    {
        public string ProductId = string.Empty;
        public PanelSize Size = PanelSize._1x2;

        /*
         * validate the information is valid
         * the product currently has the visibility flag set to be visibile: this is a final "filter" on that flag.
         */
        public List<ProductDisableCriteriaData> DisableCriteriaList = new List<ProductDisableCriteriaData>();

        public string RibbonAssetName = string.Empty;
        public string PanelIcon = string.Empty;
        public string PanelAssetName = string.Empty;
        public string OverlayPrefabName = string.Empty;
        public Dictionary<string, object> OverlayData = new Dictionary<string, object>();  //expected interface to read parameters from dict

        /// <summary>
        /// Values are grid cells: 1x1 = 1, 1x2 = 2, 2x2 = 4, FullPage = 6.
        /// </summary>
        public enum PanelSize
        {
            /*
            - 1x1
            - 1x2
            - 2x2
            - full page (6)
            */
            _1x1 = 1,
            _1x2 = 2,
            _2x2 = 4,
            FullPage = 6,
        }

        public double PercentageOff;
        public bool Highlighted;
    }

    public class ProductDisableCriteriaData
    {
        public List<string> ItemsToOwnToMeetDisableCriteria = new List<string>();
        public string DialogOverrideForDisabledState = string.Empty;
    }

    /*
     * sale criteria in config can only facilitate booleans, so we link it 
     * with golems on this end
     */
    [Serializable]
    public class StoreSaleCriteriaModel
    {
        public const string CONTEXT_NAME_SALE1 = "Sale1";
        public const string CONTEXT_NAME_SALE2 = "Sale2";
        public const string CONTEXT_NAME_SALE3 = "Sale3";

        public enum SaleEnablement
        {
            Enabled = 0,
            DateRange,      // start/end must be valid
            Campaign
        }

        /// <summary>
        /// Serialized by name, e.g. "DateRange", rather than by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SaleEnablement Enablement;
        public int EpochStart;
        public int EpochEnd;
        public string CampaignName;
    }
}
