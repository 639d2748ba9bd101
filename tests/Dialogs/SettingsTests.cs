/*
 * Checks the settings dialog against the audio categories and the saved player file. Music, sound
 * and notification presses flip their state and their display, and the name dialog refuses an
 * empty name and keeps a cut-down long one. Saving is not immediate, so each check of the file
 * first runs 200 frames.
 */
using Mitosis;
using TMPro;
using Xunit;

namespace Game.Tests.Dialogs
{
    public class SettingsTests
    {
        /// <summary>
        /// Reads the player model back from the file on the device, so the asserts see only what
        /// has been written.
        /// </summary>
        static MiderelPlayerModel Saved()
        {
            return DataManager.LoadJsonFromDevice<MiderelPlayerModel>(PlayerDataManager.FILENAME_PLAYER_DATA);
        }

        [Fact]
        public void SettingsToggleMusicSoundAndNotificationsAndPersistThem()
        {
            Dlg.Fresh();
            var dialog = UIDialogManager.ShowDialog("SettingsDialog");
            // Fresh data has music and notifications on, so Music's Off marker is hidden and the
            // label reads on.
            Assert.False(dialog.transform.Find("Buttons/Music/Off").gameObject.activeSelf);
            Assert.Equal("NOTIFICATIONS ON", dialog.transform.Find("Buttons/Notifications/Label").GetComponent<TextMeshProUGUI>().text);

            Dlg.Press(dialog, "Buttons/Music");
            Dlg.Press(dialog, "Buttons/Sound");
            Dlg.Press(dialog, "Buttons/Notifications");
            // Turning music and sound off sets both audio category volumes to 0.
            Assert.Equal(0f, AudioController.GetCategory("Music").Volume);
            Assert.Equal(0f, AudioController.GetCategory("SFX").Volume);
            Assert.True(dialog.transform.Find("Buttons/Music/Off").gameObject.activeSelf);
            Assert.Equal("NOTIFICATIONS OFF", dialog.transform.Find("Buttons/Notifications/Label").GetComponent<TextMeshProUGUI>().text);

            Engine.Frames(200);
            MiderelPlayerModel saved = Saved();
            Assert.False(saved.MusicEnabled);
            Assert.False(saved.SFXEnabled);
            Assert.False(saved.NotifsEnabled);

            // Closed and shown again, the dialog shows the saved state; a second press turns music on.
            Dlg.Press(dialog, "CloseButton");
            Assert.False(UIDialogManager.IsDialogShowing("SettingsDialog"));
            // Shown again, the dialog reads the saved state, so Sound's Off marker is still up.
            dialog = UIDialogManager.ShowDialog("SettingsDialog");
            Assert.True(dialog.transform.Find("Buttons/Sound/Off").gameObject.activeSelf);
            Dlg.Press(dialog, "Buttons/Music");
            Assert.Equal(1f, AudioController.GetCategory("Music").Volume);
            Engine.Frames(200);
            Assert.True(Saved().MusicEnabled);
        }

        [Fact]
        public void PlayerNameIsSavedAndAnEmptyNameRefused()
        {
            Dlg.Fresh();
            var settings = UIDialogManager.ShowDialog("SettingsDialog");
            Dlg.Press(settings, "ChangeNameButton");
            var dialog = UIDialogManager.GetLoadedDialog<PlayerNameDialog>("PlayerNameDialog");
            Assert.True(dialog.IsDialogShowing());

            // Typing nothing and pressing Okay leaves the dialog open and the name empty.
            Program.Typed("type InputBox");
            Program.Typed("tap OkayButton");
            Assert.True(dialog.IsDialogShowing());
            Assert.Equal(string.Empty, Dlg.Player.PlayerName);

            Program.Typed("type InputBox Juniper Applewood-Featherstonehaugh");
            // The input box keeps only the first 25 of the 35 characters typed, and that cut name
            // is the one saved.
            Assert.Equal("Juniper Applewood-Feather", dialog.InputBox.text);
            Program.Typed("tap OkayButton");
            Assert.False(dialog.IsDialogShowing());
            Assert.Equal("Juniper Applewood-Feather", Dlg.Player.PlayerName);
            Engine.Frames(200);
            Assert.Equal("Juniper Applewood-Feather", DataManager.LoadJsonFromDevice<MiderelPlayerModel>(PlayerDataManager.FILENAME_PLAYER_DATA).PlayerName);
        }
    }
}
