/*
 * Connects the game's store code to Unity IAP behind IStorePlatformBridge. Wrapper classes copy
 * Unity's product, definition, payout and metadata objects into Mitosis types, and
 * MitosisStoreEnumFactory maps Unity's failure enums onto Mitosis ones. UnityIAPStoreBridge builds
 * the product configuration and starts Unity IAP, which calls back into its IStoreListener
 * methods; those store the controller, wrap purchases and failures, and raise the bridge's events.
 * The original purchase id held in one field is attached to each product reported, and consumable
 * receipts are posted to the Purchases endpoint.
 */
using Mitosis;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Copies a Unity PayoutDefinition field by field; a null argument leaves every field at its
/// default.
/// </summary>
public class MitosisIAPPayoutDefinition
{
    public MitosisIAPPayoutDefinition()
    {
    }

    public MitosisIAPPayoutDefinition(PayoutDefinition argUnityPayoutDefinition)
    {
        if(argUnityPayoutDefinition != null)
        {
            data = argUnityPayoutDefinition.data;
            quantity = argUnityPayoutDefinition.quantity;
            subtype = argUnityPayoutDefinition.subtype;
            type = argUnityPayoutDefinition.type;
            typeString = argUnityPayoutDefinition.typeString;
        }
    }

    public string data { get; set; }

    public double quantity { get; set; }

    public string subtype { get; set; }

    public PayoutType type { get; set; }

    /// <summary>
    /// Settable only through the copying constructor.
    /// </summary>
    public string typeString { get; private set; }
}

public class MitosisIAPProductDefinition
{
    public MitosisIAPProductDefinition()
    {
        // Starts with an empty payout and an empty payout sequence so callers can fill in id and
        // other fields without null checks; DebugStoreBridge and BuyProduct's fallback set
        // definition.id this way.
        payout = new MitosisIAPPayoutDefinition();
        payouts = new LinkedList<MitosisIAPPayoutDefinition>();
    }

    public MitosisIAPProductDefinition(ProductDefinition argUnityProductDefinition)
    {
        // The payouts are copied into a new list, so the wrapper does not share Unity's
        // collection. With a null definition the list stays empty and payout gets a blank
        // definition.
        List<MitosisIAPPayoutDefinition> lNewPayouts = new List<MitosisIAPPayoutDefinition>();

        if (argUnityProductDefinition != null)
        {
            enabled = argUnityProductDefinition.enabled;
            id = argUnityProductDefinition.id;
            payout = new MitosisIAPPayoutDefinition(argUnityProductDefinition.payout);
            storeSpecificId = argUnityProductDefinition.storeSpecificId;
            type = argUnityProductDefinition.type;

            foreach (PayoutDefinition lPayout in argUnityProductDefinition.payouts)
            {
                lNewPayouts.Add(new MitosisIAPPayoutDefinition(lPayout));
            }
        }
        else
        {
            payout = new MitosisIAPPayoutDefinition();
        }

        payouts = lNewPayouts;
    }

    public bool enabled { get; set; }

    public string id { get; set; }

    /// <summary>
    /// Never filled from Unity's definition; the bridges set it afterwards to the id their caller
    /// passed as the original purchase.
    /// </summary>
    public string originalPurchaseProductId { get; set; }

    public MitosisIAPPayoutDefinition payout { get; private set; }

    public IEnumerable<MitosisIAPPayoutDefinition> payouts { get; private set; }

    public string storeSpecificId { get; set; }

    public ProductType type { get; set; }
}

public class MitosisIAPProductMetaData
{
    /// <summary>
    /// A null metadata argument leaves all fields unset, including localizedPrice at zero.
    /// </summary>
    public MitosisIAPProductMetaData(ProductMetadata argUnityProductMetaData)
    {
        if (argUnityProductMetaData != null)
        {
            isoCurrencyCode = argUnityProductMetaData.isoCurrencyCode;
            localizedDescription = argUnityProductMetaData.localizedDescription;
            localizedPrice = argUnityProductMetaData.localizedPrice;
            localizedPriceString = argUnityProductMetaData.localizedPriceString;
            localizedTitle = argUnityProductMetaData.localizedTitle;
        }
    }

    public MitosisIAPProductMetaData()
    {
    }

    public string isoCurrencyCode { get; set; }

    public string localizedDescription { get; set; }

    public decimal localizedPrice { get; set; }

    public string localizedPriceString { get; set; }

    public string localizedTitle { get; set; }
}

public class MitosisIAPProduct
{
    public MitosisIAPProduct()
    {
        definition = new MitosisIAPProductDefinition();
        metadata = new MitosisIAPProductMetaData();
    }

    /// <summary>
    /// With a null product every plain field keeps its default and definition and metadata are
    /// blank objects, so listeners can still read product.definition without a null check.
    /// </summary>
    public MitosisIAPProduct(Product argUnityProduct)
    {
        if (argUnityProduct != null)
        {
            availableToPurchase = argUnityProduct.availableToPurchase;
            definition = new MitosisIAPProductDefinition(argUnityProduct.definition);
            metadata = new MitosisIAPProductMetaData(argUnityProduct.metadata);
            hasReceipt = argUnityProduct.hasReceipt;
            receipt = argUnityProduct.receipt;
            transactionID = argUnityProduct.transactionID;
        }
        else
        {
            definition = new MitosisIAPProductDefinition();
            metadata = new MitosisIAPProductMetaData();
        }
    }

    public bool availableToPurchase { get; set; }

    public MitosisIAPProductDefinition definition { get; set; }

    /// <summary>
    /// Only the constructor that copies a Unity product can set hasReceipt.
    /// </summary>
    public bool hasReceipt { get; private set; }

    public MitosisIAPProductMetaData metadata { get; set; }

    public string receipt { get; set; }

    public string transactionID { get; set; }
}

public class MitosisStoreEnumFactory
{
    #region Public Static Methods
    /// <summary>
    /// Each listed Unity reason maps to the Mitosis member of the same name; any value not listed
    /// becomes Unknown.
    /// </summary>
    public static MitosisIAPPurchaseFailureReason ConvertEnum(PurchaseFailureReason argUntiyFailure)
    {
        switch(argUntiyFailure)
        {
            case PurchaseFailureReason.PurchasingUnavailable:
                return MitosisIAPPurchaseFailureReason.PurchasingUnavailable;
            case PurchaseFailureReason.ExistingPurchasePending:
                return MitosisIAPPurchaseFailureReason.ExistingPurchasePending;
            case PurchaseFailureReason.ProductUnavailable:
                return MitosisIAPPurchaseFailureReason.ProductUnavailable;
            case PurchaseFailureReason.SignatureInvalid:
                return MitosisIAPPurchaseFailureReason.SignatureInvalid;
            case PurchaseFailureReason.UserCancelled:
                return MitosisIAPPurchaseFailureReason.UserCancelled;
            case PurchaseFailureReason.PaymentDeclined:
                return MitosisIAPPurchaseFailureReason.PaymentDeclined;
            case PurchaseFailureReason.DuplicateTransaction:
                return MitosisIAPPurchaseFailureReason.DuplicateTransaction;
            case PurchaseFailureReason.Unknown:
                return MitosisIAPPurchaseFailureReason.Unknown;

            default:
                return MitosisIAPPurchaseFailureReason.Unknown;
        }
    }

    /// <summary>
    /// Only three initialization reasons are mapped; every other value becomes Unkown.
    /// </summary>
    public static MitosisIAPStoreInitFailureReason ConvertEnum(InitializationFailureReason argUnityFailure)
    {
        switch (argUnityFailure)
        {
            case InitializationFailureReason.PurchasingUnavailable:
                return MitosisIAPStoreInitFailureReason.PurchasingUnavailable;
            case InitializationFailureReason.NoProductsAvailable:
                return MitosisIAPStoreInitFailureReason.NoProductsAvailable;
            case InitializationFailureReason.AppNotKnown:
                return MitosisIAPStoreInitFailureReason.AppNotKnown;
            default:
                return MitosisIAPStoreInitFailureReason.Unkown;
        }
    }
    #endregion
}

public class MitosisIAPProductInitData
{
    public MitosisIAPProductInitData(string argid)
    {
        // The one-argument form treats the product as consumable.
        id = argid;
        type = ProductType.Consumable;
    }

    public MitosisIAPProductInitData(string argId, ProductType argType)
    {
        id = argId;
        type = argType;
    }

    public string id { get; private set; }

    public ProductType type { get; private set; }
};

public class UnityIAPStoreBridge : MonoBehaviour, IStoreListener, IStorePlatformBridge
{
    #region Public Fields
    public event Action OnStoreInitializationSuccess;
    public event Action<MitosisIAPStoreInitFailureReason> OnStoreInitializationFailed;
    public event Action<MitosisIAPProduct> OnStorePurcahseSuccess;
    public event Action<MitosisIAPProduct, MitosisIAPPurchaseFailureReason> OnStorePurchaseFailed;
    #endregion

    #region Unity Interface

    // Unity IAP objects 
    private static IStoreController m_StoreController;
    /// <summary>
    /// Static, like the controller above, so every bridge instance sees the same Unity IAP session
    /// once OnInitialized has stored both.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Only one original purchase id is held. Each BuyProduct on an initialized store replaces it,
    /// and every later success or failure callback attaches whatever id is held at that moment.
    /// </summary>
    string cachedOriginalIAPPurchaseId;
    #endregion

    #region Public Methods
    public void Initialize(List<string> consumableIdsToAdd, List<ProductDefinition> storeProducts)
    {
        // Skips configuration once a controller has been stored, so calls after a successful start
        // do nothing and fire no event.
        if (m_StoreController == null)
        {
            ConfigurePurchaseAPI(consumableIdsToAdd, storeProducts);
        }
    }

    public void ConfigurePurchaseAPI(List<string> consumableIdsToAdd, List<ProductDefinition> storeProducts)
    {
        // IsInitialized needs both the controller and the extension provider, which OnInitialized
        // sets together.
        if (IsInitialized())
        {
            return;
        }
        // Products are gathered in order: the default catalog through IAPConfigurationHelper, then
        // the given definitions, then each extra id as a consumable.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());        
        var catalog = ProductCatalog.LoadDefaultCatalog();        

        //setup the products
        IAPConfigurationHelper.PopulateConfigurationBuilder(ref builder, catalog); //populates the builder from the backup catalog

        builder.AddProducts(storeProducts);

        //add consumables (non defined in the catalog)
        for (int i = 0; i < consumableIdsToAdd.Count; i++)
        {
            builder.AddProduct(consumableIdsToAdd[i], ProductType.Consumable);
        }

        // Initialization completes asynchronously; the result arrives through OnInitialized or
        // OnInitializeFailed, not through this method.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyProduct(string argFinalIAPId, string argOriginalPurchaseId)
    {
        if (IsInitialized())
        {
            cachedOriginalIAPPurchaseId = argOriginalPurchaseId;
            // WithID gives null for an unknown id, which sends the request to the failure branch
            // below.
            Product lProduct = m_StoreController.products.WithID(argFinalIAPId);

            if (lProduct != null && lProduct.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", lProduct.definition.id));                
                // The outcome arrives later through ProcessPurchase or OnPurchaseFailed.
                m_StoreController.InitiatePurchase(lProduct);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

                // With a null product the wrapper's definition is blank, so listeners receive the
                // cached original id but no product id.
                MitosisIAPProduct lMitosisIapProduct = new MitosisIAPProduct(lProduct);
                lMitosisIapProduct.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;
                FireStorePurchaseFailed(lMitosisIapProduct, MitosisIAPPurchaseFailureReason.ProductUnavailable);
            }
        }
        else
        {
            // Without a started store there is no Unity product, so a blank one is built and given
            // the requested id before failing with PurchasingUnavailable.
            MitosisIAPProduct lMitosisIapProduct = new MitosisIAPProduct();
            lMitosisIapProduct.definition.id = argFinalIAPId;
            lMitosisIapProduct.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;
            FireStorePurchaseFailed(lMitosisIapProduct, MitosisIAPPurchaseFailureReason.PurchasingUnavailable);
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring is attempted only on iPhone and macOS players; elsewhere it just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback only logs the result; restored transactions themselves reach the app
            // through ProcessPurchase.
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
    #endregion

    #region IStoreListener interface methods

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Storing both objects makes IsInitialized true and lets BuyProduct and RestorePurchases
        // proceed.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        FireStoreInitializationSuccess();
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {        
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // Nothing is stored on failure, so a later Initialize call configures and starts Unity IAP
        // again.
        FireStoreInitializationFailed(MitosisStoreEnumFactory.ConvertEnum(error));        
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // This wrapper serves only to read the receipt for the server request; OnPurchaseSuccess
        // builds its own wrapper for the success event.
        MitosisIAPProduct lMitosisIapProduct = new MitosisIAPProduct(args.purchasedProduct);
        lMitosisIapProduct.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;

        // Only consumables have their receipt sent to the server; other types just raise the
        // success event.
        if (args.purchasedProduct.definition.type == ProductType.Consumable)
        {    
            // Listeners are told of the purchase before the receipt is posted, and the POST gets a
            // null callback, so its reply is not handled here.
            OnPurchaseSuccess(args.purchasedProduct);            
            Debug.Log("UnityeIAPStoreBridge - Consumable");

            PurchaseEndpoint.Request requestdata = new PurchaseEndpoint.Request();
            requestdata.receipt = lMitosisIapProduct.receipt;
            Debug.Log("Receipt " + requestdata.receipt);
            string dataJSON = JsonConvert.SerializeObject(requestdata);

            NetworkManager.POST<PurchaseEndpoint.Response>(NetworkManager.NetworkEndpoints.Purchases(), NetworkManager.APITokenType.Session_Token, dataJSON, 3, null);
        }
        else
        {
            Debug.Log("UnityeIAPStoreBridge - Non Consumable");
            OnPurchaseSuccess(args.purchasedProduct);
        }

        // Returning Complete tells Unity IAP the transaction is finished, so it is not kept
        // pending for a later ProcessPurchase call.
        return PurchaseProcessingResult.Complete;         
    }

    private void OnPurchaseSuccess(Product lProduct)
    {
        Debug.Log("UnityeIAPStoreBridge - OnPurchaseSuccess");

        MitosisIAPProduct lMitosisIapProduct = new MitosisIAPProduct(lProduct);
        lMitosisIapProduct.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;
        // The analytics funnel event is sent with the product id before listeners are notified.
        FunnelAnalyticsManager.FirePurchaseFunnelEvent("00400_iap_native_confirm", "package", lMitosisIapProduct.definition.id);
        FireStorePurchaseSuccess(lMitosisIapProduct);
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("UnityeIAPStoreBridge - OnPurchaseFailed");
        
        MitosisIAPProduct lMitosisIapProduct = new MitosisIAPProduct(product);
        lMitosisIapProduct.definition.originalPurchaseProductId = cachedOriginalIAPPurchaseId;

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));        
        // Unity's reason is mapped through MitosisStoreEnumFactory, so listeners see the same enum
        // as with DebugStoreBridge.
        FireStorePurchaseFailed(lMitosisIapProduct, MitosisStoreEnumFactory.ConvertEnum(failureReason));
        
    }

    #endregion

    #region Private Methods
    private void FireStoreInitializationSuccess()
    {
        // Each Fire method checks for subscribers first, since invoking an event with no handlers
        // attached would throw on the null delegate.
        if (OnStoreInitializationSuccess != null)
        {
            OnStoreInitializationSuccess();
        }
    }

    private void FireStoreInitializationFailed(MitosisIAPStoreInitFailureReason argFailReason)
    {
        if (OnStoreInitializationFailed != null)
        {
            OnStoreInitializationFailed(argFailReason);
        }
    }

    private void FireStorePurchaseSuccess(MitosisIAPProduct argPurchaseEventArgs)
    {
        if (OnStorePurcahseSuccess != null)
        {
            OnStorePurcahseSuccess(argPurchaseEventArgs);
        }
    }

    private void FireStorePurchaseFailed(MitosisIAPProduct argProduct, MitosisIAPPurchaseFailureReason argFailureReason )
    {
        if (OnStorePurchaseFailed != null)
        {
            OnStorePurchaseFailed(argProduct, argFailureReason);
        }
    }
    #endregion
}
