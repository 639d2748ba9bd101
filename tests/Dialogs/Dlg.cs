using Mitosis;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Dialogs
{
    // Test helper: the app object with the managers the dialogs' jobs use, set up as the launch
    // does (data, manifest and assets, the common and match-three global data, the player's data, the dialog
    // manager with the common dialog models), and a prefab button press.
    public static class Dlg
    {
        public static MiderelPlayerModel Player { get { return PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>(); } }

        public static void Fresh()
        {
            Engine.Fresh();
            Engine.NoSessionListeners();
            MitosisApp app = MitosisApp.Instance;
            GameObject go = Engine.DataAndAssets();
            go.AddComponent<SignalFoxManager>();
            go.AddComponent<MiderelPlayerDataManager>();
            go.AddComponent<UIDialogManager>();
            go.AddComponent<WeekendPromoManager>();
            go.AddComponent<PushNotificationManager>();
            app.localPushNotificationProvider = PushNotificationFactory.CreateBridge();
            app.gameFactory = new Match3GamePlayerFactory();
            GlobalGameDataManager.LoadCommonGlobalData();
            GlobalGameDataManager.LoadMatch3GlobalData();
            PlayerDataManager.Initialize();
            WeekendPromoManager.Initialize();
            UIDialogManager.Initialize();
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.GlobalCommonData.DialogModels);
        }

        // The store as the launch starts it, with the IAP bridge.
        public static void Store()
        {
            GameObject go = MitosisApp.Instance.gameObject;
            go.AddComponent<MiderelStoreManager>();
            StoreManager.Initialize(go.AddComponent<UnityIAPStoreBridge>());
        }

        // What the level entry dialog reaches: the game data manager with the meta global data, the
        // ads' data and the match-three bundle (goal icons).
        public static void LevelEntry()
        {
            GameObject go = MitosisApp.Instance.gameObject;
            go.AddComponent<GlobalGameDataManager>();
            GlobalGameDataManager.LoadMetaGlobalData();
            go.AddComponent<AdsManager>();
            AdsManager.Instance.LoadData();
            AssetManager.LoadBundle("match3");
        }

        // A press of the prefab's button at path under the dialog.
        public static void Press(Component dialog, string path)
        {
            dialog.transform.Find(path).GetComponent<Button>().onClick.Invoke();
        }
    }
}
