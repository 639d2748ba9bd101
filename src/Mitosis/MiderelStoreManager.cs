/*
 * Runs the game's store on top of StoreManager. It loads the store and sale asset bundles, merges
 * server sale data into the local sales, and resolves product icons. A purchase request passes
 * inventory and currency checks, then goes either to an optional confirm dialog or straight to the
 * IAP bridge. Every outcome, including a purchase reported back by the bridge, ends in
 * StorePurchaseFinalized, which closes the scrim, shows errors and raises OnAnyPurchaseFinalized.
 * CustomInitialize must run before any purchase so the bridge listeners and custom purchase
 * functions are in place, and CustomDispose removes the listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis
{
    public class MiderelStoreManager : StoreManager 
    {
        public const string STORE_BUNDLE = "store";
        public const string BUNDLE_ID_STORE_SALE = "storesale";
        public const string ASSET_ID_SALES_JSON = "Sales";
        public const string MISSING_ICON_ASSET_ID = "MissingIcon";

        /// <summary>
        /// Raised once per finalized purchase attempt, for success and for every failure. The
        /// product argument can be null when a bridge callback names an unknown product.
        /// </summary>
        public static event Action<StoreProductModel, StorePurchasedFinalizedResult> OnAnyPurchaseFinalized;

        /// <summary>
        /// The confirm dialog that is open now, or null. While it is set, further soft-currency
        /// requests that need a dialog are ignored.
        /// </summary>
        private PurchaseConfirmDialog currentConfirmationDialog;
        
        /// <summary>
        /// Purchase context from the latest request. The analytics calls in the confirm and
        /// IAP-success paths read it later, so a newer request overwrites it before an older IAP
        /// callback arrives.
        /// </summary>
        private string lastPurchaseContext = String.Empty;

        // FUNCTIONAL METHODS =========================================================================
        // ============================================================================================
        
        protected override void CustomLoadStoreBundles()
        {
            AssetManager.LoadBundle(STORE_BUNDLE);
            AssetManager.LoadBundle(BUNDLE_ID_STORE_SALE);

            // The container is reset before the optional load, so a sale bundle without the Sales
            // asset leaves an empty container rather than data from an earlier load.
            StoreManager.SalesContainer = new SaleContainerModel();
            if (AssetManager.DoesBundleContainAsset(BUNDLE_ID_STORE_SALE, ASSET_ID_SALES_JSON) == true)
            {
                StoreManager.SalesContainer = AssetManager.LoadJson<SaleContainerModel>(BUNDLE_ID_STORE_SALE, ASSET_ID_SALES_JSON);
            }
        }
        
        protected override void CustomUnloadStoreBundles()
        {
            AssetManager.UnloadBundle(STORE_BUNDLE);
            AssetManager.UnloadBundle(BUNDLE_ID_STORE_SALE);
        }

        protected override void CustomInitialize()
        {
            // Registers extra work keyed by product id. ProcessValidPurchase runs it through
            // ExecuteCustomPurchaseFunctionForProductID after the payouts are credited.
            CustomPurchaseFunctions.Add("piggy_product", () =>
            {
                StoreManager.InventoryTransfer(MiderelInventoryConstants.PIGGY_BANK_KEY, "Coins");
                StoreManager.DisableCampaign("Piggy_Bank_Campaign");
            });
            
            // Bridge success and failure callbacks reach this manager only after this call, and
            // CustomDispose removes them again.
            RegisterIapStoreListeners();
        }

        protected override void CustomDispose()
        {
            DeregisterIapStoreListeners();
        }
        
        protected override Sprite CustomContextIcon(StoreContextModel context)
        {
            return GetProductIconFromString(context.DisplayedStoreIcon);
        }

        protected override Sprite CustomGetProductIcon(StoreProductLayoutModel layout)
        {
            return GetProductIconFromString(layout.PanelIcon);
        }

        /// <summary>
        /// Sales on the server that have no matching local key, or that have a null or empty
        /// product list, are skipped and keep their bundled data.
        /// </summary>
        protected override void CustomOverrideData(StoreServerData data)
        {
            if( data.sales != null )
            {
                foreach( StoreServerData.Context sale in data.sales )
                {
                    // Both key and product list must be present: the server can only retarget
                    // entries that already exist locally, never add new ones.
                    if( (StoreManager.SalesContainer.Sales.ContainsKey(sale.key) == true) && ( sale.products != null ) && ( sale.products.Count > 0 ) )
                    {
                        SaleModel lSaleModel = StoreManager.SalesContainer.Sales[sale.key];
                        Debug.Log("Modify sale with server data: " + sale.key);
                        lSaleModel.saleStartDate = sale.startDate;
                        lSaleModel.saleEndDate = sale.endDate;
                        // The existing entries are copied out first because ProductsOnSale is
                        // cleared and rebuilt under possibly new keys, and changing it while
                        // enumerating it would throw.
                        List<SaleProductEntryModel> lExistingProductEntries = new List<SaleProductEntryModel>();
                        foreach( KeyValuePair<string, SaleProductEntryModel> lProductEntry in lSaleModel.ProductsOnSale )
                        {
                            lExistingProductEntries.Add(lProductEntry.Value);
                        }
                        
                        lSaleModel.ProductsOnSale.Clear();

                        int lCount = lExistingProductEntries.Count;
                        // Server products are paired with existing entries by position, in the
                        // order ProductsOnSale enumerated. The loop stops at the shorter list. For
                        // example, 3 local entries and 2 server products leave ProductsOnSale with
                        // 2 entries, and the third local entry is dropped.
                        for( int i = 0, max = sale.products.Count; i < lCount && i < max; ++i )
                        {
                            StoreServerData.Product lServerSaleProduct = sale.products[i];
                            SaleProductEntryModel lExistingEntry = lExistingProductEntries[i];
                            // If the server names a product id that is not in Products, the entry
                            // keeps its old target, replacement and percentages, but it is still
                            // re-added.
                            if( StoreManager.Products.ContainsKey(lServerSaleProduct.id) == true )
                            {
                                lExistingEntry.TargetProductId = lServerSaleProduct.id;
                                lExistingEntry.ReplacementProductId = lServerSaleProduct.replacementId;
                                lExistingEntry.PercentDiscount = (float)lServerSaleProduct.percentDiscount;
                                lExistingEntry.PayoutIncreasePercent = (float)lServerSaleProduct.payoutIncreasePercent;
                            }

                            // The entry is keyed by its possibly new TargetProductId. Add throws
                            // if two entries end up with the same target id.
                            lSaleModel.ProductsOnSale.Add(lExistingEntry.TargetProductId, lExistingEntry);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks for the name in the store bundle, then in the sale bundle, then falls back to the
        /// MissingIcon asset. Only if all of these are absent does it build a sprite from Unity's
        /// white texture, so the caller always gets a sprite.
        /// </summary>
        public Sprite GetProductIconFromString(string iconName)
        {
            if (AssetManager.DoesBundleContainAsset(STORE_BUNDLE, iconName) == true)
            {
                return AssetManager.LoadAsset<Sprite>(STORE_BUNDLE, iconName);
            }
            else if (AssetManager.DoesBundleContainAsset(BUNDLE_ID_STORE_SALE, iconName) == true)
            {
                return AssetManager.LoadAsset<Sprite>(BUNDLE_ID_STORE_SALE, iconName);
            }
            else if (AssetManager.DoesBundleContainAsset(STORE_BUNDLE, MISSING_ICON_ASSET_ID) == true)
            {
                return AssetManager.LoadAsset<Sprite>(STORE_BUNDLE, MISSING_ICON_ASSET_ID);
            }
            else
            {
                return Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), Vector2.zero);
            }
        }

        /// <summary>
        /// The context key is the enum member's name, so Context.Sale1 looks up "Sale1".
        /// </summary>
        public static StoreContextModel TryGetContext(Context context)
        {
            return StoreManager.TryGetContext(context.ToString());
        }

        public static void Show(Context context, string argStoreShowContextString )
        {
            StoreManager.Show(context.ToString(), argStoreShowContextString );
        }

        /// <summary>
        /// The checks run in order. Any payout already at its inventory maximum fails first, for
        /// both real-cash and currency products. A currency product then needs enough balance. A
        /// real-cash product goes straight to the bridge with no dialog. Otherwise the request
        /// either skips the dialog when asked to, or opens one.
        /// </summary>
        protected override void CustomRequestPurchase(StoreProductModel product, string purchaseContextString, string storeShowContext, bool ignoreConfirmationDialog = false)
        {
            FunnelAnalyticsManager.FirePurchaseFunnelEvent( "00200_iap_click", "package", product.ProductId );

            lastPurchaseContext = purchaseContextString;

            MiderelPlayerModel lPlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            // This check also covers real-cash products, so a cash purchase is refused before any
            // store call when one payout is capped.
            if (IsInventoryMaxedForAnyPayouts(lPlayerModel, product) == true)
            {
                StorePurchaseFinalized(product, StorePurchasedFinalizedResult.FAIL_MAX_NUM_INVENTORY_MET);
            }
            else if( (!product.IsRealCashPurchase()) && HasEnoughResourcesForRedemptionPurchase(lPlayerModel, product) == false )
            {
                StorePurchaseFinalized(product, StorePurchasedFinalizedResult.FAIL_INSUFFICIENT_CURRENCY);
            }
            else if (product.IsRealCashPurchase())
            {
                AnalyticsHelper.LogGenericEvent("purchase_proxy", "iap_click", "context", storeShowContext);
                OnPurchaseItemConfirmed(product);
            }
            else if (ignoreConfirmationDialog)
            {
                OnPurchaseItemConfirmed(product);
            }
            else if (currentConfirmationDialog == null)
            {
                currentConfirmationDialog = UIDialogManager.ShowDialog("PurchaseConfirmDialog", product) as PurchaseConfirmDialog;
                // The handlers are attached only when the dialog opened as a
                // PurchaseConfirmDialog. If the cast gives null, the field stays null and nothing
                // further happens for this request.
                if (currentConfirmationDialog != null)
                {
                    currentConfirmationDialog.OnPurchaseConfirmed += OnPurchaseItemConfirmed;
                    currentConfirmationDialog.OnPurchaseCanceled += OnPurchaseItemCanceled;
                }
            }
        }

        private void OnPurchaseItemCanceled(StoreProductModel prodcut)
        {
            CleanUpconfirmationDialog();
        }

        /// <summary>
        /// Returns the sale's replacement id when the active sale for this product names one;
        /// otherwise it returns the product's own id.
        /// </summary>
        private string GetFinalProductIdIncludingSales(StoreProductModel argModel)
        {
            string lResult = argModel.ProductId;
            
            // check sale to see if this product has been replaced
            SaleProductEntryModel lSaleData = StoreManager.SalesContainer.GetSaleDataForProduct(argModel);
            if( lSaleData != null && (String.IsNullOrEmpty(lSaleData.ReplacementProductId) == false) )
            {
                lResult = lSaleData.ReplacementProductId;
            }

            return lResult;
        }

        /// <summary>
        /// Reached from the dialog or directly from CustomRequestPurchase. The dialog is cleaned up
        /// first so its handlers cannot fire twice.
        /// </summary>
        private void OnPurchaseItemConfirmed(StoreProductModel product)
        {
            CleanUpconfirmationDialog();

            if(product != null)
            {
                if (product.IsRealCashPurchase())
                {
                    // ------------------------------
                    // START WAITING FOR PURCHASE...
                    // ------------------------------
                    UIDialogManager.ShowDialog( "WaitingScrim" );
                    
                    // The store is charged for the replacement product when a sale sets one. The
                    // original id is passed along so the success callback can map the result back
                    // to the catalogue product through originalPurchaseProductId.
                    String lProductToPurchase = GetFinalProductIdIncludingSales( product );
                    iapStoreBridge.BuyProduct(lProductToPurchase, product.ProductId);
                }
                else
                {
                    MiderelPlayerModel lPlayer = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
					// Coin balances are read before BuyMitosisProduct changes them, so the redeem
					// event can report values from both before and after. PaidAmount goes first
					// and Amount second, matching the analytics call's parameter order.
					ulong lPreviousFreeCoins = lPlayer.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins);
					ulong lPreviousPaidCoins = lPlayer.Amount(MiderelInventoryConstants.InventoryItemType.Coins);
                    // Funds are checked again here because confirmation can come later through the
                    // dialog. On success the payouts are applied and the result is finalized.
                    BuyMitosisProduct(lPlayer, product);
					MiderelAnalyticsHelper.LogRedeemCoinsEvent(lPreviousFreeCoins, lPreviousPaidCoins, lPlayer, product, lastPurchaseContext);
					
					List<String> inventoryIDs = new List<String>();
					List<Int32> amounts = new List<Int32>();
					foreach (StoreProductModel.InventoryQuantity item in product.Items)
					{
						inventoryIDs.Add(item.InventoryID);
						amounts.Add((Int32)item.Amount);
					}
					
					AppsFlyerManager.LogRedeem(inventoryIDs.ToArray(), amounts.ToArray(), product.ProductId);
                    
                    // Data is saved whatever the purchase outcome was, including a failure for
                    // insufficient currency.
                    BaseManager<PlayerDataManager>.Instance.SaveData(true);
                }
            }
            else
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "Attempted to purchase a null product!", null);
            }
        }

        /// <summary>
        /// The handlers are removed before the dialog closes so it cannot call back into this
        /// manager. Clearing the field lets the next request open a new dialog.
        /// </summary>
        private void CleanUpconfirmationDialog()
        {
            if (currentConfirmationDialog != null)
            {
                currentConfirmationDialog.OnPurchaseConfirmed -= OnPurchaseItemConfirmed;
                currentConfirmationDialog.OnPurchaseCanceled -= OnPurchaseItemCanceled;
                UIDialogManager.CloseDialog("PurchaseConfirmDialog");
                currentConfirmationDialog = null;
            }
        }

        /// <summary>
        /// Returns true as soon as any payout's inventory type reports IsAtMax. It returns false
        /// for a null player or product, and for a product with no payouts.
        /// </summary>
        public bool IsInventoryMaxedForAnyPayouts(MiderelPlayerModel argPlayerModel, StoreProductModel argProductPurchased)
        {
            bool lResult = false;

            if (argPlayerModel != null && argProductPurchased != null)
            {
                foreach (StoreProductModel.InventoryQuantity lPayout in argProductPurchased.Items)
                {
                    MiderelInventoryConstants.InventoryItemType lItemType = MiderelInventoryConstants.KeyFromString(lPayout.InventoryID);
                    if (argPlayerModel.IsAtMax(lItemType))
                    {
                        lResult = true;
                        break;
                    }
                }
            }

            return lResult;
        }

        /// <summary>
        /// Compares the player's total balance in the product's currency with the sale-adjusted
        /// cost, and passes when they are equal. For example, a cost of 100 against a balance of
        /// 100 returns true. It returns false for null arguments.
        /// </summary>
        private bool HasEnoughResourcesForRedemptionPurchase(MiderelPlayerModel argPlayerModel, StoreProductModel argProductPurchased)
        {
            bool lResult = false;

            if (argPlayerModel != null && argProductPurchased != null)
            {
                ulong lProductCost = GetFinalCostIncludingSale( argProductPurchased );
                MiderelInventoryConstants.InventoryItemType lCurrencyType = MiderelInventoryConstants.KeyFromString(argProductPurchased.Currency);
                ulong lCurrentPlayerResourceBalance = argPlayerModel.TotalAmount(lCurrencyType);
                if (lCurrentPlayerResourceBalance >= lProductCost)
                {
                    lResult = true;
                }
            }

            return lResult;
        }

        /// <summary>
        /// Every branch ends in exactly one StorePurchaseFinalized call, so listeners always learn
        /// the outcome of a currency purchase.
        /// </summary>
        private void BuyMitosisProduct(MiderelPlayerModel argPlayerModel, StoreProductModel argProductPurchased)
        {
            if (argPlayerModel != null && argProductPurchased != null)
            {
                if (HasEnoughResourcesForRedemptionPurchase(argPlayerModel, argProductPurchased))
                {
                    ProcessValidPurchase(argPlayerModel, argProductPurchased);
                    StorePurchaseFinalized(argProductPurchased, StorePurchasedFinalizedResult.SUCCESS);
                }
                else
                {
                    StorePurchaseFinalized(argProductPurchased, StorePurchasedFinalizedResult.FAIL_INSUFFICIENT_CURRENCY);
                }
            }
            else
            {
                StorePurchaseFinalized(argProductPurchased, StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT);
            }
        }

        /// <summary>
        /// This is shared by currency purchases and confirmed IAP purchases. A null player or
        /// product makes it do nothing, including no save.
        /// </summary>
        private void ProcessValidPurchase(MiderelPlayerModel argPlayerModel, StoreProductModel argProductPurchased)
        {
            if (argPlayerModel != null && argProductPurchased != null)
            {
                if( argProductPurchased.IsRealCashPurchase() == false )
                {
                    ulong lTotalCost = GetFinalCostIncludingSale(argProductPurchased);
                    MiderelInventoryConstants.InventoryItemType lResourceType = MiderelInventoryConstants.KeyFromString(argProductPurchased.Currency);
                    // Only currency products are charged here. Real-cash products were paid for
                    // through the store bridge.
                    argPlayerModel.DecreaseAmount(lResourceType, lTotalCost);
                }

                foreach (StoreProductModel.InventoryQuantity lPayout in argProductPurchased.Items)
                {
                    MiderelInventoryConstants.InventoryItemType lPayoutType = MiderelInventoryConstants.KeyFromString(lPayout.InventoryID);

                    // Sale bonuses are applied to each payout separately, using the same sale
                    // entry for the whole product.
                    ulong lTotalOutgoingResources = GetPayoutAmountIncludingSale(lPayout, argProductPurchased);

                    // Real-cash payouts are credited as paid amounts and currency purchases as
                    // ordinary amounts, so the two sources stay apart in the player model.
                    if (argProductPurchased.IsRealCashPurchase())
                    {
                        argPlayerModel.IncreasePaidAmount(lPayoutType, lTotalOutgoingResources);
                    }
                    else
                    {
                        argPlayerModel.IncreaseAmount(lPayoutType, lTotalOutgoingResources);
                    }
                }
                
                // This runs after the payouts, so a custom function such as the piggy product's
                // transfer sees the updated inventory.
                ExecuteCustomPurchaseFunctionForProductID(argProductPurchased.ProductId);

                BaseManager<PlayerDataManager>.Instance.SaveData(true);
            }
        }

        /// <summary>
        /// Without an active sale for the product, the base amount is returned unchanged. With one,
        /// the extra amount comes from the rounding function chosen for this inventory id, given
        /// the base amount and the sale's PayoutIncreasePercent, and is added to the base.
        /// </summary>
        public UInt64 GetPayoutAmountIncludingSale( StoreProductModel.InventoryQuantity argPayout, StoreProductModel argStoreProduct )
        {
            UInt64 lResult = argPayout.Amount;
            SaleProductEntryModel lSaleData = StoreManager.SalesContainer.GetSaleDataForProduct(argStoreProduct);
            if (lSaleData != null)
            {
                lResult = argPayout.Amount + RoundingFunctionContainer.GetRoundingFunction(argPayout.InventoryID, argPayout.Amount, lSaleData.PayoutIncreasePercent);
            }

            return lResult;
        }

        /// <summary>
        /// This is the single end point for every purchase path, whether currency, IAP success, IAP
        /// failure or a rejected request.
        /// </summary>
        private void StorePurchaseFinalized(StoreProductModel argProduct, StorePurchasedFinalizedResult argResult)
        {
			// The waiting scrim is closed for real-cash products and for a null product, because a
			// failure callback whose id is not found arrives here with null.
			if (argProduct != null)
			{
	            if (argProduct.IsRealCashPurchase())
	            {
	                AnalyticsHelper.LogGenericEvent("purchase_proxy", "iap_purchase_confirm", "context", StoreManager.StoreShowContextString);
	                // -----
	                // Close scrim no matter what result is...
	                // -----
	                UIDialogManager.CloseDialog("WaitingScrim");
					
					MiderelPlayerModel lPlayer = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
					// The player is flagged as paid only after a successful real-cash purchase,
					// not after failures or currency purchases.
					if (lPlayer != null && argResult == StorePurchasedFinalizedResult.SUCCESS)
					{
						lPlayer.Paid = true;
					}
	            }
			}
			else
			{
				// -----
                // Close scrim no matter what result is...
                // -----
                UIDialogManager.CloseDialog("WaitingScrim");
			}

            if (argResult != StorePurchasedFinalizedResult.SUCCESS)
            {
                // Every non-success result opens the error dialog with the result value, including
                // the failures decided before any store call.
                UIDialogManager.ShowDialog("PurchaseErrorDialog", argResult);
            }
			
			//Fire any action
			if( OnAnyPurchaseFinalized != null )
			{
				// The event fires after the dialogs are handled and for every result.
				OnAnyPurchaseFinalized(argProduct, argResult);
			}
        }

        public enum StorePurchasedFinalizedResult
        {
            SUCCESS,
            FAIL_INSUFFICIENT_CURRENCY,
            FAIL_IAP_STORE_FAILED,
            FAIL_INVALID_PLAYER_OR_PRODUCT,
            FAIL_MAX_NUM_INVENTORY_MET,
            FAIL_PRODUCT_DISABLED_BY_ITEM_OWNERSHIP,
        }

        /// <summary>
        /// Each subscription here must be matched in DeregisterIapStoreListeners. Otherwise
        /// callbacks keep reaching a disposed manager.
        /// </summary>
        private void RegisterIapStoreListeners()
        {
            iapStoreBridge.OnStorePurcahseSuccess += HandleOnIapStorePurcahseSuccess;
            iapStoreBridge.OnStorePurchaseFailed += HandleOnIapStorePurchaseFailed;
        }

        private void DeregisterIapStoreListeners()
        {
            iapStoreBridge.OnStorePurcahseSuccess -= HandleOnIapStorePurcahseSuccess;
            iapStoreBridge.OnStorePurchaseFailed -= HandleOnIapStorePurchaseFailed;
        }

        /// <summary>
        /// The product is looked up by the id the store reports, which is the id that was actually
        /// bought. If that id is not found, null goes on to StorePurchaseFinalized.
        /// </summary>
        private void HandleOnIapStorePurchaseFailed(MitosisIAPProduct arg1, MitosisIAPPurchaseFailureReason arg2)
        {
            StoreProductModel lProduct = GetProductFromId(arg1.definition.id);
            StorePurchaseFinalized(lProduct, StorePurchasedFinalizedResult.FAIL_IAP_STORE_FAILED);
        }

        private void HandleOnIapStorePurcahseSuccess(MitosisIAPProduct arg1)
        {
            // The success dialog opens before the product is resolved, so it also appears when the
            // lookup then fails and the error dialog follows.
            UIDialogManager.ShowDialog("PurchaseSuccessDialog");

            // The lookup uses the original catalogue id passed to BuyProduct, so the catalogue
            // product's payouts are credited even when a sale replacement was bought.
            StoreProductModel lProduct = GetProductFromId(arg1.definition.originalPurchaseProductId);
			MiderelPlayerModel lPlayer = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
			// These are the balances before the payouts are credited; the purchase event reports
			// them along with the updated player.
			ulong lPreviousFreeCoins = lPlayer.PaidAmount(MiderelInventoryConstants.InventoryItemType.Coins);
			ulong lPreviousPaidCoins = lPlayer.Amount(MiderelInventoryConstants.InventoryItemType.Coins);
            // A null product is ignored inside ProcessValidPurchase and then finalized as invalid
            // below.
            ProcessValidPurchase(lPlayer, lProduct);
            if (lProduct != null)
            {
                // Analytics reports the replacement product when a sale swapped one in, because
                // that is what the store charged for.
                StoreProductModel lActualProductPurchasedIncludingSale = TryGetPossibleReplacement(lProduct.ProductId);
                if (lActualProductPurchasedIncludingSale == null)
                {
                    MiderelAnalyticsHelper.LogPurchaseEvent(lPreviousFreeCoins, lPreviousPaidCoins, lPlayer, lProduct, lastPurchaseContext);
                }
                else
                {
                    MiderelAnalyticsHelper.LogPurchaseEvent(lPreviousFreeCoins, lPreviousPaidCoins, lPlayer, lActualProductPurchasedIncludingSale, lastPurchaseContext);
                }

				List<String> inventoryIDs = new List<String>();
				List<Int32> amounts = new List<Int32>();
				foreach (StoreProductModel.InventoryQuantity item in lProduct.Items)
				{
					inventoryIDs.Add(item.InventoryID);
					amounts.Add((Int32)item.Amount);
				}

				AppsFlyerManager.LogPurchase(lProduct.Cost, amounts.ToArray(), inventoryIDs.ToArray(), lProduct.ProductId);
				
                StorePurchaseFinalized(lProduct, StorePurchasedFinalizedResult.SUCCESS);
            }
            else
            {
                StorePurchaseFinalized(lProduct, StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT);
            }
        }
        
        /// <summary>
        /// Returns the replacement product named by the active sale for this id, or null when there
        /// is no sale, no replacement id, or no such product.
        /// </summary>
        private StoreProductModel TryGetPossibleReplacement( String originalProductId )
        {
            StoreProductModel lResult = null;
            
            SaleProductEntryModel lSaleData = StoreManager.SalesContainer.GetSaleDataForProduct(originalProductId);
            if( lSaleData != null && ( String.IsNullOrEmpty(lSaleData.ReplacementProductId) == false ) )
            {
                lResult = BaseManager<StoreManager>.Instance.GetProductFromId(lSaleData.ReplacementProductId);
            }

            return lResult;
        }
        
        /// <summary>
        /// The comparison is exact and case-sensitive. Unknown ids return an empty string, and a
        /// null id throws.
        /// </summary>
        public String GetStoreIconForInventoryKey(String argInventoryItemID)
        {
            if (argInventoryItemID.Equals( "Coins" ))
            {
                return "Store_Icon_Coin";
            }
            else if( argInventoryItemID.Equals( "radial_boost" ) )
            {
                return "Store_Icon_Radial";
            }
            else if( argInventoryItemID.Equals( "linear_boost" ) )
            {
                return "Store_Icon_Linear";
            }
            else if( argInventoryItemID.Equals( "rainbow_boost" ) )
            {
                return "Store_Icon_Rainbow";
            }
            else if( argInventoryItemID.Equals( "shuffle_boost" ) )
            {
                return "Store_Icon_Shuffle";
            }
            else if( argInventoryItemID.Equals( "slingshot_boost" ) )
            {
                return "Store_Icon_Slingshot";
            }
            
            return String.Empty;
        }

        /// <summary>
        /// This uses the same ids as GetStoreIconForInventoryKey, and an unknown id also gives an
        /// empty string.
        /// </summary>
        public String GetDisplayNameForInventoryKey(String argInventoryItemID)
        {
            if (argInventoryItemID.Equals( "Coins" ))
            {
                return "Coins";
            }
            else if( argInventoryItemID.Equals( "radial_boost" ) )
            {
                return "Radial Boost";
            }
            else if( argInventoryItemID.Equals( "linear_boost" ) )
            {
                return "Linear Boost";
            }
            else if( argInventoryItemID.Equals( "rainbow_boost" ) )
            {
                return "Rainbow Boost";
            }
            else if( argInventoryItemID.Equals( "shuffle_boost" ) )
            {
                return "Shuffle";
            }
            else if( argInventoryItemID.Equals( "slingshot_boost" ) )
            {
                return "Slingshot";
            }

            return String.Empty;
        }

        // NESTED DECLARATIONS ====================================================================
        // ========================================================================================
        public enum Context
        {
            /// <summary>
            /// TryGetContext and Show use each member's name, through ToString, as the store
            /// context key, so renaming a member changes the key it looks up.
            /// </summary>
            Coins,
            Hearts,
            Linears,
            Radials,
            Rainbows,
            Bundles,
            Slingshots,
            Shuffles,
            Sale1,
            Sale2,
            Sale3
        }
    }
}
