/*
 * Starts the store on a fresh engine in the same order as the app: managers added and initialized,
 * global data and dialogs loaded, then an optional session against a given server. It returns the
 * concrete player model. Start also resets Finalized and subscribes Record to
 * MiderelStoreManager.OnAnyPurchaseFinalized, so tests read every purchase result in order. Dialog
 * returns only dialogs that are showing. Run steps frames until a condition holds.
 */
using System.Collections.Generic;
using Mitosis;
using Quavinix;
using UnityEngine;

namespace Game.Tests.Store
{
    // Test helper: the store as MiderelApp starts it (InitializeManagers, then the global data's
    // dialogs and, with a server stand-in, the session), on a fresh engine. It records every
    // finalized purchase.
    public static class Store
    {
        /// <summary>
        /// Each entry pairs a product id (null when the product was null) with its finalize result.
        /// The list is static and is only cleared by Start.
        /// </summary>
        public static readonly List<KeyValuePair<string, MiderelStoreManager.StorePurchasedFinalizedResult>> Finalized =
            new List<KeyValuePair<string, MiderelStoreManager.StorePurchasedFinalizedResult>>();

        public static MiderelPlayerModel Start(GameServer.Server server = null)
        {
            Engine.Fresh();
            Engine.NoIapStore();
            Engine.NoSession();
            GameObject app = Engine.DataAndAssets();
            if (server != null)
            {
                // With a server given, the backend URL is pointed at it before any manager is
                // initialized.
                DataManager.AppConfigModel.DefaultBackendUrl = server.Url;
            }
            app.AddComponent<SignalFoxManager>();

            app.AddComponent<MiderelPlayerDataManager>();
            app.AddComponent<MiderelNetworkManager>();
            app.AddComponent<MiderelStoreManager>();
            UnityIAPStoreBridge bridge = app.AddComponent<UnityIAPStoreBridge>();
            app.AddComponent<UIDialogManager>();
            app.AddComponent<MiderelGiftingManager>();
            app.AddComponent<WeekendPromoManager>();
            PlayerDataManager.Initialize();
            NetworkManager.Initialize();
            // The store manager is initialized with the bridge component added above.
            StoreManager.Initialize(bridge);
            WeekendPromoManager.Initialize();

            GlobalGameDataManager.LoadCommonGlobalData();
            // The game factory is set between loading the common global data and the Match3 global
            // data.
            MitosisApp.Instance.gameFactory = new Match3GamePlayerFactory();
            GlobalGameDataManager.LoadMatch3GlobalData();
            UIDialogManager.Initialize();
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);

            Finalized.Clear();
            // Removing the handler before adding it keeps repeated Start calls from subscribing
            // Record twice.
            MiderelStoreManager.OnAnyPurchaseFinalized -= Record;
            MiderelStoreManager.OnAnyPurchaseFinalized += Record;

            // A session is started only when there is a server. Without one, NetworkManager is
            // left as Engine.NoSession set it.
            if (server != null)
            {
                var session = new StartSessionTask("SessionTask");
                session.Start();
                // This blocks on frames until the session task raises its finished flag, within
                // Run's default of 300 frames.
                Run(() => session.FinishedFlag.Value);
            }
            return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        }

        // Runs frames, each after the server's answers are in, until the condition holds.
        public static bool Run(System.Func<bool> condition, int maxFrames = 300)
        {
            return Engine.RunUntilAnswered(condition, maxFrames);
        }

        static void Record(StoreProductModel product, MiderelStoreManager.StorePurchasedFinalizedResult result)
        {
            Finalized.Add(new KeyValuePair<string, MiderelStoreManager.StorePurchasedFinalizedResult>(product == null ? null : product.ProductId, result));
        }

        public static T Dialog<T>(string key) where T : OverlayUIDialog
        {
            T dialog = UIDialogManager.GetLoadedDialog<T>(key);
            // A loaded dialog that is hidden is returned as null, so tests can assert with
            // Assert.Null that a dialog has closed.
            return dialog != null && dialog.IsDialogShowing() ? dialog : null;
        }
    }
}
