/*
 * Confirms a purchase. Construct takes an optional product, puts its display name into the label's
 * #PRODUCT_NAME# placeholder, and hooks both buttons. OK raises OnPurchaseConfirmed and fires the
 * IAP-confirm purchase funnel event; close raises OnPurchaseCanceled. The dialog does not close
 * itself, so subscribers decide what happens next.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Mitosis;

public class PurchaseConfirmDialog : OverlayUIDialog
{
    private const string PRODUCT_NAME_REPLACEMENT_ID = "#PRODUCT_NAME#";

    public Button okayButton;
    public Button closeButton;
    public TextMeshProUGUI confirmationLabel;

    private StoreProductModel productForConfirmation;

    public event System.Action<StoreProductModel> OnPurchaseConfirmed;
    public event System.Action<StoreProductModel> OnPurchaseCanceled;

    public override void Construct(params object[] data)
    {
        // With no data the product stays unset, and the label keeps its placeholder.
        if (data.Length > 0)
        {
            this.productForConfirmation = data[0] as StoreProductModel;
        }

        if (this.confirmationLabel != null && this.productForConfirmation != null)
        {
            // The label's current text is the template; after replacement the placeholder is gone,
            // so a later Construct keeps the first product name.
            string confirmText = this.confirmationLabel.text;
            string productName = this.productForConfirmation.GetDisplayNameIncludingCurrencyName();

            confirmText = confirmText.Replace(PurchaseConfirmDialog.PRODUCT_NAME_REPLACEMENT_ID, productName);

            this.confirmationLabel.text = confirmText;
        }

        if(this.okayButton)
        {
            this.okayButton.onClick.AddListener(OnOkPressed);
        }

        if(this.closeButton)
        {
            this.closeButton.onClick.AddListener(OnClosePressed);
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        if(this.OnPurchaseCanceled != null)
        {
            this.OnPurchaseCanceled(this.productForConfirmation);
        }
    }

    public void OnOkPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        if(this.OnPurchaseConfirmed != null)
        {
            // The funnel event is sent only when a subscriber exists, after the handler returns,
            // and it needs a non-null product to read ProductId.
            this.OnPurchaseConfirmed(this.productForConfirmation);

            FunnelAnalyticsManager.FirePurchaseFunnelEvent(
                FunnelAnalyticsManager.PURCHASE_FUNNEL_EVENT_IAP_CONFIRM,
                "package",
                this.productForConfirmation.ProductId);
        }
    }
}
