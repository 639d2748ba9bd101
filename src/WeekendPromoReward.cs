/*
 * One promo reward slot: shows the amount as "+N" and, in the two-argument form, the item type's
 * inventory sprite. Unassigned text or image references are skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeekendPromoReward : MonoBehaviour
{
    public Image RewardImage;
    public TextMeshProUGUI RewardAmountText;

    public void Initialize(ulong rewardAmount)
    {
        if (this.RewardAmountText != null)
        {
            this.RewardAmountText.text = string.Format("+{0}", rewardAmount);
        }
    }

    public void Initialize(ulong rewardAmount, MiderelInventoryConstants.InventoryItemType rewardItemType)
    {
        if (this.RewardAmountText != null)
        {
            this.RewardAmountText.text = string.Format("+{0}", rewardAmount);
        }

        if (this.RewardImage != null)
        {
            this.RewardImage.sprite = CommonDialogUtils.GetInventoryItemSprite(rewardItemType);
        }
    }
}
