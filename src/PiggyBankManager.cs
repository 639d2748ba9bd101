/*
 * Applies piggy bank campaign settings from the server to the current player and to the global
 * campaign list. SetServerData does nothing if the data is null or no MiderelPlayerModel is
 * available. Otherwise it creates or refreshes the player's campaign and stores it on the player.
 * It then upserts the campaign into GlobalGameDataManager.CampaignData.Campaigns under its id,
 * sets the global multiplier, and caps the piggy bank inventory counter.
 */
using Mitosis;
using UnityEngine;

public class PiggyBankManager
{
    /// <summary>
    /// Creates and updates piggy bank campaign models with data received from server. 
    /// </summary>
    public static void SetServerData(PiggyBankServerData argServerData)
    {
        if (argServerData != null)
        {
            MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            if (playerModel != null)
            {
                CampaignModel piggyBankCampaign = playerModel.piggybankCampaign;
                if (piggyBankCampaign == null)
                {
                    // A new campaign takes isDisabled from forceEnabled on first creation.
                    piggyBankCampaign = new CampaignModel();
                    piggyBankCampaign.CampaignId = "Piggy_Bank_Campaign";
                    piggyBankCampaign.startDate = argServerData.startDate;
                    piggyBankCampaign.endDate = argServerData.endDate;
                    piggyBankCampaign.metaUIButtonPrefab = "PiggyBankButtonPrefab";
                    piggyBankCampaign.isDisabled = !argServerData.forceEnabled;
                }
                else
                {
                    // An existing campaign is rewritten only when the server end date differs.
                    // With an equal end date, a new start date or forceEnabled value is ignored,
                    // though the multiplier and cap below still update.
                    if (argServerData.endDate != piggyBankCampaign.endDate)
                    {
                        piggyBankCampaign.CampaignId = "Piggy_Bank_Campaign";
                        piggyBankCampaign.startDate = argServerData.startDate;
                        piggyBankCampaign.endDate = argServerData.endDate;
                        piggyBankCampaign.metaUIButtonPrefab = "PiggyBankButtonPrefab";
                        // isDisabled follows forceEnabled on this path too.
                        piggyBankCampaign.isDisabled = !argServerData.forceEnabled;
                    }
                }

                playerModel.piggybankCampaign = piggyBankCampaign;

                // Add would throw on an existing key, so the id is checked first. Either branch
                // leaves the dictionary holding this campaign object.
                if (!GlobalGameDataManager.CampaignData.Campaigns.ContainsKey(piggyBankCampaign.CampaignId))
                {
                    GlobalGameDataManager.CampaignData.Campaigns.Add(piggyBankCampaign.CampaignId, piggyBankCampaign);
                }
                else
                {
                    GlobalGameDataManager.CampaignData.Campaigns[piggyBankCampaign.CampaignId] = piggyBankCampaign;
                }

                GlobalGameDataManager.GlobalCommonData.PiggyBankMultiplier = argServerData.multiplier;
                // The cap applies only if the player already has a piggy bank inventory entry;
                // none is created here.
                if (playerModel.InventoryData.ContainsKey(MiderelInventoryConstants.PIGGY_BANK_KEY))
                {
                    playerModel.InventoryData[MiderelInventoryConstants.PIGGY_BANK_KEY]._maxCounterAmount =
                        (ulong) argServerData.maxCoinCount;
                }
            }
        }
    }
}
