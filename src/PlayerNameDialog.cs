/*
 * Lets the player enter or change a display name, clipped to MaxNameLength as they type, and on
 * confirmation saves it to the player model and logs an analytics event. Listeners are added on
 * show and removed on close. The close button can be hidden for one showing and is restored on
 * close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Quavinix;
using Mitosis;

public class PlayerNameDialog : OverlayUIDialog
{
    public Button CloseButton = null;
    public Button OkayButton = null;
    public TMP_InputField InputBox = null;
    public int MaxNameLength = 25;

    string _playerName = string.Empty;
    bool _isChangingName = false;

    public override void Construct(object[] data)
    {
        // Falls back to "Player" when no data manager instance exists; the starting name is
        // clipped through the same path as typed text.
        _playerName = (PlayerDataManager.Instance != null) ? PlayerDataManager.BasePlayerModel.PlayerName : "Player";
        InputBox.text = _playerName;
        OnTextValueChanged(_playerName);

        // Converted to a bool and only passed to the name-entry analytics event.
        _isChangingName = System.Convert.ToBoolean(data[0]);
    }

    //--------------------------------------------------------------------------
    protected override void InternalShowDialog()
    {
        CloseButton.onClick.AddListener(OnCloseButtonPressed);
        OkayButton.onClick.AddListener(OnOkayButtonPressed);
        InputBox.onValueChanged.AddListener(delegate { OnTextValueChanged(InputBox.text); });
    }

    //--------------------------------------------------------------------------
    protected override void InternalCloseDialog()
    {
        CloseButton.onClick.RemoveListener(OnCloseButtonPressed);
        OkayButton.onClick.RemoveListener(OnOkayButtonPressed);
        // The value-changed listener is an anonymous delegate with no stored reference, so it
        // cannot be removed on its own; RemoveAllListeners clears the runtime listeners instead.
        InputBox.onValueChanged.RemoveAllListeners();

        // Re-enabled so a HideCloseButton call affects only the current showing.
        CloseButton.gameObject.SetActive(true);
    }

    //--------------------------------------------------------------------------
    public void HideCloseButton()
    {
        CloseButton.gameObject.SetActive(false);
    }

    //--------------------------------------------------------------------------
    public void OnCloseButtonPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog("PlayerNameDialog");
    }

    //--------------------------------------------------------------------------
    public void OnOkayButtonPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        // An empty name leaves the dialog open and saves nothing; the dialog closes even when no
        // data manager was found to save to.
        if (_playerName != string.Empty)
        {
            PlayerDataManager playerDataManager = PlayerDataManager.Instance;
            if (playerDataManager != null)
            {
                PlayerDataManager.BasePlayerModel.SavePlayerName(_playerName);
                PlayerDataManager.Instance.SaveData(true);

                AnalyticsHelper.LogNameEntryEvent(PlayerDataManager.BasePlayerModel, _isChangingName);
            }
            else
            {
                Debug.Log("NO GLOBAL GAME DATA MANAGER FOUND TO CHANGE PLAYER NAME TO " + _playerName);
            }

            UIDialogManager.CloseDialog("PlayerNameDialog");
        }
    }

    //--------------------------------------------------------------------------
    public void OnTextValueChanged(string text)
    {
        // Clips and writes the text back, so the box never holds more than MaxNameLength
        // characters.
        _playerName = Truncate(text, MaxNameLength);
        InputBox.text = _playerName;
    }

    //--------------------------------------------------------------------------
    public string Truncate(string value, int maxLength)
    {
        // Null and empty pass through unchanged; a 30-character name with a limit of 25 keeps its
        // first 25.
        if (string.IsNullOrEmpty(value)) return value;
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }
}
