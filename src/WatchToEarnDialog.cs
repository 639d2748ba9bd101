/*
 * Offers a rewarded ad. Init asks AdsManager for the current reward package and hides all four
 * reward panels. It then shows one panel and sets the title, chosen by item type and by whether
 * the flying ad button opened the dialog. OnOKPressed starts the ad with a result handler, closes
 * the dialog and fires the ad-start callback; a watched ad opens the reward dialog and passes the
 * reward callback on. OnClosePressed closes the dialog, tells AdsManager it was dismissed and
 * fires the reward callback.
 */
using Mitosis;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WatchToEarnDialog : OverlayUIDialog
{
	public WatchToEarnDialogReward CoinReward;
	public WatchToEarnDialogReward HeartReward;
	public WatchToEarnDialogReward BoostReward;
	public WatchToEarnDialogReward FlyingBombReward;
	public TextMeshProUGUI Title;

	private Action _adStartCallback;
	private Action _rewardCallback;
	private string Touchpoint;
	WatchToEarnModel.RewardPackage rewardForDialog;
	
	/// <summary>
	/// Built without data, the dialog has no touchpoint or callbacks and always uses the non-flying
	/// layout.
	/// </summary>
	public override void Construct()
	{
		this._adStartCallback = null;
		this._rewardCallback = null;
		this.Init(false);
	}

	/// <summary>
	/// data must hold, in order: the touchpoint string, the ad-start Action, the reward Action and
	/// the flying-button bool. WatchToEarnFloaterDialog passes an empty string, its own close
	/// method, its reward callback and true.
	/// </summary>
	public override void Construct(object[] data)
	{
		this.Touchpoint = (string)data[0];
		this._adStartCallback = (Action)data[1];
		this._rewardCallback = (Action)data[2];

		bool isFromFlyingAdButton = (bool)data[3];
		this.Init(isFromFlyingAdButton);
	}

	void Init(bool isFromFlyingAdButton)
	{
		WatchToEarnModel.RewardPackage rewardPackage = BaseManager<AdsManager>.Instance.GetAdWatchReward();
		this.rewardForDialog = rewardPackage;
		MiderelInventoryConstants.InventoryItemType rewardItemType = MiderelInventoryConstants.KeyFromString(rewardPackage.RewardKey);

		// Every panel is hidden first so only the one chosen below shows; an item type that no
		// case matches leaves all four hidden.
		this.CoinReward.gameObject.SetActive(false);
		this.HeartReward.gameObject.SetActive(false);
		this.BoostReward.gameObject.SetActive(false);
		this.FlyingBombReward.gameObject.SetActive(false);

		// The flying-button layout uses the FlyingBombReward panel, with the item's sprite, for
		// every item type. Only the title varies, and unmatched types leave the title text
		// unchanged.
		if (isFromFlyingAdButton)
		{
			switch (rewardItemType)
			{
				case MiderelInventoryConstants.InventoryItemType.Coins:					
					SetTitleText("FREE COINS!");
					break;
				case MiderelInventoryConstants.InventoryItemType.Lives:
					SetTitleText("HAVE HEART!");
					break;
				case MiderelInventoryConstants.InventoryItemType.Radial_Boost:
				case MiderelInventoryConstants.InventoryItemType.Linear_Boost:
				case MiderelInventoryConstants.InventoryItemType.Rainbow_Boost:
					SetTitleText("FREE BOOST!");
					break;
				default:
					break;
			}

			string explanatoryText = string.Empty;
			// Singular wording is used only for an amount of exactly 1. For example, 1 gives "a
			// free" plus the display name, and 5 gives "free" plus the plural name.
			if (rewardPackage.RewardAmount == 1)
			{
				explanatoryText = string.Format("Watch a short video and earn a free {0}!", MiderelInventoryConstants.GetItemDisplayName(rewardItemType));
			}
			else
			{
				explanatoryText = string.Format("Watch a short video and earn free {0}!", MiderelInventoryConstants.GetPluralItemDisplayName(rewardItemType));
			}

			this.FlyingBombReward.Initialize(rewardPackage.RewardAmount, explanatoryText, rewardItemType);
			this.FlyingBombReward.gameObject.SetActive(true);
		}
		else
		{
			switch (rewardItemType)
			{
				case MiderelInventoryConstants.InventoryItemType.Coins:
					// Coin and heart panels use the overload without an item type, so their images
					// are left as they are.
					this.CoinReward.Initialize(rewardPackage.RewardAmount, "Watch a short video to reclaim treasure that Ozzy stole!");
					this.CoinReward.gameObject.SetActive(true);
					SetTitleText("REVENGE!");
					break;
				case MiderelInventoryConstants.InventoryItemType.Lives:
					this.HeartReward.Initialize(rewardPackage.RewardAmount, "Watch a short video and I'll give you an extra life!");
					this.HeartReward.gameObject.SetActive(true);
					SetTitleText("HAVE A HEART!");
					break;
				case MiderelInventoryConstants.InventoryItemType.Radial_Boost:
				case MiderelInventoryConstants.InventoryItemType.Linear_Boost:
				case MiderelInventoryConstants.InventoryItemType.Rainbow_Boost:
					this.BoostReward.Initialize(rewardPackage.RewardAmount, "Watch a short video and I'll share some powerups!", rewardItemType);
					this.BoostReward.gameObject.SetActive(true);
					SetTitleText("BOMBS AWAY!");
					break;
				default:
					break;
			}
		}
	}

	#region Callbacks

	public void OnOKPressed()
	{
		AnalyticsHelper.LogGenericEvent("ads", "dialog_accept", "trigger", string.Empty);
		// On Watched, the reward callback goes to the reward dialog, whose Construct makes it that
		// dialog's OnDialogClosed. Skipped and Failed only log, apart from closing that dialog key
		// on failure.
		BaseManager<AdsManager>.Instance.ShowAd(delegate(AdsManager.WatchResult result)
		{
			switch (result)
			{
			case AdsManager.WatchResult.Watched:
				UIDialogManager.ShowDialog<WatchToEarnRewardDialog>("Watch2EarnRewardDialog", new object[]
				{
					this._rewardCallback,
				});
				AnalyticsHelper.LogGenericEvent("ads", "ad_watched", "trigger", this.Touchpoint);
				break;
			case AdsManager.WatchResult.Skipped:
				AnalyticsHelper.LogGenericEvent("ads", "ad_skipped", "trigger", this.Touchpoint);
				break;
			case AdsManager.WatchResult.Failed:
				UIDialogManager.ForceCloseDialog("Watch2EarnRewardDialog");
				UIDialogManager.ForceCloseDialog("Watch2EarnRewardDialog");
				AnalyticsHelper.LogGenericEvent("ads", "fail", "trigger", this.Touchpoint);
				break;
			}
		});
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		// The dialog closes and the ad-start callback runs right after ShowAd is called, without
		// waiting for a result. For the floater, this closes the floater.
		UIDialogManager.CloseDialog(this.DialogKey);
		if (this._adStartCallback != null)
		{
			this._adStartCallback();
		}
	}

	public void OnClosePressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog(this.DialogKey);

		if(AdsManager.Instance != null)
		    AdsManager.Instance.OnAdDismissed();
		
		AnalyticsHelper.LogGenericEvent("ads", "dialog_closed", "trigger", this.Touchpoint);
		// Dismissing without watching still runs the reward callback, so the caller's follow-up
		// happens either way.
		if (this._rewardCallback != null)
		{
			this._rewardCallback();
		}
	}

	#endregion

	/// <summary>
	/// Title is optional; when it is unassigned the text is skipped.
	/// </summary>
	void SetTitleText(string text)
	{
		if(this.Title != null)
		{
			this.Title.text = text;
		}
	}
}
