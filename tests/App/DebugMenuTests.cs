using Mitosis;
using Quavinix;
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
                Assert.True(launch.Until(() => Launch.WaitingIntro() != null, 900));
                DebugMenu menu = GlobalGameDataManager.Instance.Debug;
                app.DebugMenuCanvas.SetActive(true);
                var general = (GeneralDebugTab)menu.MenuTabs[0];
                var dialogs = menu.MenuTabs[1];
                Assert.Equal(new[] { 0, 1 }, new[] { general.TabIndex, dialogs.TabIndex });
                Assert.Equal(2, menu.TabButtons.Length);
                Assert.False(menu.TabContainer.activeSelf);

                menu.DebugButton.onClick.Invoke();
                Assert.True(menu.TabContainer.activeSelf);
                Assert.True(general.TabObject.activeSelf);
                var player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                Assert.Equal(player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins).ToString(), general.Coins.text);
                Assert.Equal(1, general.TestLevelContainer.transform.childCount);

                player.CurrentActiveBoardGUID = "QuickPlay";
                general.Coins.text = "777";
                general.SaveButton.onClick.Invoke();
                Assert.Equal(777ul, player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));

                menu.TabButtons[1].onClick.Invoke();
                Assert.True(dialogs.TabObject.activeSelf);
                Assert.False(general.TabObject.activeSelf);
                menu.DebugButton.onClick.Invoke();
                Assert.False(menu.TabContainer.activeSelf);
            }
        }
    }
}
