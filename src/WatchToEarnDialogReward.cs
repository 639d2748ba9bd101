/*
 * One reward panel: writes the amount as "+N" (25 becomes "+25") and an explanation. The
 * three-argument form also sets the image to the item type's inventory sprite. Each UI reference
 * is optional and skipped when unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WatchToEarnDialogReward : MonoBehaviour
{
	public Image RewardImage;
	public TextMeshProUGUI RewardAmountText;
	public TextMeshProUGUI ExplanationText;

	public void Initialize(ulong rewardAmount, string explanation)
	{
		if (this.RewardAmountText != null)
		{
			this.RewardAmountText.text = string.Format("+{0}", rewardAmount);
		}

		if (this.ExplanationText != null)
		{
			this.ExplanationText.text = explanation;
		}
	}

	public void Initialize(ulong rewardAmount, string explanation, MiderelInventoryConstants.InventoryItemType rewardItemType)
	{
		if (this.RewardAmountText != null)
		{
			this.RewardAmountText.text = string.Format("+{0}", rewardAmount);
		}

		if (this.ExplanationText != null)
		{
			this.ExplanationText.text = explanation;
		}

		if (this.RewardImage != null)
		{
			this.RewardImage.sprite = CommonDialogUtils.GetInventoryItemSprite(rewardItemType);
		}
	}
}
