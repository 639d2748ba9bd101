/*
 * Shows an app-update prompt built from three positional arguments: a dialog type, a message and a
 * coin payout. Construct writes the message into both text fields and shows or hides elements by
 * type. Button listeners are added in InternalShowDialog and removed in InternalCloseDialog, so
 * handlers are attached only while the dialog is shown. Pressing the store button records the
 * payout on the player model, saves, and opens the store page in STORE_URL. Closing is offered
 * only in the suggest variant.
 */
using System;
using Mitosis;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClientUpdateDialog : OverlayUIDialog
{
    const string STORE_URL = @"https://play.google.com/store/apps/details?id=com.jalberix.match3";

    public enum DialogType
    {
        SuggestUpdate = 0,
        ForceUpdate = 1
    };

    public Button OpenStoreButton;
    public Button CloseButton;

    public Image WarningBanner;
    public TextMeshProUGUI ForceUpdateText;
    public TextMeshProUGUI SuggestUpdateText;
    public TextMeshProUGUI CoinText;
    private ulong _coinPayout = 0;

    public override void Construct(params System.Object[] data)
    {
        // data must hold at least three items, in the order type, message, payout; data[0] goes
        // through an unboxing cast, so it must be a boxed DialogType or its underlying int.
        DialogType dialogType = (DialogType)data[0];
        string msg = data[1] as string;
        // Convert.ToUInt64 accepts any convertible number or numeric string; a negative value
        // throws OverflowException, and null gives 0.
        _coinPayout = Convert.ToUInt64(data[2]);

        ForceUpdateText.text = msg;
        SuggestUpdateText.text = msg;
        CoinText.text = _coinPayout.ToString() + " Coins";

        // ForceUpdate hides the close button, so the store button is the only way out of that
        // variant.
        CloseButton.gameObject.SetActive(dialogType == DialogType.SuggestUpdate);

        SuggestUpdateText.gameObject.SetActive(dialogType == DialogType.SuggestUpdate);
        WarningBanner.gameObject.SetActive(dialogType == DialogType.ForceUpdate);
        ForceUpdateText.gameObject.SetActive(dialogType == DialogType.ForceUpdate);
    }

    protected override void InternalShowDialog()
    {
        if (OpenStoreButton)
        {
            // Paired with the removals in InternalCloseDialog, so each show/close cycle attaches
            // one handler per button.
            OpenStoreButton.onClick.AddListener(OnShowStorePressed);
        }
        if (CloseButton)
        {
            CloseButton.onClick.AddListener(OnClosePressed);
        }
    }

    protected override void InternalCloseDialog()
    {
        if (OpenStoreButton)
        {
            OpenStoreButton.onClick.RemoveListener(OnShowStorePressed);
        }
        if (CloseButton)
        {
            CloseButton.onClick.RemoveListener(OnClosePressed);
        }
    }

    private void OnShowStorePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        var playerModel = PlayerDataManager.BasePlayerModel;
        // The dialog stays open after this, so a ForceUpdate prompt is still there if the user
        // comes back without updating.
        playerModel.OnUpdateCoinReward = _coinPayout;
        // Saved before OpenURL, which can send the app to the background, so the recorded payout
        // is already persisted.
        PlayerDataManager.Instance.SaveData(true);
        Application.OpenURL(STORE_URL);
    }

    private void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }
}
