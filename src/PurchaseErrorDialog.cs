/*
 * Shows a failed store purchase in an overlay dialog. Construct reads the finalized result from
 * data[0] and sets the label and button text to match it. For insufficient currency it also sends
 * the player to the coins store. Closing plays a sound, removes the listener that Construct added
 * and closes the dialog by its key.
 */
using Mitosis;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseErrorDialog : OverlayUIDialog
{
	public Button CloseButton;
	public TextMeshProUGUI ConfirmationLabel = null;
	public TextMeshProUGUI ButtonText = null;

	/// <summary>
	/// Used as the result when Construct gets an empty array; in that case both labels keep the
	/// text they already had.
	/// </summary>
	private MiderelStoreManager.StorePurchasedFinalizedResult _result = MiderelStoreManager.StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT;

	public override void Construct(object[] data)
	{
		// With no data no text changes, but the close listener is still added below.
		if(data.Length > 0)
		{
			_result = (MiderelStoreManager.StorePurchasedFinalizedResult)data[0];
			
			if(_result == MiderelStoreManager.StorePurchasedFinalizedResult.FAIL_MAX_NUM_INVENTORY_MET)
			{
				ConfirmationLabel.text = "ALREADY AT MAXIMUM ITEM AMOUNT";
				ButtonText.text = "OKAY";
			}
			else if(_result == MiderelStoreManager.StorePurchasedFinalizedResult.FAIL_PRODUCT_DISABLED_BY_ITEM_OWNERSHIP)
			{
				ConfirmationLabel.text = "PRODUCT NOT AVAILIBLE FOR PURCHASE";
				ButtonText.text = "OKAY";
			}
			else if(_result == MiderelStoreManager.StorePurchasedFinalizedResult.FAIL_INSUFFICIENT_CURRENCY)
			{
				ConfirmationLabel.text = "NOT ENOUGH COINS FOR PURCHASE";
				ButtonText.text = "BUY COINS";

				// If the combined store is already open it only switches to the coins tab;
				// otherwise the store opens on coins with "purchase_error" as its source.
				CombinedStoreDialog storeDialog = UIDialogManager.GetLoadedDialog<CombinedStoreDialog>();
				if(storeDialog != null && storeDialog.IsDialogShowing())
				{
					storeDialog.TrySwitchTabs(MiderelStoreManager.Context.Coins);
				}
				else
				{
					MiderelStoreManager.Show(MiderelStoreManager.Context.Coins, "purchase_error");
				}
			}
			else if(_result == MiderelStoreManager.StorePurchasedFinalizedResult.FAIL_IAP_STORE_FAILED)
			{
				ConfirmationLabel.text = "IN-APP PURCHASE FAILED";
				ButtonText.text = "OKAY";
			}
			else if(_result == MiderelStoreManager.StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT)
			{
				ConfirmationLabel.text = "THERE WAS AN UNEXPECTED ERROR WITH YOUR PURCHASE";
				ButtonText.text = "OKAY";
			}
		}

		// Unity's bool test on the Button is false when it is unassigned or destroyed.
		if(CloseButton)
		{
			CloseButton.onClick.AddListener(OnClosePressed);
		}
	}

	public void OnClosePressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		
		if(CloseButton)
		{
			CloseButton.onClick.RemoveListener(OnClosePressed);
		}
		
		UIDialogManager.CloseDialog("PurchaseErrorDialog");
	}

	/// <summary>
	/// Takes the same path as the close button: sound, listener removal, close.
	/// </summary>
	public void OnOkayPressed()
	{
		OnClosePressed();
	}
}
