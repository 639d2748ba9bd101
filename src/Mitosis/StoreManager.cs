/*
 * Holds the store catalogue as static state loaded from the "storedata" bundle: a store model,
 * regular and sale manifests, and dictionaries of products by id and contexts by name. Initialize
 * must run first; it loads data, moves State to RedemptionOnly, runs the subclass setup and hands
 * real-cash product ids to the platform bridge. Server data can later rewrite contexts' product
 * lists through SetServerData, which reloads everything and then applies the overrides. Subclasses
 * supply bundle loading, icons, purchase handling and their own override step through abstract and
 * virtual hooks, and static entry points such as Show and RequestPurchase route through the
 * singleton instance.
 */
namespace Mitosis {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Purchasing;
    using UnityEngine.UI;


    public abstract class StoreManager : BaseManager<StoreManager> {
    protected StoreManager() { }

    /// <summary>
    /// Asset names inside the "storedata" bundle that LoadData reads as JSON.
    /// </summary>
    public const string DEVICE_STORE_MODEL = "StoreModel";
    public const string DEVICE_STORE_MANIFEST = "StoreManifest";
    public const string DEVICE_SALE_MANIFEST = "StoreSaleManifest";

		/// Serverside data about what stuff should show up in the store
    private static StoreServerData _serverData;

    public static StoreModel Model { get; protected set; }

    public static StoreManifest StoreManifest { get; protected set; }

    public static StoreManifest SaleManifest { get; protected set; }

    public static SaleContainerModel SalesContainer { get; protected set; }

    public static Dictionary<string,StoreProductModel> Products { get; protected set;}

    public static Dictionary<string, StoreContextModel> ContextModels { get; protected set;}

    public enum StoreState {
      Disabled,
      RedemptionOnly,
      Enabled
    }

    /// <summary>
    /// Only Initialize (RedemptionOnly) and CustomDispose (Disabled) assign this in the class.
    /// </summary>
    public static StoreState State { get; private set; }

    // used to log which store was opened when making a purchase
    protected static string StoreShowContextString = string.Empty;

    /// <summary>
    /// Set by Initialize and used there to register product ids.
    /// </summary>
    protected IStorePlatformBridge iapStoreBridge = null;

    public enum StorePurchasedFinalizedResult {
        SUCCESS,
        FAIL_INSUFFICIENT_CURRENCY,
        FAIL_IAP_STORE_FAILED,
        FAIL_INVALID_PLAYER_OR_PRODUCT,
        FAIL_MAX_NUM_INVENTORY_MET,
        FAIL_PRODUCT_DISABLED_BY_ITEM_OWNERSHIP
    }
    #region Public Static

    // Main entrypoint - needs to called explicitly on game start
    public static void Initialize (IStorePlatformBridge argStoreBridge) {

      // The bridge is kept on the singleton instance rather than statically.
      BaseManager<StoreManager>.Instance.iapStoreBridge = argStoreBridge;

      LoadData();

      // Set even when LoadData returned false.
      State = StoreState.RedemptionOnly;

      BaseManager<StoreManager>.Instance.CustomInitialize();

	    // Used to init the IAP Bridge - allows the current store implementation to give on camera purchase providers the right products to ask about
			List<ProductDefinition> extData = new List<ProductDefinition>();
      // Only products reporting IsRealCashPurchase are passed; while Products is still null the
      // bridge gets an empty list.
      List<string> productIds = new List<string>();
      if( Products != null ) {
        foreach (StoreProductModel prod in Products.Values) {
          if (prod.IsRealCashPurchase()) {
            productIds.Add(prod.ProductId);
          }
        }
      }

      // extData is passed empty.
      BaseManager<StoreManager>.Instance.iapStoreBridge.Initialize(productIds, extData);
    }

    /// <summary>
    /// Subclass bundles are unloaded first; then the model and manifests become null while the
    /// Products dictionary is cleared and kept.
    /// </summary>
    protected override void CustomDispose()
    {
      CustomUnloadStoreBundles();

      StoreManager.Model = null;
      StoreManager.StoreManifest = null;
      StoreManager.SaleManifest = null;
      StoreManager.Products.Clear();
      State = StoreState.Disabled;
    }

    /// <summary>
    /// Returns true only when all three JSON assets load; on a partial failure the previous model,
    /// manifests and dictionaries stay in place. CustomLoadStoreBundles and any cached server
    /// overrides run either way.
    /// </summary>
    public static bool LoadData()
    {
      StoreModel storeModel = null;
      StoreManifest manifest = null;
      StoreManifest onSaleManifest = null;

      AssetManager.LoadBundle("storedata");
      storeModel = AssetManager.LoadJson<StoreModel>("storedata", StoreManager.DEVICE_STORE_MODEL);
      manifest = AssetManager.LoadJson<StoreManifest> ("storedata", StoreManager.DEVICE_STORE_MANIFEST);
      onSaleManifest = AssetManager.LoadJson<StoreManifest> ("storedata", StoreManager.DEVICE_SALE_MANIFEST);

      bool ret = false;
      if (storeModel != null && manifest != null && onSaleManifest != null) {
        Model = storeModel;
        StoreManifest = manifest;
        SaleManifest = onSaleManifest;

        BuildDictionaries();

        ret = true;
      }

      BaseManager<StoreManager>.Instance.CustomLoadStoreBundles();

      // Cached server overrides are reapplied on every load, after the dictionaries are rebuilt,
      // so they sit on top of the data just read.
      if (_serverData != null) {
        OverrideData(_serverData);

        BaseManager<StoreManager>.Instance.CustomOverrideData(_serverData);
      }

      return ret;
    }

    /// The main use of serverside data is to potentially override store
    /// context data for specific users.
    public static void SetServerData(StoreServerData data)
    {
      // The first call always stores and reloads; later calls reload only when Equals reports the
      // data differs from the cached copy.
      if (_serverData == null || !_serverData.Equals(data)) {
        _serverData = data;

        LoadData(); //refresh current data
      }
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so a product id present in both manifests, or a
    /// repeated context name, stops the build with an exception.
    /// </summary>
    private static void BuildDictionaries()
    {
      Products = new Dictionary<string, StoreProductModel>();
      foreach (var product in StoreManifest.Products) {
        Products.Add (product.ProductId, product);
      }
      foreach (var product in SaleManifest.Products) {
        Products.Add(product.ProductId, product);
      }

      ContextModels = new Dictionary<string, StoreContextModel>();
      foreach (StoreContextModel context in Model.Contexts) {
        ContextModels.Add (context.ContextName, context);
      }
    }

    /// <summary>
    /// Skips server contexts with no matching StoreContextModel or an empty product list.
    /// </summary>
    private static void OverrideData(StoreServerData data)
    {
      if (data.contexts == null) {
        return;
      }

      foreach (var context in data.contexts) {
        StoreContextModel model = TryGetContext(context.key);
        if (model == null || context.products == null || context.products.Count == 0) {
          continue;
        }

        int maxContext = model.Products.Length;
        int maxData = context.products.Count;

        // Walks only slots both sides have; a slot takes the server id and discount only if that
        // id is already a known product, otherwise it keeps its loaded values.
        for (int i = 0; i < maxContext && i < maxData; i++) {
          var product = context.products[i];
          if (Products.ContainsKey(product.id)) {
            model.Products[i].ProductId = product.id;
            model.Products[i].PercentageOff = product.percentDiscount;
          }
        }

        // Resize the array if there aren't enough sales products available.
        if (maxData < maxContext) {
          // Truncates to the server count. Example: 4 slots and 2 server products updates slots 0
          // to 1 and shrinks the array to 2; 6 server products updates all 4 slots, ignores the
          // extra 2 and leaves the size at 4.
          Array.Resize(ref model.Products, maxData);
        }
      }
    }

    /// <summary>
    /// Only contexts named Sale1, Sale2 and Sale3 are gated, each by its matching criteria on
    /// Model; any other name counts as enabled.
    /// </summary>
    public static bool IsContextEnabled(StoreContextModel context)
    {
      switch(context.ContextName) {
      case "Sale1":
        return IsSaleEnabled(StoreManager.Model.Sale1);


      case "Sale2":
        return IsSaleEnabled(StoreManager.Model.Sale2);


      case "Sale3":
        return IsSaleEnabled(StoreManager.Model.Sale3);


      }

      return true;
    }

    /// <summary>
    /// Enabled gives true; DateRange gives true only strictly inside the epoch window; Campaign and
    /// any other value give false.
    /// </summary>
    static private bool IsSaleEnabled(StoreSaleCriteriaModel sale)
    {
      switch (sale.Enablement)
      {
      case StoreSaleCriteriaModel.SaleEnablement.Enabled:
        return true;

      case StoreSaleCriteriaModel.SaleEnablement.DateRange:
        // Both bounds are excluded. Example: EpochStart 100 and EpochEnd 200 enable the sale at
        // time 150 but not at 100 or 200.
        int time = Core.EpochTime();
        if (time > sale.EpochStart && time < sale.EpochEnd) {
          return true;
        }
        break;

      case StoreSaleCriteriaModel.SaleEnablement.Campaign:
        break;
      }
      return false;
    }

    /// <summary>
    /// Returns null rather than throwing for an unknown name or before the dictionaries exist.
    /// </summary>
    public static StoreContextModel TryGetContext(string contextString)
    {
      if (ContextModels != null && ContextModels.ContainsKey (contextString)) {
        return ContextModels [contextString];
      }

      return null;
    }

    // Main entrypoint to show a store specifying the context name.  Context must exist in the manifest
    public static void Show (string contextString, string argStoreShowAnalyticsContextString)
    {
      // The analytics string is saved before the Disabled check, so even a refused show changes
      // the context later passed to CustomRequestPurchase.
      StoreShowContextString = argStoreShowAnalyticsContextString;

      // RedemptionOnly still lets the store open; only Disabled blocks it.
      if (State == StoreState.Disabled) {
        return;
      }

      var context = TryGetContext(contextString);

      if (context == null) {
        Debug.LogWarning("[StoreManager] Show: Context not found: " + contextString);
        return;
      }

      BaseManager<StoreManager>.Instance.LogShowEvent( context, argStoreShowAnalyticsContextString );

      // The context is handed to the dialog as its single input parameter.
      object[] inputParams =
      {
        context
      };

      UIDialogManager.ShowDialog("CombinedStoreDialog", inputParams);
    }

    // ignoreConfirmationDialog should ONLY be set true, if my_bazaar device payload
    // validation has already been done else where prior to invoking this.
    public static void RequestPurchase (string productID, string purchaseContextString, bool ignoreConfirmationDialog = false) {

       // The dictionary indexer throws KeyNotFoundException when productID is not in Products.
       StoreProductModel productPurchased = StoreManager.Products[productID];

       //Some Store products are items rather than currency.  Don't want to mix them up
       if( productPurchased.Currency == "Cash") {
      // Only products whose Currency is exactly "Cash" log a checkout, with each item's inventory
      // id and amount, cast to int, in parallel arrays.
      List<string> iapProductIDs = new List<string>();
          List<int> iapProductCounts = new List<int>();

          foreach (StoreProductModel.InventoryQuantity quantity in StoreManager.Products[productID].Items) {
          iapProductIDs.Add(quantity.InventoryID);
          iapProductCounts.Add((int)quantity.Amount);
          }
          AppsFlyerManager.LogCheckout(productID, StoreManager.Products[productID].Cost, iapProductCounts.ToArray(), iapProductIDs.ToArray());
       }
       // The subclass receives both the purchase context passed here and the show context saved by
       // the last Show call.
       BaseManager<StoreManager>.Instance.CustomRequestPurchase(productPurchased, purchaseContextString, StoreShowContextString, ignoreConfirmationDialog);
    }

    public static Sprite GetContextIcon(StoreContextModel context)
    {
      return BaseManager<StoreManager>.Instance.CustomContextIcon(context);
    }

    public static Sprite GetProductIcon(StoreProductLayoutModel layout)
    {
      return BaseManager<StoreManager>.Instance.CustomGetProductIcon(layout);
    }

    #endregion

    #region Protected Instance
    /// <summary>
    /// Maps product ids to callbacks; ExecuteCustomPurchaseFunctionForProductID runs the matching
    /// one.
    /// </summary>
    protected Dictionary<string, Action> CustomPurchaseFunctions = new Dictionary<string, Action>();

    protected abstract void CustomLoadStoreBundles();
    protected abstract void CustomUnloadStoreBundles();
    protected abstract void CustomInitialize();

    protected abstract Sprite CustomContextIcon(StoreContextModel context);

    protected abstract void CustomOverrideData(StoreServerData data);

    /// <summary>
    /// The base does nothing; subclasses implement the actual purchase flow.
    /// </summary>
    protected virtual void CustomRequestPurchase(StoreProductModel product, string triggerGoName, string storeShowContextString, bool ignoreConfirmationDialog = false)
    {
    }

    protected abstract Sprite CustomGetProductIcon(StoreProductLayoutModel layout);
    #endregion
    #region Public Instance

    /// <summary>
    /// Returns null for a null, empty or unknown id.
    /// </summary>
    public StoreProductModel GetProductFromId(string productId)
    {
      StoreProductModel product = null;

      if (!string.IsNullOrEmpty(productId)) {
        if (Products.ContainsKey(productId)) {
          product = Products[productId];
        }
      }
      return product;
    }

    /// <summary>
    /// An id with no registered callback does nothing.
    /// </summary>
    public void ExecuteCustomPurchaseFunctionForProductID(string productId)
    {
      if (CustomPurchaseFunctions != null && CustomPurchaseFunctions.ContainsKey(productId)) {
        CustomPurchaseFunctions[productId]();
      }
    }

    /// <summary>
    /// Does nothing when campaign data is absent or the id is unknown.
    /// </summary>
    public static void DisableCampaign(string campaignIdToDisable)
    {
      if (CampaignManager.CampaignData != null && CampaignManager.CampaignData.Campaigns.ContainsKey(campaignIdToDisable)) {
        CampaignManager.CampaignData.Campaigns[campaignIdToDisable].isDisabled = true;
      }
    }

    /// <summary>
    /// Both keys must exist or nothing changes. The source's TotalAmount is removed from it and
    /// added to the target through IncreaseAmount, which adds unpaid funds; example: a total of 50
    /// in the source leaves the target 50 higher in unpaid funds.
    /// </summary>
    public static void InventoryTransfer(string outofInventoryKey, string intoInventoryKey) {

      BasePlayerModel basePlayerModel = PlayerDataManager.BasePlayerModel;
      if (basePlayerModel != null && basePlayerModel.InventoryData != null) {
        if (basePlayerModel.InventoryData.ContainsKey(outofInventoryKey) && basePlayerModel.InventoryData.ContainsKey(intoInventoryKey) ) {
          ulong amount = basePlayerModel.InventoryData[outofInventoryKey].TotalAmount();

          basePlayerModel.InventoryData[outofInventoryKey].DecreaseAmount(amount);
          basePlayerModel.InventoryData[intoInventoryKey].IncreaseAmount(amount);
        }
      }
    }

    /// Gets the final base price in "currency" for a product, taking into account any sales active between all current contexts.
    public ulong GetFinalCostIncludingSale(StoreProductModel argProductPurchased)
    {
      // Starts from the product's own cost, cast to ulong.
      ulong priceFinal = (ulong)argProductPurchased.Cost;

      // With no sale data for the product, the original cost is returned unchanged.
      SaleProductEntryModel saleData = StoreManager.SalesContainer.GetSaleDataForProduct(argProductPurchased);

      if (saleData != null) {
        // A replacement product takes precedence over a percentage; if its id is not found, the
        // original cost stands.
        if (!string.IsNullOrEmpty(saleData.ReplacementProductId)) {
          // Override the cost with the absolute cost of the new product.
          StoreProductModel productReplacement = BaseManager<StoreManager>.Instance.GetProductFromId(saleData.ReplacementProductId);
          if(productReplacement != null) {
            priceFinal = (ulong)productReplacement.Cost;
          }
        }
        else {
          // The value the rounding function returns for this currency, price and discount is
          // subtracted from the price.
          priceFinal -= RoundingFunctionContainer.GetRoundingFunction(argProductPurchased.Currency, priceFinal, saleData.PercentDiscount);
        }
      }

      return priceFinal;
    }

    // Overriden in the inheriting application to log any show event
    protected virtual void LogShowEvent(StoreContextModel contextModel, string argStoreShowAnalyticsContextString)
    {
    }

    #endregion

		}
}
