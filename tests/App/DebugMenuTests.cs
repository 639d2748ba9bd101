/*
 * Launches the full game against a local server and runs it until the intro waits for Play, then
 * drives the debug menu by pressing its buttons by path. The first test opens the General tab,
 * edits and saves the coin count, clears the player data and switches tabs. The second lists the
 * dialog models in the Dialogs tab and shows and hides one from its row. Each launch is disposed
 * at the end of its test.
 */
using System.Linq;
using Game.Tests.Dialogs;
using Mitosis;
using Quavinix;
using UnityEngine;
using Xunit;

namespace Game.Tests.App
{
    public class DebugMenuTests
    {
        [Fact]
        public void DebugMenuShowsAndSavesThePlayer()
        {
            using (var launch = new Launch())
            {
                var app = (MiderelApp)launch.Start();
                // The intro has up to 900 frames to become ready for Play.
                Assert.True(launch.Until(() => Launch.WaitingIntro() != null, 900));
                DebugMenu menu = GlobalGameDataManager.Instance.Debug;
                Assert.True(app.DebugMenuCanvas.activeInHierarchy);
                // MenuTabs[0] is the General tab and MenuTabs[1] the Dialogs tab, each with a
                // TabIndex equal to its position.
                var general = (GeneralDebugTab)menu.MenuTabs[0];
                var dialogs = menu.MenuTabs[1];
                Assert.Equal(new[] { 0, 1 }, new[] { general.TabIndex, dialogs.TabIndex });
                Assert.Equal(2, menu.TabButtons.Length);
                // The menu starts closed, and pressing DebugButton opens and closes its tab
                // container.
                Assert.False(menu.TabContainer.activeSelf);

                Dlg.Press(menu, "DebugButton");
                Assert.True(menu.TabContainer.activeSelf);
                Assert.True(general.TabObject.activeSelf);
                var player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                ulong coins = player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins);
                Assert.Equal(coins.ToString(), general.Coins.text);
                Assert.Equal(1, general.TestLevelContainer.transform.childCount);

                // Pressing Save with 777 typed into the coin field writes 777 into the inventory.
                // Save also sets the active board to the first playable one.
                general.Coins.text = "777";
                Dlg.Press(menu, "Tabs/General/Content/Save");
                Assert.Equal(777ul, player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                Assert.Equal(GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[0], player.CurrentActiveBoardGUID);

                // Clearing replaces the player with the defaults and reopens the menu on them.
                Dlg.Press(menu, "Tabs/General/Content/ClearPlayerData");
                // The model is fetched again because clearing replaced it. Its coins are back to
                // the value read before the edit.
                player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                Assert.Equal(coins, player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
                Assert.Equal(coins.ToString(), general.Coins.text);
                Assert.True(menu.TabContainer.activeSelf);

                Dlg.Press(menu, "TabBar/Dialogs");
                Assert.True(dialogs.TabObject.activeSelf);
                // The tabs are exclusive: opening Dialogs hides General.
                Assert.False(general.TabObject.activeSelf);
                Dlg.Press(menu, "DebugButton");
                Assert.False(menu.TabContainer.activeSelf);
            }
        }

        [Fact]
        public void TheDialogsTabListsTheDialogModelsAndShowsAndHidesOne()
        {
            using (var launch = new Launch())
            {
                launch.Start();
                Assert.True(launch.Until(() => Launch.WaitingIntro() != null, 900));
                DebugMenu menu = GlobalGameDataManager.Instance.Debug;
                Transform list = menu.transform.Find("Tabs/Dialogs/Content/List");
                string[] keys = GlobalGameDataManager.GlobalCommonData.DialogModels.Select(d => d.Key).ToArray();
                Dlg.Press(menu, "DebugButton");
                Dlg.Press(menu, "TabBar/Dialogs");
                // The rows are named by dialog key, in the order of the dialog models.
                Assert.Equal(keys, Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name));

                Dlg.Press(list, "SettingsDialog/Show");
                Assert.True(UIDialogManager.IsDialogShowing("SettingsDialog"));
                // Showing a dialog from its row closes the menu.
                Assert.False(menu.TabContainer.activeSelf);

                // Reopening rebuilds the rows in place of the old ones.
                Dlg.Press(menu, "DebugButton");
                // One frame passes so that the old rows, destroyed when the menu rebuilds, are
                // really gone before the rows are counted; Unity destroys objects only at the end
                // of a frame.
                Engine.Frames(1);
                Assert.Equal(keys.Length, list.childCount);
                Dlg.Press(list, "SettingsDialog/Hide");
                Assert.False(UIDialogManager.IsDialogShowing("SettingsDialog"));
                // Hiding a dialog from its row leaves the menu open.
                Assert.True(menu.TabContainer.activeSelf);
            }
        }
    }
}
