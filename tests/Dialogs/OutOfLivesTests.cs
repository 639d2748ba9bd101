/*
 * Empties the lives and leaves coins one short of the heart refill's price. It checks that Play
 * opens the out-of-lives dialog, that buying without enough coins opens the coin store and changes
 * nothing, and that with the exact price it refills five lives, spends every coin and closes.
 */
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Dialogs
{
    public class OutOfLivesTests
    {
        [Fact]
        public void OutOfLivesOffersACoinRefillThatSpendsCoinsAndRefillsLives()
        {
            Dlg.Fresh();
            Dlg.Store();
            Dlg.LevelEntry();
            MiderelPlayerDataManager.GetOverrideInstance().SubtractLives(5);
            // The price is read from the store product, so the test holds for whatever cost the
            // data sets.
            ulong cost = (ulong)StoreManager.Instance.GetProductFromId("heart_store_05").Cost;
            // The whole balance is removed first, so the next line leaves exactly cost - 1 coins.
            Dlg.Player.DecreaseAmount("Coins", Dlg.Player.TotalAmount("Coins"));
            Dlg.Player.IncreaseAmount("Coins", cost - 1);

            // Play with no lives left offers the refill instead of starting the level.
            var entry = UIDialogManager.ShowDialog("LevelEntryDialog", 0, LevelEntryDialogView.Context.Meta);
            Dlg.Press(entry, "PlayButton");
            Assert.True(UIDialogManager.IsDialogShowing("OutOfLivesDialog"));
            var dialog = UIDialogManager.GetLoadedDialog("OutOfLivesDialog");

            // Too few coins: nothing is bought, the coin store opens and the dialog stays open.
            Assert.Equal(cost.ToString(), dialog.transform.Find("BuyButton/CoinAmount").GetComponent<TextMeshProUGUI>().text);
            Dlg.Press(dialog, "BuyButton");
            Assert.True(UIDialogManager.IsDialogShowing("CombinedStoreDialog"));
            UIDialogManager.CloseDialog("CombinedStoreDialog");
            Assert.Equal(0UL, Dlg.Player.TotalAmount("Lives"));
            Assert.Equal(cost - 1, Dlg.Player.TotalAmount("Coins"));
            Assert.True(UIDialogManager.IsDialogShowing("OutOfLivesDialog"));

            // One more coin makes the balance equal the price, so buying leaves 0 coins.
            Dlg.Player.IncreaseAmount("Coins", 1);
            Dlg.Press(dialog, "BuyButton");
            Assert.Equal(5UL, Dlg.Player.TotalAmount("Lives"));
            Assert.Equal(0UL, Dlg.Player.TotalAmount("Coins"));
            Assert.False(UIDialogManager.IsDialogShowing("OutOfLivesDialog"));

            // With lives again, Play starts the level.
            Dlg.Press(entry, "PlayButton");
            // The entry dialog shown first is still in use, so its Play now starts the level.
            Assert.True(StandInPlayer.RunUntil(() => SceneManager.GetSceneByName("InterstitialLoadScene").isLoaded, 60));
        }
    }
}
