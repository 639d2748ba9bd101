/*
 * Shown after a watched ad, this dialog displays the reward and grants it on click or after
 * AutoCollectDelay seconds, whichever comes first. CollectRewards cancels the pending timer, adds
 * the amount to the player's inventory, saves, tells AdsManager and closes. The Action from
 * Construct becomes OnDialogClosed.
 */
using System;
using UnityEngine;
using Mitosis;

public class WatchToEarnRewardDialog : OverlayUIDialog
{
	public WatchToEarnDialogReward Reward;
	public float AutoCollectDelay;
	public AudioClip RewardIdleLoopAudio;
	public AudioClip CollectRewardAudio;

	private UpdateableAction _updateAction;
	private bool _collecting;

	public override void Construct(object[] data)
	{
		this.OnDialogClosed = (Action)data[0];
		// The package is fetched again in CollectRewards, so the amount granted is whatever
		// GetAdWatchReward returns at collection time.
		WatchToEarnModel.RewardPackage adReward = Mitosis.BaseManager<AdsManager>.Instance.GetAdWatchReward();

		this.Reward.Initialize(adReward.RewardAmount, string.Empty, MiderelInventoryConstants.KeyFromString(adReward.RewardKey));

		this._collecting = false;
	}

	protected override void InternalShowDialog()
	{
		this.StartCollectionTimer();
	}

	#region Callbacks

	public void OnClick()
	{
		// _collecting stops repeated clicks from granting twice; the timed path is cancelled by
		// RemoveAction inside CollectRewards.
		if (!this._collecting)
		{
			this.CollectRewards();
		}
	}

	#endregion

	public void StartCollectionTimer()
	{
		this._updateAction = Mitosis.Updater.ExecuteDelayed(CollectRewards, this.AutoCollectDelay);
		SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(this.RewardIdleLoopAudio, false);
	}

	private void CollectRewards()
	{
		this._collecting = true;
		SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(this.CollectRewardAudio, false);
		Mitosis.Updater.RemoveAction(this._updateAction);
		this._updateAction = null;

		WatchToEarnModel.RewardPackage adReward = Mitosis.BaseManager<AdsManager>.Instance.GetAdWatchReward();
		PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().IncreaseAmount(MiderelInventoryConstants.KeyFromString(adReward.RewardKey), adReward.RewardAmount);
		Mitosis.BaseManager<PlayerDataManager>.Instance.SaveData(true);
		Mitosis.BaseManager<AdsManager>.Instance.OnRewardCollected();

		UIDialogManager.CloseDialog(this.DialogKey);
	}
}
