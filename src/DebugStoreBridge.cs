/*
 * Stands in for a real store behind IStorePlatformBridge, answering initialization and purchase
 * requests with events whose outcome is set by two public flags. Initialize reports success or
 * failure at once. BuyProduct stores the requested ids and schedules DelayedBuyProduct through
 * Updater; that method builds a product from those ids, clears them and raises the purchase
 * result. The cached ids are the only state shared between the two calls, so just one purchase can
 * be in flight.
 */
using Mitosis;
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

public class DebugStoreBridge : IStorePlatformBridge
{
    public event Action OnStoreInitializationSuccess;
    public event Action<MitosisIAPStoreInitFailureReason> OnStoreInitializationFailed;
    public event Action<MitosisIAPProduct> OnStorePurcahseSuccess;
    public event Action<MitosisIAPProduct, MitosisIAPPurchaseFailureReason> OnStorePurchaseFailed;

    /// <summary>
    /// Both flags are read at each call, so flipping either one at runtime changes the next result.
    /// </summary>
    public bool shouldAlwaysFailInit;
    public bool shouldAlwaysFailPurchase;

    private string cachedID = string.Empty;
    private string cachedOriginalPurchaseId = string.Empty;

    public DebugStoreBridge()
    {
        shouldAlwaysFailInit = false;
        shouldAlwaysFailPurchase = false;
    }

    public DebugStoreBridge(bool argShouldAlwaysFailInit, bool argShouldAlwaysFailPurchase)
    {
        shouldAlwaysFailInit = argShouldAlwaysFailInit;
        shouldAlwaysFailPurchase = argShouldAlwaysFailPurchase;
    }

    #region Public Methods
    public void Initialize(List<string> consumableProductIds, List<UnityEngine.Purchasing.ProductDefinition> additionalProducts)
    {
        if(shouldAlwaysFailInit)
        {
            FireStoreInitializationFailed(MitosisIAPStoreInitFailureReason.Unkown);
        }
        else
        {
            FireStoreInitializationSuccess();
        }
    }

    public void BuyProduct(string argFinalIAPId, string argOriginalPurchaseId)
    {
        // An empty cachedID means no purchase is pending; a call made while one is pending is
        // dropped and gets no event of its own.
        if(string.IsNullOrEmpty(cachedID))
        { 
            cachedID = argFinalIAPId;
            cachedOriginalPurchaseId = argOriginalPurchaseId;
            // Runs once after Updater has accumulated 10 seconds of its own delta time, which can
            // differ from wall time under the Limited or Fixed time styles.
            Updater.ExecuteDelayed(DelayedBuyProduct, 10);
        }
    }

    public void DelayedBuyProduct()
    {
        var lProduct = new MitosisIAPProduct();
        lProduct.definition.id = cachedID;
        lProduct.definition.originalPurchaseProductId = cachedOriginalPurchaseId;

        // Clearing the ids before firing lets a listener start a new BuyProduct from inside the
        // event.
        cachedID = string.Empty;
        cachedOriginalPurchaseId = string.Empty;

        if(shouldAlwaysFailPurchase)
        {
            FireStorePurchaseFailed(lProduct, MitosisIAPPurchaseFailureReason.Unknown);
        }
        else
        {
            FireStorePurchaseSuccess(lProduct);
        }
    }

    #endregion

    #region Private Methods
    private void FireStoreInitializationSuccess()
    {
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

    private void FireStorePurchaseFailed(MitosisIAPProduct argProduct, MitosisIAPPurchaseFailureReason argFailureReason)
    {
        if (OnStorePurchaseFailed != null)
        {
            OnStorePurchaseFailed(argProduct, argFailureReason);
        }
    }
    #endregion
}
