/*
 * Shows milestone prizes through PrizeSwitcher and closes on click or after AutoCollectDelay
 * seconds, whichever comes first. It grants nothing itself. The Action from Construct becomes
 * OnDialogClosed; WeekendPromoCakeDialog passes its OnRewardComplete, which clears the pending
 * flags and processes rewards.
 */
using System;
using Mitosis;
using UnityEngine;

public class WeekendPromoRewardDialog : OverlayUIDialog
{
	[Header("Rewards")]
	public WeekendPromoPrizeSwitcher PrizeSwitcher;
	
	[Header("Timing")]
	public float AutoCollectDelay;

	[Header("Audio")]
	public AudioClip RewardIdleLoopAudio;
	public AudioClip CollectRewardAudio;

	private UpdateableAction _updateAction;
	private bool _collecting;

	public override void Construct(object[] data)
	{
		this.OnDialogClosed = (Action)data[0];

		this._collecting = false;
	}

	protected override void InternalShowDialog()
	{
		this.StartCollectionTimer();
	}

	#region Callbacks

	public void OnClick()
	{
		// _collecting stops a second click from replaying the collect sound and closing again.
		if (!this._collecting)
		{
			this.CollectRewards();
		}
	}

	#endregion

	public void StartCollectionTimer()
	{
		this._updateAction = Mitosis.Updater.ExecuteDelayed(this.CollectRewards, this.AutoCollectDelay);

		SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(this.RewardIdleLoopAudio, false);
	}

	private void CollectRewards()
	{
		this._collecting = true;

		SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(this.CollectRewardAudio, false);

		Mitosis.Updater.RemoveAction(this._updateAction);
		this._updateAction = null;

		UIDialogManager.CloseDialog(this.DialogKey);
	}
}
