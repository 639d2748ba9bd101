/*
 * Shows weekend promo progress as a stack of layer animators plus milestone number animators. On
 * show, each layer is set to visible, warning or hidden and each milestone to checked or numbered
 * from the player model. A pending win then plays after LayerAddDelay; otherwise, unless opened in
 * warning mode, a pending loss plays. A win adds the newest layer and, if it completes a
 * milestone, chains celebration, milestone and reward-dialog steps through animator state
 * callbacks. A loss removes layers from the top, one every TierRemoveDelaySeconds, with other
 * dialogs' input disabled until the sequence ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mitosis;
using UnityEngine;

public class WeekendPromoCakeDialog : OverlayUIDialog
{
	[Header("Timing")]
	public float TierRemoveDelaySeconds;
	public float LayerAddDelay;

	/// <summary>
	/// _layerToRemove is the count of layers still standing during removal; _lastLayerRemoveIndex
	/// is the count at which removal stops.
	/// </summary>
	private int _layerToRemove;
	private int _lastLayerRemoveIndex;

	private bool _warning;
	private Action _lossAnimCompleteCallback;

	[Header("Progress")]
	public List<Animator> AllLayers = new List<Animator>();
	public List<Animator> MilestoneNumbers = new List<Animator>();

	[Header("Layer Animations")]
	public string LayerAddTrigger = string.Empty;
	public string LayerCelebrationTrigger = string.Empty;
	public string LayerWarningTrigger = string.Empty;
	public string LayerRemoveTrigger = string.Empty;
	public string LayerVisibleTrigger = string.Empty;
	public string LayerHiddenTrigger = string.Empty;
	public string AddCompleteCallback = string.Empty;
	public string RemoveCompleteCallback = string.Empty;

	[Header("Milestone Animations")]
	public string MilestoneCompleteTrigger = string.Empty;
	public string MilestoneCheckMarkTrigger = string.Empty;
	public string MilestoneNumberTrigger = string.Empty;
	public string MilestoneCompleteCallback = string.Empty;

	/// <summary>
	/// -1 until StartLayerAdd sets them.
	/// </summary>
	private int _completedLayerIndex = -1;
	private int _completedMilestoneIndex = -1;

	public override void Construct(object[] data)
	{
		// data[0] true is warning mode: pending losses show as warning layers and are not removed
		// on show, so ConfirmLoss has to be called separately.
		this._warning = (bool)data[0];
	}

	protected override void InternalShowDialog()
	{
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

		this.InitTiers(player);
		this.InitMilestones(player);

		// A pending win takes priority, so a pending loss is not processed in the same showing.
		if (player.PendingPromoWin)
		{
			this.StartCoroutine(this.ConfirmWin());
		}
		else if (this._warning == false && player.PendingPromoLoss > 0)
		{
			this.ConfirmLoss(null);
		}
	}

	protected override void InternalCloseDialog()
	{
		
	}

	public void ConfirmLoss(Action animationsComplete)
	{
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		// With nothing to lose, the callback runs at once and no animation plays.
		if (player.PendingPromoLoss > 0)
		{
			this._lossAnimCompleteCallback = animationsComplete;
			this.StartLayerRemoval(player);
			// StartLayerRemoval has already read its layer counts from the player model before the
			// manager is told to confirm the loss.
			WeekendPromoManager.Instance.ConfirmLoss();
			DisableDialogInput();
		}
		else if (animationsComplete != null)
		{
			animationsComplete();
		}
	}

    private void InitTiers(MiderelPlayerModel player)
    {
		// Example: progress 5, pending loss 2, no win gives layers 0–2 visible, 3–4 warning and 5
		// onward hidden. With a pending win and progress 5, uncompletedIndex becomes 4, so layer 4
		// starts hidden and StartLayerAdd animates it in.
		int uncompletedIndex = player.PromoProgress;
		int visibleLayerIndex = player.PromoProgress - player.PendingPromoLoss;
		
		if(player.PendingPromoWin)
		{
			uncompletedIndex -= 1;
		}
		
		for (int i = 0; i < this.AllLayers.Count; i++)
        {
            Animator tierAnim = AllLayers[i];

			if (i < uncompletedIndex)
			{
				if (i >= visibleLayerIndex)
				{
					tierAnim.SetTrigger(this.LayerWarningTrigger);
				}
				else
				{
					tierAnim.SetTrigger(this.LayerVisibleTrigger);
				}
			}
			else
			{
				tierAnim.SetTrigger(this.LayerHiddenTrigger);
			}
        }
    }

	private void InitMilestones(MiderelPlayerModel player)
	{
		// A pending milestone stays a number until its complete trigger plays. For example,
		// progress 2 with a pending milestone checks index 0 and shows numbers from index 1.
		int milestoneProgress = player.PromoMilestoneProgress;

		if(player.PendingPromoMilestone)
		{
			milestoneProgress -= 1;
		}

		for(int i = 0; i < this.MilestoneNumbers.Count; i++)
		{
			Animator anim = this.MilestoneNumbers[i];

			if(i < milestoneProgress)
			{
				anim.SetTrigger(this.MilestoneCheckMarkTrigger);
			}
			else
			{
				anim.SetTrigger(this.MilestoneNumberTrigger);
			}
		}
	}

	private void StartLayerAdd()
	{
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		
		// PromoProgress counts layers, so the newest layer sits at index progress − 1.
		_completedLayerIndex = player.PromoProgress - 1;
		
		Animator completedLayer = this.AllLayers[_completedLayerIndex];
		completedLayer.SetTrigger(this.LayerAddTrigger);
		
		// Without a milestone the win ends here and input returns at once. With one, input stays
		// disabled until OnRewardComplete.
		if (player.PendingPromoMilestone)
		{
			this._completedMilestoneIndex = player.PromoMilestoneProgress - 1;
			this.DisableDialogInput();
			// Celebration starts only when the layer animator reaches the state named by
			// AddCompleteCallback.
			OnStateChangeCallback.TryRegisterCallback(completedLayer, AddCompleteCallback, TriggerCelebrationAnimations);
		}
		else
		{
			player.PendingPromoWin = false;
			this.EnableDialogInput();
		}
	}

	private void TriggerCelebrationAnimations()
	{
		int startAnimIndex = -1;

		// For milestone index 0, celebration starts at layer 0. Example: MilestoneLayers {3, 7},
		// milestone index 1 and completed layer 6 give startAnimIndex 2, so layers 3 to 6
		// celebrate.
		if(this._completedMilestoneIndex > 0)
		{
			// MilestoneLayers holds the layer count reached at each milestone, so the celebration
			// starts at the first layer above the previous milestone.
			startAnimIndex = BaseManager<WeekendPromoManager>.Instance.PromoData.MilestoneLayers[this._completedMilestoneIndex - 1] - 1;
		}
		
		//Trigger celebrations in all layers up to the newly completed layer
		for (int i = startAnimIndex + 1; i <= this._completedLayerIndex; i++)
		{
			this.AllLayers[i].SetTrigger(this.LayerCelebrationTrigger);
		}
		
		this.MilestoneNumbers[this._completedMilestoneIndex].SetTrigger(this.MilestoneCompleteTrigger);

		// The reward dialog opens only when the milestone animator reaches the
		// MilestoneCompleteCallback state.
		OnStateChangeCallback.TryRegisterCallback(this.MilestoneNumbers[this._completedMilestoneIndex], MilestoneCompleteCallback, ShowRewardDialog);
	}

	private void ShowRewardDialog()
	{
		// OnRewardComplete becomes the reward dialog's OnDialogClosed, so the pending flags clear
		// and input returns only after that dialog closes.
		UIDialogManager.ShowDialog("WeekendPromoRewardDialog", new object[]
		{
			new Action(OnRewardComplete),
		});

		this._completedLayerIndex = 0;
		this._completedMilestoneIndex = 0;
	}

	private void OnRewardComplete()
	{
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		player.PendingPromoWin = false;
		player.PendingPromoMilestone = false;
		// The cleared flags are saved before milestone rewards are processed.
		BaseManager<PlayerDataManager>.Instance.SaveData(true);
		
		BaseManager<WeekendPromoManager>.Instance.ProcessMilestoneRewards();
		
		this.EnableDialogInput();
	}

	private IEnumerator ConfirmWin()
	{
		yield return new WaitForSeconds(this.LayerAddDelay);

		this.StartLayerAdd();
	}

	private void StartLayerRemoval(MiderelPlayerModel player)
	{
		this._layerToRemove = player.PromoProgress;
		this._lastLayerRemoveIndex = player.PromoProgress - player.PendingPromoLoss;
		this.StartCoroutine(this.RemoveNextCakeLayer());
	}

	/// <summary>
	/// Each pass triggers removal on the top standing layer, decrements the count, and if more
	/// remain waits and starts a new coroutine for the next layer. Example: progress 5, loss 2
	/// removes index 4, waits, removes index 3, then waits for layer 3's completion state.
	/// </summary>
	IEnumerator RemoveNextCakeLayer()
	{
		Animator layerAnimator = this.AllLayers[this._layerToRemove-1];
		layerAnimator.SetTrigger(this.LayerRemoveTrigger);
		this._layerToRemove--;

		if (this._layerToRemove > this._lastLayerRemoveIndex)
		{
			yield return new WaitForSeconds(this.TierRemoveDelaySeconds);
			this.StartCoroutine(this.RemoveNextCakeLayer());
		}
		else
		{
			// Completion is always waited for, so OnRemoveComplete calls any given callback and
			// re-enables input.
			OnStateChangeCallback.TryRegisterCallback(layerAnimator, this.RemoveCompleteCallback, this.OnRemoveComplete);
		}
	}

	private void OnRemoveComplete()
	{
		if (this._lossAnimCompleteCallback != null)
		{
			this._lossAnimCompleteCallback();
		}

		this.EnableDialogInput();
	}

	#region Dialog Locking

	/// <summary>
	/// Only the level entry dialog is locked here; EnableDialogInput also re-enables the win
	/// dialog's buttons.
	/// </summary>
	void DisableDialogInput()
	{
		LevelEntryDialogView entryDialog = UIDialogManager.GetLoadedDialog<LevelEntryDialogView>("LevelEntryDialog");
		if (entryDialog != null)
		{
			entryDialog.DisableAllButtons();
		}
	}

	void EnableDialogInput()
	{
		// Each dialog is looked up by key and skipped when it is not loaded.
		Mitosis.MatchThreeGame.M3WinDialog winDialog = UIDialogManager.GetLoadedDialog<Mitosis.MatchThreeGame.M3WinDialog>("M3WinDialog");
		if (winDialog != null)
		{
			winDialog.ReenableButtons();
		}

		LevelEntryDialogView entryDialog = UIDialogManager.GetLoadedDialog<LevelEntryDialogView>("LevelEntryDialog");
		if (entryDialog != null)
		{
			entryDialog.ReenableButtons();
		}
	}

	#endregion
}
