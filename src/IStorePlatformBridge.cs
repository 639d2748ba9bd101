/*
 * Contract for an in-app purchase store bridge. Initialize takes consumable ids plus extra Unity
 * Purchasing product definitions, and BuyProduct takes a final and an original product id. Both
 * methods return void, so purchase and initialization outcomes arrive through the success and
 * failure events, with failures carrying a reason value.
 */
using Assets.SimpleAndroidNotifications;
using static UnityEngine.Networking.UnityWebRequest;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

//------------------------------------------------------------------------------
// KEEP ALL USINGS HERE
using Random = UnityEngine.Random;
//------------------------------------------------------------------------------

public interface IStorePlatformBridge
{
    //------------------------------------------------------------------------------
    event Action<MitosisIAPProduct> OnStorePurcahseSuccess;
    event Action<MitosisIAPProduct, MitosisIAPPurchaseFailureReason> OnStorePurchaseFailed;
    event Action OnStoreInitializationSuccess;
    event Action<MitosisIAPStoreInitFailureReason> OnStoreInitializationFailed;

    void Initialize(List<string> consumableIdsToAdd, List<UnityEngine.Purchasing.ProductDefinition> additionalProducts);
    void BuyProduct(string argFinalIAPProductID, string argOriginalProductId);
}
