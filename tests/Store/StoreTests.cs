/*
 * Tests purchases through the Store helper, and in one case through the whole launched app.
 * Covered are product lists and store tabs, coin purchases with their confirm and error dialogs,
 * and cash purchases while a local GameServer is running. The assertions rely on each fresh player
 * having 1200 coins and 5 lives. A cash purchase is paid only when
 * StandardPurchasingModule.StandInPayNextPurchase is called before it. Each call pays for one
 * purchase, as the repeated purchase in PaidCashPurchase shows. Store.Finalized lists every result
 * in order.
 */
using System.Linq;
using Mitosis;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Inv = MiderelInventoryConstants.InventoryItemType;
using Result = Mitosis.MiderelStoreManager.StorePurchasedFinalizedResult;

namespace Game.Tests.Store
{
    public class StoreTests
    {
        [Fact]
        public void StoreShowsShippedProductsAndItsBuyButtonBuysForCoins()
        {
            MiderelPlayerModel player = Store.Start();
            StoreManager.Show("Hearts", "test");

            var store = Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog");
            Assert.NotNull(store);
            StoreProductView[] shown = store.GetComponentsInChildren<StoreProductView>();
            Assert.Equal(new[] { "heart_store_01", "heart_store_05", "radial_store_03" }, shown.Select(v => v.Product.ProductId));
            Assert.Equal(8, store.GetComponentsInChildren<StoreProductView>(true).Length);

            shown.Single(v => v.Product.ProductId == "radial_store_03").ProductButton.onClick.Invoke();
            var confirm = Store.Dialog<PurchaseConfirmDialog>("PurchaseConfirmDialog");
            Assert.Equal("BUY 3 Radial Boosts?", confirm.confirmationLabel.text);
            // Coins go from 1200 to 700, so radial_store_03 costs 500 coins and gives 3 Radial
            // Boosts.
            confirm.okayButton.onClick.Invoke();

            Assert.Equal(new[] { Result.SUCCESS }, Store.Finalized.Select(f => f.Value));
            Assert.Equal(700ul, player.TotalAmount(Inv.Coins));
            Assert.Equal(3ul, player.TotalAmount(Inv.Radial_Boost));
            Assert.Null(Store.Dialog<PurchaseConfirmDialog>("PurchaseConfirmDialog"));

            // After 200 frames the player data is reloaded, and it still shows 700 coins, so the
            // coin spend was saved.
            StandInPlayer.RunFrames(200);
            PlayerDataManager.Instance.Load();
            Assert.Equal(700ul, PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().TotalAmount(Inv.Coins));
        }

        // Every product row's button is named ProductButton: the typed tap's number picks the n-th shown.
        [Fact]
        public void TapOfTheSecondProductButtonBuysTheSecondProductOfTheTab()
        {
            MiderelPlayerModel player = Store.Start();
            StoreManager.Show("Hearts", "test");

            // With three products shown, the fourth ProductButton opens nothing.
            Program.Typed("tap ProductButton 4");
            Assert.Null(Store.Dialog<PurchaseConfirmDialog>("PurchaseConfirmDialog"));
            // The second shown button belongs to heart_store_05, which the label reads as 5 Lives.
            Program.Typed("tap ProductButton 2");
            Assert.Equal("BUY 5 Lives?", Store.Dialog<PurchaseConfirmDialog>("PurchaseConfirmDialog").confirmationLabel.text);
            Program.Typed("tap OkayButton");

            Assert.Equal(new[] { "heart_store_05" }, Store.Finalized.Select(f => f.Key));
            Assert.Equal(new[] { Result.SUCCESS }, Store.Finalized.Select(f => f.Value));
        }

        [Fact]
        public void TheShuffleButtonWithoutBoostsOpensTheShufflesStoreWhereOneIsBoughtForCoinsOrRefused()
        {
            using (var launch = new App.Launch())
            {
                Mitosis.MatchThreeGame.Match3Player player = Views.HudTests.FirstBoard(launch);
                Program.Typed("tap ShuffleButton");
                // The condition never holds, so this call just runs two frames.
                launch.Until(() => false, 2);
                Assert.Equal("SHUFFLES", Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog").Title.text);

                Program.Typed("tap ProductButton");
                // The tap and the confirmation spend 500 of the 1200 coins and give 3 Shuffle
                // Boosts. The HUD count changes straight away.
                Program.Typed("tap OkayButton");
                MiderelPlayerModel bought = Dialogs.Dlg.Player;
                Assert.Equal(3ul, bought.TotalAmount(Inv.Shuffle_Boost));
                Assert.Equal(700ul, bought.TotalAmount(Inv.Coins));
                Assert.Equal("3", player.View.Hud.ShuffleCount.text);

                // With 100 coins left the next pack is refused and nothing changes hands.
                Program.Typed("player inventory Coins -600");
                Program.Typed("tap ProductButton");
                Assert.Equal("NOT ENOUGH COINS FOR PURCHASE", Store.Dialog<PurchaseErrorDialog>("PurchaseErrorDialog").ConfirmationLabel.text);
                Assert.Equal(3ul, bought.TotalAmount(Inv.Shuffle_Boost));
                Assert.Equal(100ul, bought.TotalAmount(Inv.Coins));
            }
        }

        [Fact]
        public void AnEmptyBoostSlotOfTheLevelEntryOpensItsStoreTabAndCountsTheBoostBought()
        {
            MiderelPlayerModel player = Store.Start();
            Dialogs.Dlg.LevelEntry();
            var entry = UIDialogManager.ShowDialog("LevelEntryDialog", 0, LevelEntryDialogView.Context.Meta);

            // Pressing the Rainbow slot of the level entry opens the store on its Rainbow Boosts
            // tab, which holds a single product.
            Dialogs.Dlg.Press(entry, "Powerups/Rainbow");
            var store = Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog");
            Assert.Equal("RAINBOW BOOSTS", store.Title.text);
            Dialogs.Dlg.Press(Assert.Single(store.GetComponentsInChildren<StoreProductView>()), "ProductButton");
            Store.Dialog<PurchaseConfirmDialog>("PurchaseConfirmDialog").okayButton.onClick.Invoke();
            Assert.Equal(3ul, player.TotalAmount(Inv.Rainbow_Boost));
            // The slot's Amount label shows 3 right after the purchase.
            Assert.Equal("3", entry.transform.Find("Powerups/Rainbow/Amount").GetComponent<TMPro.TextMeshProUGUI>().text);
        }

        [Fact]
        public void EveryBoostContextTheGameOpensHasItsTabAndSellsItsBoost()
        {
            Store.Start();
            var boosts = new[] { (MiderelStoreManager.Context.Rainbows, "rainbow_boost"), (MiderelStoreManager.Context.Radials, "radial_boost"),
                (MiderelStoreManager.Context.Linears, "linear_boost"), (MiderelStoreManager.Context.Slingshots, "slingshot_boost"),
                (MiderelStoreManager.Context.Shuffles, "shuffle_boost") };
            foreach (var (context, boost) in boosts)
            {
                // Every context opens the same CombinedStoreDialog. It is closed and a frame is
                // run before the next context, so Dialog finds each new tab rather than the last
                // one.
                MiderelStoreManager.Show(context, "test");
                var store = Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog");
                Assert.Equal(MiderelStoreManager.TryGetContext(context).DisplayedStoreName, store.Title.text);
                StoreProductView shown = Assert.Single(store.GetComponentsInChildren<StoreProductView>());
                // Each tab sells exactly one product, made of exactly one item: that context's
                // boost.
                Assert.Equal(boost, Assert.Single(shown.Product.Items).InventoryID);
                UIDialogManager.CloseDialog("CombinedStoreDialog");
                StandInPlayer.RunFrames(1);
            }
        }

        [Fact]
        public void TooFewCoinsFailsAndOffersTheCoinStore()
        {
            MiderelPlayerModel player = Store.Start();
            // Coins go from 1200 to 100, which is too few for heart_store_05.
            player.DecreaseAmount(Inv.Coins, 1100);

            StoreManager.RequestPurchase("heart_store_05", "test");

            Assert.Equal(new[] { Result.FAIL_INSUFFICIENT_CURRENCY }, Store.Finalized.Select(f => f.Value));
            // The failed purchase takes no coins and adds no Lives to the 5 the player starts
            // with.
            Assert.Equal(100ul, player.TotalAmount(Inv.Coins));
            Assert.Equal(5ul, player.TotalAmount(Inv.Lives));
            Assert.Null(Store.Dialog<PurchaseConfirmDialog>("PurchaseConfirmDialog"));
            var error = Store.Dialog<PurchaseErrorDialog>("PurchaseErrorDialog");
            Assert.Equal("NOT ENOUGH COINS FOR PURCHASE", error.ConfirmationLabel.text);
            // The failure also opens the store on its COINS tab.
            Assert.Equal("COINS", Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog").Title.text);
        }

        [Fact]
        public void CashPurchaseThroughTheStandInFailsUnpaidAndGrantsNothing()
        {
            using (var server = new GameServer.Server())
            {
                server.Start(0);
                MiderelPlayerModel player = Store.Start(server);
                // Store.Start waited for the session, so it must be online before the cash
                // purchase.
                Assert.Equal(NetworkManager.SessionType.Online, NetworkManager.Session);

                // The purchase is not marked as paid, so it fails. Coins stay at 1200, the player
                // is not marked Paid and the server records nothing.
                StoreManager.RequestPurchase("coin_store_000.99", "test");
                StandInPlayer.RunFrames(10);

                Assert.Equal(new[] { Result.FAIL_IAP_STORE_FAILED }, Store.Finalized.Select(f => f.Value));
                Assert.Equal(1200ul, player.TotalAmount(Inv.Coins));
                Assert.False(player.Paid);
                // The waiting scrim is gone once the purchase has finished.
                Assert.Null(Store.Dialog<OverlayUIDialog>("WaitingScrim"));
                Assert.Equal("IN-APP PURCHASE FAILED", Store.Dialog<PurchaseErrorDialog>("PurchaseErrorDialog").ConfirmationLabel.text);
                Assert.Empty(server.Purchases);
            }
        }

        [Fact]
        public void PaidCashPurchaseGrantsThePayoutOnceAndPostsTheReceipt()
        {
            using (var server = new GameServer.Server())
            {
                server.Start(0);
                MiderelPlayerModel player = Store.Start(server);

                // This pays for the first purchase only. The second purchase of the same product
                // fails after 30 frames.
                StandardPurchasingModule.StandInPayNextPurchase();
                StoreManager.RequestPurchase("coin_store_000.99", "test");
                // The receipt reaches the server only after frames have run, so frames run until
                // the server has recorded one purchase.
                Store.Run(() => server.Purchases.Count > 0);
                StoreManager.RequestPurchase("coin_store_000.99", "test");
                StandInPlayer.RunFrames(30);

                Assert.Equal(new[] { Result.SUCCESS, Result.FAIL_IAP_STORE_FAILED }, Store.Finalized.Select(f => f.Value));
                // 1200 + 100 = 1300. The paid counter holds just the 100 coins that came from the
                // cash purchase.
                Assert.Equal(1300ul, player.TotalAmount(Inv.Coins));
                Assert.Equal(100ul, player.PaidAmount(Inv.Coins));
                Assert.True(player.Paid);
                Assert.Null(Store.Dialog<OverlayUIDialog>("WaitingScrim"));
                var purchase = Assert.Single(server.Purchases);
                Assert.Equal("coin_store_000.99", purchase.ProductId);
                // The server records the transaction id of the last completed IAP purchase.
                Assert.Equal(StandardPurchasingModule.StandInCompletedPurchases.Last().transactionID, purchase.TransactionId);
            }
        }

        [Fact]
        public void ASaleDiscountsThePriceRaisesThePayoutOrSellsItsReplacement()
        {
            using (var server = new GameServer.Server())
            {
                server.Start(0);
                MiderelPlayerModel player = Store.Start(server);
                StoreManager.Show("Hearts", "test");
                StoreProductView hearts = Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog").GetComponentsInChildren<StoreProductView>()
                    .Single(v => v.Product.ProductId == "heart_store_05");
                // A 30% sale on a cost of 900 gives 900 × 0.7 = 630.
                Assert.Equal(new[] { "630", "900", "30%" }, new[] { hearts.SaleCost.text, hearts.PreSaleCost.text, hearts.SaleFlagText.text });

                StoreManager.RequestPurchase("heart_store_05", "test", true);
                // 1200 − 630 leaves 570 coins. Lives go from 5 to 10.
                Assert.Equal(570ul, player.TotalAmount(Inv.Coins));
                Assert.Equal(10ul, player.TotalAmount(Inv.Lives));

                StandardPurchasingModule.StandInPayNextPurchase();
                StoreManager.RequestPurchase("coin_store_009.99", "test");
                // During the sale this coin pack adds 1950 coins.
                Assert.Equal(570ul + 1950ul, player.TotalAmount(Inv.Coins));

                StandardPurchasingModule.StandInPayNextPurchase();
                StoreManager.RequestPurchase("coin_store_004.99", "test");
                // The pack is bought through its "_sale" product id, which adds 600 coins.
                Assert.Equal(570ul + 1950ul + 600ul, player.TotalAmount(Inv.Coins));
                Assert.Equal("coin_store_004.99_sale", StandardPurchasingModule.StandInCompletedPurchases.Last().definition.id);
                Assert.Equal(3, Store.Finalized.Count(f => f.Value == Result.SUCCESS));

                // The sale dialog shows 50%. Its store button reopens the COINS tab after the
                // earlier store dialog has been closed.
                var sale = (SaleDialog)UIDialogManager.ShowDialog("SaleDialog");
                Assert.Equal("50%", sale.PercentText.text);
                UIDialogManager.CloseDialog("CombinedStoreDialog");
                sale.OnStoreClicked();
                Assert.Equal("COINS", Store.Dialog<CombinedStoreDialog>("CombinedStoreDialog").Title.text);
            }
        }

        [Fact]
        public void PiggyBankPurchasePaysItsCoinsOutAndEndsItsCampaign()
        {
            using (var server = new GameServer.Server())
            {
                // The server's game data sets up a piggy bank campaign: forced on, with a maximum
                // of 5000 coins.
                server.GameData = Newtonsoft.Json.Linq.JObject.Parse(
                    "{ 'store': { 'piggyBank': { 'forceEnabled': true, 'startDate': '2020-01-01T00:00:00Z', 'endDate': '2099-01-01T00:00:00Z', 'multiplier': 2, 'maxCoinCount': 5000 } } }");
                server.Start(0);
                MiderelPlayerModel player = Store.Start(server);
                // The maximum from the server data is applied to the piggy bank's inventory
                // counter when the session starts.
                Assert.Equal(5000ul, player.InventoryData[MiderelInventoryConstants.PIGGY_BANK_KEY]._maxCounterAmount);
                player.IncreaseAmount(Inv.Piggy_Bank_Coins, 800);

                StandardPurchasingModule.StandInPayNextPurchase();
                StoreManager.RequestPurchase("piggy_product", "test");

                Assert.Equal(new[] { Result.SUCCESS }, Store.Finalized.Select(f => f.Value));
                // 1200 + the 800 piggy bank coins gives 2000. The piggy bank counter is emptied.
                Assert.Equal(2000ul, player.TotalAmount(Inv.Coins));
                Assert.Equal(0ul, player.TotalAmount(Inv.Piggy_Bank_Coins));
                Assert.True(CampaignManager.CampaignData.Campaigns[MiderelInventoryConstants.PIGGY_BANK_CAMPAIGN_ID].isDisabled);
            }
        }

        [Fact]
        public void StarterBundleDialogSellsTheBundleOnceAndCloses()
        {
            using (var server = new GameServer.Server())
            {
                server.Start(0);
                MiderelPlayerModel player = Store.Start(server);
                var dialog = (StarterBundleDialog)UIDialogManager.ShowDialog("StarterBundleDialog");
                // The package view shows a base price, a sale price and "50%\nOFF!", taken from
                // the shown values.
                Assert.Equal(new[] { "$9.99", "$4.99", "50%\nOFF!" }, new[] { dialog.PackageView.BasePrice.text, dialog.PackageView.SalePrice.text, dialog.PackageView.PercentOff.text });
                Assert.Equal("1000", dialog.PackageView.CoinItem.AmountText.text);

                StandardPurchasingModule.StandInPayNextPurchase();
                dialog.OnPurchaseButtonPressed();
                Assert.Null(Store.Dialog<StarterBundleDialog>("StarterBundleDialog"));
                // 1200 + 1000 coins gives 2200, plus 2 Radial Boosts. The dialog closes once the
                // purchase has finished.
                Assert.Equal(2200ul, player.TotalAmount(Inv.Coins));
                Assert.Equal(2ul, player.TotalAmount(Inv.Radial_Boost));

                StandardPurchasingModule.StandInPayNextPurchase();
                StoreManager.RequestPurchase("starter_bundle_01", "test");
                // The second purchase is refused because the bundle's inventory is already at its
                // maximum. Coins stay at 2200 even though the purchase was paid.
                Assert.Equal(new[] { Result.SUCCESS, Result.FAIL_MAX_NUM_INVENTORY_MET }, Store.Finalized.Select(f => f.Value));
                Assert.Equal(2200ul, player.TotalAmount(Inv.Coins));
                Assert.Equal("ALREADY AT MAXIMUM ITEM AMOUNT", Store.Dialog<PurchaseErrorDialog>("PurchaseErrorDialog").ConfirmationLabel.text);
            }
        }
    }
}
