using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Quavinix;
using Mitosis;
using Mitosis.DecoratorMetaGame;

/// <summary>
/// Shows a finished quest's rewards; a click grants them, advances the quest and moves on.
/// </summary>
public class QuestCompleteDialog : OverlayUIDialog
{
    public GameObject       RewardPrefab     = null;
    public Transform        RewardsContainer = null;
    public TextMeshProUGUI  QuestText        = null;

    QuestModel _completedQuest = null;
    string _zoneLoadId = null;

    //--------------------------------------------------------------------------
    public override void Construct(object[] data)
    {
        // data must be { QuestModel, zone id string }.
        _completedQuest = data[0] as QuestModel;
        _zoneLoadId = data[1] as string;

        if (QuestText != null)
        {
            QuestText.text = _completedQuest.Description;
        }

        int count = 1;
        // Setup the rewards
        foreach (var item in _completedQuest.Rewards)
        {
            GameObject rewardObj = GameObject.Instantiate(RewardPrefab, RewardsContainer);

            // Rewards are named Prize1, Prize2, ... in reward order.
            rewardObj.name = string.Format("Prize{0}", count);

            QuestCompleteRewardView rewardView = rewardObj.GetComponent<QuestCompleteRewardView>();
            rewardView.Init(CommonDialogUtils.GetInventoryItemSprite(item.Key), item.Value);

            count++;
        }
    }

    //--------------------------------------------------------------------------
    public override void OnPointerClick(PointerEventData eventData)
    {
        var player = PlayerDataManager.BasePlayerModel;
        var taskProvider = PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();

        // Set the next quest to the current active.
        taskProvider.CurrentActiveQuestGUID = GlobalGameDataManager.MetaQuestsModel.GetNextQuestGUID(taskProvider.CurrentActiveQuestGUID);
        taskProvider.PendingCompletedQuestGUID = string.Empty;

        // Pour out all the rewards!
        foreach (var item in _completedQuest.Rewards)
        {
            MiderelInventoryConstants.InventoryItemType reward = MiderelInventoryConstants.KeyFromString(item.Key);
            player.IncreaseAmount(reward.ToString(), (ulong)item.Value);
        }

        // Just save now, we don't want them to lose out on pending quest if they crash or minimize app.
        PlayerDataManager.Instance.SaveData(true);

        UIDialogManager.CloseDialog(DialogKey);

        // If the quest was given to the player from the meta we will be given a zone to load afterwards!
        if (_zoneLoadId != string.Empty)
        {
            GlobalGameDataManager.LoadMeta(_zoneLoadId, DecoratorMetaPlayer.Instance.Scene.Key);
        }
        else
        {
            // The quest was taken from the meta! Just go directly into the next quest.
            TaskManager.Instance.PlayNextTask();
        }
    }
}
