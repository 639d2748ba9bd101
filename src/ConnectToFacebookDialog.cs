/*
 * Dialog that offers coins for connecting to Facebook. On show it writes the reward amount into
 * coinAmountText. The connect button starts a login, and a successful login closes this dialog,
 * opens the inbox, and also opens the connected dialog while the reward is still uncollected.
 * Closing grants the coins and marks them collected only when shouldRewardPlayerOnClose is set and
 * the player is logged in.
 */
using Mitosis;
using TMPro;
using UnityEngine;

public class ConnectToFacebookDialog : OverlayUIDialog
{
	public TextMeshProUGUI coinAmountText;

	public bool shouldRewardPlayerOnClose;

	protected override void InternalShowDialog ()
	{
		// 500 is used when global common data is not loaded; OnClosePressed uses the same
		// fallback, so the shown and granted amounts agree.
		int coinsForReward = 500;
		if (GlobalGameDataManager.GlobalCommonData != null)
		{
			coinsForReward = GlobalGameDataManager.GlobalCommonData.FacebookConnectCoinReward;
		}
		// A reward of 500 is shown as "+500".
		coinAmountText.text = "+" + coinsForReward;
		base.InternalShowDialog();
	}

	/// <summary>
	/// Called by animation or button
	/// </summary>
	public void OnClosePressed()
	{
		if (shouldRewardPlayerOnClose && BaseManager<FacebookManager>.Instance.IsLoggedIn == true)
		{
			// setup item to reward.
			ulong coinsToReward = 500;
			if (GlobalGameDataManager.GlobalCommonData != null)
			{
				coinsToReward = (ulong)GlobalGameDataManager.GlobalCommonData.FacebookConnectCoinReward;
			}

			// mark that player has collected this
			PlayerDataManager.BasePlayerModel.HasCollectedFBConnectReward = true;

            // reward
            PlayerDataManager.BasePlayerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Coins.ToString(), coinsToReward);
		}
		// The sound plays and the dialog closes whether or not coins were granted.
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog (DialogKey);
	}

	/// <summary>
	/// Called by animation or button
	/// </summary>
	public void OnFBConnectPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		if (BaseManager<FacebookManager>.Instance != null) {
			BaseManager<FacebookManager>.Instance.LogIn (OnFacebookLogin);
		}
	}

	/// <summary>
	/// This callback acts only on success, so a failed or cancelled login leaves this dialog open.
	/// </summary>
	private void OnFacebookLogin(bool loggedIn) {
		if (loggedIn) {
			UIDialogManager.CloseDialog (DialogKey);
            UIDialogManager.ShowDialog(MiderelDialogKeyTypes.InboxDialog);
            // show connected to facebook popup if they haven't collected the reward.
			if (PlayerDataManager.BasePlayerModel != null && PlayerDataManager.BasePlayerModel.HasCollectedFBConnectReward == false) {
                UIDialogManager.ShowDialog(MiderelDialogKeyTypes.ConnectedToFacebookDialog);
			}
		}
	}
}
