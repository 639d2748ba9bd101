using Mitosis;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MiderelGameCore
{
    /// <summary>
    /// Fills the starter bundle card from a store product and its sale entry. Items are added to
    /// ItemContainer on every Init, so ClearItems must run before re-initializing or the rows pile
    /// up.
    /// </summary>
    public class StarterBundlePackage : MonoBehaviour
    {
        public TextMeshProUGUI BasePrice;
        public TextMeshProUGUI SalePrice;
        public TextMeshProUGUI PercentOff;
        public StarterBundleItem CoinItem;
        public StarterBundleItem ItemPrefab;
        public GameObject ItemContainer;

        private List<GameObject> _items = new List<GameObject>();

        /// <summary>
        /// Initialize this view with data from the product
        /// </summary>
        /// <param name="product">The product this view will represent</param>
        /// <param name="sale">The details of the sale for this bundle</param>
        public void Init(StoreProductModel product, SaleProductEntryModel sale)
        {
            // Items
            bool coinsSet = false;
            foreach (StoreProductModel.InventoryQuantity item in product.Items)
            {
                // Coins get the fixed CoinItem slot rather than a spawned row; the coin slot stays
                // hidden when the product has no coin entry.
                MiderelInventoryConstants.InventoryItemType itemType = MiderelInventoryConstants.KeyFromString(item.InventoryID);

                if (itemType == MiderelInventoryConstants.InventoryItemType.Coins)
                {
                    // manually set the coin amount in the entry
                    CoinItem.SetAmount(item.Amount);
                    coinsSet = true;
                }
                else if (itemType == MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost)
                {
                    // the Infinite lives Boost is not a timed boost, so we're looking to convert this to a humantime string eg: 24 hours
                    int hours = (int)GlobalGameDataManager.GlobalCommonData.InfiniteLivesDurationSeconds / 60 / 60;

                    StarterBundleItem numItem = Instantiate(ItemPrefab, ItemContainer.transform);
                    numItem.SetItem(itemType);
                    numItem.SetAmount(hours);
                    _items.Add(numItem.gameObject);
                } else if (itemType == MiderelInventoryConstants.InventoryItemType.Starter_Bundle)
                {
                    // skip this
                }
                else
                {
                    // all other items are numerical
                    StarterBundleItem numItem = Instantiate(ItemPrefab, ItemContainer.transform);
                    numItem.SetItem(itemType);
                    numItem.SetAmount(item.Amount);
                    _items.Add(numItem.gameObject);
                }
            }
            // Set after the loop so a product with no coins never shows a coin amount left over
            // from a previous Init.
            CoinItem.gameObject.SetActive(coinsSet);
            // Cost
            BasePrice.text = product.GetBaseCostString();
            SalePrice.text = sale.GetSaleDisplayCost(product);

            // Save Percent
            if (!string.IsNullOrEmpty(sale.FlagText))
            {
                // A configured flag text overrides the computed percentage.
                PercentOff.text = sale.FlagText;
            } else
            {
                int displayPrice = product.Cost; // to get the 'crossed out price'
                int realPrice = (int)StoreManager.Instance.GetFinalCostIncludingSale(product);
                int discountAmountFromDisplayPrice = displayPrice - realPrice; // how much the player actually saved from advertised price
                // Example: Cost 1000 and final cost 600 give 400 / 1000 = 0.4, shown as "40%". A
                // Cost of 0 divides a float by zero and prints infinity or NaN.
                float percentOff = (float)discountAmountFromDisplayPrice / (float)displayPrice;
                PercentOff.text = ((percentOff) * 100).ToString("N0") + "%" + "\nOFF!";
            }
        }
        /// <summary>
        /// Only destroys spawned rows; the fixed CoinItem slot is kept.
        /// </summary>
        public void ClearItems()
        {
            foreach (GameObject go in _items)
            {
                Destroy(go);
            }
            _items.Clear();
        }
    }
}
