using System.Text;
using TMPro;

/// <summary>
/// Offers the daily bonus held by the DailyBonusRewardCache passed in data[0]; the claim button
/// gives the rewards and closes the dialog.
/// </summary>
public class DailyBonusDialog : OverlayUIDialog
{
    public TextMeshProUGUI DayText;
    public TextMeshProUGUI RewardsText;

    private DailyBonusRewardCache _rewardCache;

    public override void Construct(params object[] data)
    {
        _rewardCache = data[0] as DailyBonusRewardCache;

        if (DayText)
        {
            DayText.SetText("Day " + (_rewardCache.GetCurrentRewardIndex() + 1));
        }

        if (RewardsText)
        {
            StringBuilder rewards = new StringBuilder();
            foreach (RewardModel reward in _rewardCache.Rewards)
            {
                rewards.AppendLine(reward.quantity + " " + reward.itemInventoryId);
            }
            RewardsText.SetText(rewards.ToString());
        }
    }

    public void OnClaimPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        _rewardCache.ClaimRewards();
        UIDialogManager.CloseDialog(DialogKey);
    }
}
