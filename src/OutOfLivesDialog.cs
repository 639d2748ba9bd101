using System;
using UnityEngine;
using TMPro;
using Quavinix;

/// <summary>
/// Offers a coin-priced lives refill while no life is available, and closes itself once a
/// successful purchase leaves the player with at least one life.
/// </summary>
public class OutOfLivesDialog : OverlayUIDialog
{
    public TextMeshProUGUI NextLifeTimerText = null;
    public TextMeshProUGUI CoinAmount = null;

    StoreProductModel _heartsModel = null;
    string RefillLivesProductId = "heart_store_05";

    //--------------------------------------------------------------------------
    protected override void InternalShowDialog()
    {
        // Subscribed on show and removed on close, so a purchase made while the dialog is hidden
        // never closes it.
        MiderelStoreManager.OnAnyPurchaseFinalized += OnAnyPurchaseFinalized;
        _heartsModel = StoreManager.Instance.GetProductFromId(RefillLivesProductId);

        // Assumes the product id resolves; an unknown id makes _heartsModel null and this line
        // throws.
        CoinAmount.text = _heartsModel.Cost.ToString();
    }

    //--------------------------------------------------------------------------
    protected override void InternalCloseDialog()
    {
        MiderelStoreManager.OnAnyPurchaseFinalized -= OnAnyPurchaseFinalized;
    }

    //--------------------------------------------------------------------------
    public void Update()
    {
        if (NextLifeTimerText != null)
        {
            MiderelPlayerDataManager dataManager = MiderelPlayerDataManager.GetOverrideInstance();
            if (dataManager != null)
            {
                BasePlayerModel playerModel = dataManager.GetBasePlayerModel();
                if (playerModel != null)
                {
                    // Only Minutes and Seconds are shown, so any whole hours are dropped: 1h 05m
                    // 07s displays as "5:07".
                    System.TimeSpan nextLifeTime = dataManager.GetTimeRemainingLivesRefresh();

                    NextLifeTimerText.text = string.Format("TIME TO NEXT LIFE: {0}:{1}", nextLifeTime.Minutes, nextLifeTime.Seconds.ToString("00"));
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
        UIDialogManager.CloseDialog(DialogKey);
    }

    //--------------------------------------------------------------------------
    public void OnBuyLivesPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        ulong coins = PlayerDataManager.BasePlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins.ToString());

        // Too few coins sends the player to the coin store instead of attempting the purchase.
        if (coins < (ulong)_heartsModel.Cost)
        {
            MiderelStoreManager.Show(MiderelStoreManager.Context.Coins, "out_of_lives");
        }
        else
        {
            StoreManager.RequestPurchase(_heartsModel.ProductId, "out_of_lives", true);
        }
    }

    //--------------------------------------------------------------------------
    public void OnStorePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        MiderelStoreManager.Show(MiderelStoreManager.Context.Hearts, "out_of_lives");
    }

    //--------------------------------------------------------------------------
    public void OnOpenInboxPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        if (FacebookManager.Instance.IsLoggedIn)
        {
            UIDialogManager.ShowDialog("InboxDialog");
        }
        else if (string.IsNullOrEmpty(PlayerDataManager.BasePlayerModel.FacebookID))
        {
            UIDialogManager.ShowDialog("ConnectToFacebookDialog");
        }
        else
        {
            FacebookManager.Instance.LogIn(OnFacebookLoggedIn);
        }
    }

    //--------------------------------------------------------------------------
    private void OnFacebookLoggedIn(bool loggedIn)
    {
        if (loggedIn)
        {
            UIDialogManager.ShowDialog("InboxDialog");
        }
    }

    //--------------------------------------------------------------------------
    private void OnAnyPurchaseFinalized(StoreProductModel argProduct, MiderelStoreManager.StorePurchasedFinalizedResult argResult)
    {
        // The handler fires for any product, so it checks the lives total rather than which
        // product was bought.
        if (argResult == MiderelStoreManager.StorePurchasedFinalizedResult.SUCCESS)
        {
            ulong lives = PlayerDataManager.BasePlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives.ToString());
            if (lives > 0)
            {
                UIDialogManager.CloseDialog(DialogKey);
            }
        }
    }
}
