/*
 * Bridges the game to the AppsFlyer SDK. A subclass supplies the dev key and app ID through
 * SetDevKey and SetAppID before Initialize, which passes them to the SDK in that order. The SDK
 * init call waits until a customer user ID is set, either here when the player already has an ID
 * or later through SetUserID, and runs only once. The static Log methods wrap purchase, redeem and
 * checkout data in payloads sent as rich events. The lowercase callback methods only write SDK
 * results to the APPS_FLYER_CHANNEL log.
 */
using System;
using UnityEngine;

namespace Mitosis
{
    //This class is responsible for the communications with the AppsFlyer SDK   
    public class AppsFlyerManager : BaseManager<AppsFlyerManager>
    {
        /// <summary>
        /// Guards PlatformInit so the SDK init runs once, even if the user ID is set again later.
        /// </summary>
        bool _initialized = false;

        protected String _devKey = String.Empty;
        protected String _appID = String.Empty;

        public static void Initialize()
        {
            Instance.CustomInitialize();
        }

        protected virtual void CustomInitialize()
        {
            //This must be called before "setAppID"
            AppsFlyer.setAppsFlyerKey(_devKey);

            AppsFlyer.setAppID(_appID);

            // With no stored player ID, the SDK stays uninitialized until SetUserID is called.
            if (!string.IsNullOrEmpty(PlayerDataManager.BasePlayerModel.PlayerID))
            {
                SetUserID(PlayerDataManager.BasePlayerModel.PlayerID);
            }
        }

        protected override void CustomDispose()
        {
        }

        protected void SetDevKey(String devKey)
        {
            _devKey = devKey;
        }

        protected void SetAppID(String appID)
        {
            _appID = appID;
        }

        /// <summary>
        /// The customer user ID is set before the first init so the SDK starts with it attached;
        /// later calls only update the ID.
        /// </summary>
        public void SetUserID(String id)
        {
            AppsFlyer.setCustomerUserID(id);

            if (!_initialized)
            {
                PlatformInit();
            }
        }

        private void PlatformInit()
        {
            AppsFlyer.init(_devKey, "AppsFlyerTrackerCallbacks");
            _initialized = true;
        }

        /// <summary>
        /// Sends the payload's event name and data unconditionally; the existence check lives in
        /// the wrapper methods below.
        /// </summary>
        public static void LogEvent(AppFlyerPayload payload)
        {
            AppsFlyer.trackRichEvent(payload.GetEventName(), payload.GetEventData());
        }

        /// <summary>
        /// This and the two helpers after it do nothing when no manager instance exists.
        /// </summary>
        public static void LogPurchase(float price, int[] quantity, string[] types, string packageid)
        {
            if (Instance != null)
            {
                LogEvent(new AFPurchasePayload()
                {
                    price = price,
                    quantities = quantity,
                    types = types,
                    packageid = packageid
                });
            }
        }

        public static void LogRedeem(string[] type, int[] quantity, string packageid)
        {
            if (Instance != null)
            {
                LogEvent(new AFRedeemPayload()
                {
                    packageid = packageid,
                    quantity = quantity,
                    itemType = type
                });
            }
        }

        public static void LogCheckout(string packageid, float price, int[] quantity, string[] types)
        {
            if (Instance != null)
            {
                LogEvent(new AFCheckoutPayload()
                {
                    packageid = packageid,
                    price = price,
                    quantity = quantity,
                    itemType = types
                });
            }
        }

        //Mark: AppsFlyerTrackerCallbacks

        public void didReceiveConversionData(String conversionData)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "Conversion data = " + conversionData);
        }

        public void didReceiveConversionDataWithError(String error)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "Conversion data error = " + error);
        }

        public void didFinishValidateReceipt(String validateResult)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "DidFinishValidateReceipt  = " + validateResult);
        }

        public void didFinishValidateReceiptWithError(String error)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "DidFinishValidateReceiptWithError error = " + error);
        }

        public void onAppOpenAttribution(String validateResult)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "OnAppOpenAttribution  = " + validateResult);
        }

        public void onAppOpenAttributionFailure(String error)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "OnAppOpenAttributionFailure error = " + error);
        }

        public void onInAppBillingSuccess()
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "OnInAppBillingSuccess succcess");
        }

        public void onInAppBillingFailure(String error)
        {
            Log.Show(Log.APPS_FLYER_CHANNEL, "AppsFlyerTrackerCallbacks:: got onInAppBillingFailure error = " + error);
        }
    }
}
