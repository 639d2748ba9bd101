/*
 * Shows the level entry dialog for level index 0 after the helpers' launch setup. It checks the
 * level number, goal slots and booster count the dialog shows, then selects a booster, presses
 * Play and runs frames until the match-three player holds that level's state.
 */
using Mitosis;
using Mitosis.MatchThreeGame;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Dialogs
{
    public class LevelEntryTests
    {
        static string Text(Component dialog, string path) { return dialog.transform.Find(path).GetComponent<TextMeshProUGUI>().text; }

        [Fact]
        public void LevelEntryShowsTheBoardsGoalsAndStartsTheLevel()
        {
            Dlg.Fresh();
            Dlg.LevelEntry();
            // Two radial boosters are in stock, so the dialog shows 2 and one is left once the
            // level starts.
            Dlg.Player.IncreaseAmount("Radial_Boost", 2);

            // Index 0 is shown as level 1.
            var dialog = UIDialogManager.ShowDialog("LevelEntryDialog", 0, LevelEntryDialogView.Context.Meta);
            Assert.Equal("1", Text(dialog, "LevelNumber"));
            Assert.False(dialog.transform.Find("Goals/Goal1a").gameObject.activeSelf);
            Assert.True(dialog.transform.Find("Goals/Goal2a").gameObject.activeSelf);
            Assert.Equal("10", Text(dialog, "Goals/Goal2a/Amount"));
            Assert.Equal("8", Text(dialog, "Goals/Goal2b/Amount"));
            Assert.Equal("2", Text(dialog, "Powerups/Radial/Amount"));

            // A radial booster is selected and spent when the level starts.
            Dlg.Press(dialog, "Powerups/Radial");
            Dlg.Press(dialog, "PlayButton");
            Assert.Equal(1UL, Dlg.Player.TotalAmount("Radial_Boost"));
            // Loading waits on the frame loop: up to 60 frames for the interstitial scene, then up
            // to 1200 for the player's state.
            Assert.True(StandInPlayer.RunUntil(() => SceneManager.GetSceneByName("InterstitialLoadScene").isLoaded, 60));
            Assert.True(StandInPlayer.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null, 1200));
            Assert.Equal("zone01-level-001", Match3Player.Instance.State.Model.GetGUID());
        }
    }
}
