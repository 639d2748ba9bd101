// Placeholders the match-three model needs before the tracks that own these types have landed:
// compile shapes only, in src because their signatures use the game's own types. Each block says
// which track replaces it; the real file's type then collides with the block, which is deleted.
// TEMPORARY: until the data track lands (src/Mitosis/MitosisApp.cs holds this alias); delete then
global using QuavinixApp = Mitosis.MitosisApp;
using System;
using UnityEngine;

namespace Mitosis
{
    // TEMPORARY: until the data track lands; delete then
    public class StoreProductModel { }
    public class PlayerDataManager : BaseManager<PlayerDataManager>
    {
        public T GetConcretePlayerModelInstance<T>() where T : class { return null; }
        public static T GetConcretePlayerModel<T>() where T : class { return null; }
        protected override void CustomDispose() { }
    }
    public abstract class MitosisApp : MonoBehaviour
    {
        public enum AppStatus { Running }
        public static AppStatus Status { get; set; }
        public static MitosisApp Instance { get; protected set; }
        public GamePlayerFactory gameFactory;
    }

    // TEMPORARY: until the store track (issue 7) lands; delete then
    public class MiderelStoreManager
    {
        public enum StorePurchasedFinalizedResult { SUCCESS }
        public static event Action<StoreProductModel, StorePurchasedFinalizedResult> OnAnyPurchaseFinalized;
    }

    // TEMPORARY: until the meta track (issue 9) lands; delete then
    public class FTUEStepDialog : OverlayUIDialog
    {
        public FTUEModel.FTUEDialogStepModel GetStepMatches() { return null; }
    }
}

// TEMPORARY: until the data track lands; delete then
public class OverlayUIDialog : MonoBehaviour { }
public class MiderelInventoryConstants { public enum InventoryItemType { Slingshot_Boost, Shuffle_Boost } }
public class MiderelPlayerModel
{
    public float Amount(MiderelInventoryConstants.InventoryItemType type) { return 0; }
    public void DecreaseAmount(MiderelInventoryConstants.InventoryItemType type, int amount) { }
}
public class FunnelAnalyticsManager { public static void FireFunnelEvent(string name) { } }
public class UIDialogManager { public static T GetLoadedDialog<T>() where T : OverlayUIDialog { return null; } }
public class AssetManager { public static T LoadJson<T>(string bundleID, string assetID) { return default(T); } }

// TEMPORARY: until the meta track (issue 9) lands; delete then
public class GenericAudioPlayer { public static void PlaySFX(string name) { } }

// TEMPORARY: until the game-start track (issue 11) lands; delete then
public class GlobalGameDataManager { public static bool PlayNextStepFTUEDialog(string key, Action onComplete = null) { return false; } }
