/*
 * Floating button that shows the current ad reward's sprite. A click opens Watch2EarnDialog in its
 * flying-button layout. Its own close method goes in as that dialog's ad-start callback, so the
 * floater closes once the ad is requested, and the reward callback is passed through.
 */
using System;
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WatchToEarnFloaterDialog : OverlayUIDialog
{
	public Image RewardImage;

	private Action _rewardCallback;
	private string touchpointThatOpenedFloater;

	public override void Construct(object[] data)
	{
		WatchToEarnModel.RewardPackage adReward = Mitosis.BaseManager<AdsManager>.Instance.GetAdWatchReward();
		
		// data holds the reward Action first and the touchpoint string second.
		this._rewardCallback = (Action)data[0];
		this.touchpointThatOpenedFloater = (string)data[1];

		this.RewardImage.sprite = CommonDialogUtils.GetInventoryItemSprite(adReward.RewardKey);
	}

	public void OnButtonClicked()
	{
		Action closeCallback = CloseFloater;

		UIDialogManager.ShowDialog("Watch2EarnDialog", new object[]
		{
			string.Empty,
			closeCallback,
			this._rewardCallback,
			true,
		});
	}

	private void CloseFloater()
	{
		UIDialogManager.CloseDialog(this.DialogKey);
	}
}
