/*
 * Fills one reward entry with the item sprite and its amount, written with a leading plus sign,
 * for example 3 as "+3".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Quavinix;

public class QuestCompleteRewardView : OverlayUIDialog
{
    public Image            RewardImage = null;
    public TextMeshProUGUI  RewardText  = null;

    //--------------------------------------------------------------------------
    public void Init(Sprite reward, int amount)
    {
        RewardImage.sprite = reward;
        RewardText.text = string.Format("+{0}", amount);
    }
}
