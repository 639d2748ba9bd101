/*
 * Sells one product through an overlay dialog. Showing it wires the two buttons and closing it
 * unwires them, so a dialog shown again holds one listener per button. A purchase press subscribes
 * to the store's finalized event and then requests ProductIdToBuy. On success it either fires an
 * animator trigger or closes. While active, Update closes the dialog once a tracked campaign's end
 * date has passed.
 */
using System;
using Mitosis;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchasePromoDialog : OverlayUIDialog
{
    public Animator dialogAnimator = null;
    public Button ConfirmButton = null;
    public Button CloseButton = null;
	public string PurchaseAnimTriggerName = string.Empty;
	public string ProductIdToBuy = string.Empty;

	// Optional campaign id to be tracked. Auto closes if the campaign is over or otherwise unavailable
	public string CampaignIdOfPromo = string.Empty;

	protected override void InternalShowDialog()
	{
		if(ConfirmButton)
		{
			ConfirmButton.onClick.AddListener(OnPurchasePressed);
		}
		if(CloseButton)
		{
			CloseButton.onClick.AddListener(OnQuitPressed);
		}
	}
	
	protected override void InternalCloseDialog()
	{
		if(ConfirmButton)
		{
			ConfirmButton.onClick.RemoveListener(OnPurchasePressed);
		}
		if(CloseButton)
		{
			CloseButton.onClick.RemoveListener(OnQuitPressed);
		}
	}

	/// <summary>
	/// Runs every frame. An id that is missing from the campaign data leaves the dialog open. With
	/// an end date 30 seconds ahead the difference is 30 and nothing happens; at zero or below the
	/// dialog closes.
	/// </summary>
	private void Update()
	{
		if(!String.IsNullOrEmpty(CampaignIdOfPromo) && GlobalGameDataManager.CampaignData != null)
		{
			if(GlobalGameDataManager.CampaignData.Campaigns.ContainsKey(CampaignIdOfPromo))
			{
				CampaignModel campaignModel = GlobalGameDataManager.CampaignData.Campaigns[CampaignIdOfPromo];

				DateTime now = ServerTimeEstimator.GetCurrentTimeWithFallback();
				double endMinusNowTotalSec = (campaignModel.endDate - now).TotalSeconds;
				if(endMinusNowTotalSec <= 0.0)
				{
					// Campaign is now inactive, just close the dialog
					UIDialogManager.CloseDialog(DialogKey);
				}
			}
		}
	}

	private void OnPurchasePressed()
    {
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        // "SaleOffer(Clone)" becomes "Promo_SaleOffer", so an instantiated copy reports the same
        // tag as its prefab.
        string sourceTag = "Promo_" + this.gameObject.name.Replace("(Clone)", string.Empty);

        MiderelStoreManager.OnAnyPurchaseFinalized += MiderelStoreManager_OnAnyPurchaseFinalized;
        StoreManager.RequestPurchase(ProductIdToBuy, sourceTag, true);
    }

    /// <summary>
    /// Removes itself on the first finalized purchase of any product with any result. A result
    /// other than SUCCESS leaves the dialog open.
    /// </summary>
    private void MiderelStoreManager_OnAnyPurchaseFinalized(StoreProductModel arg1, MiderelStoreManager.StorePurchasedFinalizedResult arg2)
    {
        MiderelStoreManager.OnAnyPurchaseFinalized -= MiderelStoreManager_OnAnyPurchaseFinalized;

		if(arg2 == MiderelStoreManager.StorePurchasedFinalizedResult.SUCCESS)
		{
			// When a trigger is fired, the dialog is not closed here.
			if(dialogAnimator != null && !String.IsNullOrEmpty(PurchaseAnimTriggerName))
			{
        		dialogAnimator.SetTrigger(PurchaseAnimTriggerName);
			}
			else
			{
	            UIDialogManager.CloseDialog(DialogKey);
			}
        }
    }

    private void OnQuitPressed()
    {
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        UIDialogManager.CloseDialog(DialogKey);
    }
}
