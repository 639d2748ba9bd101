/*
 * Applies a session-start response to the client. Raw game and player data go to DataManager
 * first, then the session token is stored and the server player model is migrated and checked
 * against the local one. Ads, store, piggy bank, weekend promo and Facebook reward data go to
 * their managers, and gifts are refreshed. Only then is the network session marked valid and
 * online and the session-started notifications raised. PlayerDataResponse is the wrapper that
 * carries the player model in the response.
 */
using UnityEngine;


public class MiderelSessionEndpointModel : SessionEndpointModel
{
    public MiderelSessionEndpointModel()
    {
    }

    /// <summary>
    /// Adds the player data block; gameData, token, user, gifts and requests are read from the
    /// inherited Response.
    /// </summary>
    public class MiderelResponse : Response
    {
        public Mitosis.PlayerDataResponse playerData;
    }

    /// <summary>
    /// The new modifier hides the base class's PayloadHandler, so this class exposes a handler that
    /// expects MiderelResponse.
    /// </summary>
    new public class PayloadHandler : Mitosis.IEndpointPayloadHandler
    {
        public void HandlePayload(Mitosis.IResponseData payload)
        {
            // The payload must be a MiderelResponse; any other type makes the cast null and the next
            // line throws.
            MiderelResponse resultResponse = payload as MiderelResponse;

            // These calls run before any null check below, so they get gameData and playerData as
            // they arrived, possibly null.
            Mitosis.DataManager.ProcessRawData(resultResponse.gameData);
            Mitosis.DataManager.ProcessRawData(resultResponse.playerData);

            Mitosis.BaseManager<Mitosis.NetworkManager>.Instance.SetSessionToken(resultResponse.token);

            // Process player data
            if (resultResponse.playerData != null && resultResponse.playerData.data != null)
            {
                Mitosis.BasePlayerModel localModel = Mitosis.BaseManager<Mitosis.PlayerDataManager>.Instance.GetBasePlayerModel();
                Mitosis.MiderelPlayerModel remoteModel = resultResponse.playerData.data;

                // Process data migration
                Mitosis.BaseManager<Mitosis.MiderelSaveDataMigrationManager>.Instance.MigratePlayerData(ref remoteModel);

                // Nothing below this point touches saved data when the critical data matches; only
                // PlayerID is updated.
                if (localModel.IsCriticalDataDifferent(remoteModel))
                {
                    // Before testing, check if the client is on the Social FTUE.
                    // If was on Social FTUE, this patch doesn't apply
                    bool socialFtueEnabled = localModel.FunnelAnalyticsSeen.ContainsKey("00600_intro_click");

                    if (!socialFtueEnabled)
                    {
                        // The server copy replaces the local model and is saved straight away.
                        Mitosis.BaseManager<Mitosis.PlayerDataManager>.Instance.OverwritePlayerModel(remoteModel);
                        Mitosis.BaseManager<Mitosis.PlayerDataManager>.Instance.SaveData(false);
                    }
                    else
                    {
                        // With the funnel key present, the local model is kept and both models are
                        // handed to the conflict handlers to decide.
                        InvokeConflictDetectedAction(localModel, remoteModel);
                    }
                }
                // Set on the model reference fetched before any overwrite, whenever player data
                // came back.
                localModel.PlayerID = resultResponse.user.id.ToString();
            }

            // Notify Ads manager of retrieved data.
            if (resultResponse.gameData != null && resultResponse.gameData.ads != null)
            {
                Mitosis.BaseManager<Mitosis.AdsManager>.Instance.SetServerData(resultResponse.gameData.ads);
            }

            // Store
            if (resultResponse.gameData != null)
            {
                if (resultResponse.gameData.store != null)
                {
                    Mitosis.CampaignManager.OverwriteServerData(resultResponse.gameData.store);
                    Mitosis.StoreManager.SetServerData(resultResponse.gameData.store);
                    PiggyBankManager.SetServerData(resultResponse.gameData.store.piggyBank);
                    Mitosis.BaseManager<WeekendPromoManager>.Instance.SetServerData(resultResponse.gameData.store.weekendPromo);
                }

                // The reward is updated only if GlobalCommonData exists and rewards holds the
                // facebookConnect key; otherwise it keeps its prior value.
                if (GlobalGameDataManager.GlobalCommonData != null &&
                    resultResponse.gameData.rewards != null &&
                    resultResponse.gameData.rewards.ContainsKey("facebookConnect"))
                {
                    GlobalGameDataManager.GlobalCommonData.FacebookConnectCoinReward = resultResponse.gameData.rewards["facebookConnect"].amount;
                }
            }

            Mitosis.BaseManager<Mitosis.GiftingManager>.Instance.Refresh(resultResponse.gifts, resultResponse.requests);
            // Marking the session valid and online only after every manager has its data means the
            // started notifications below fire against updated state.
            Mitosis.NetworkManager.SessionValid.SetValue(true);
            Mitosis.NetworkManager.Session = Mitosis.NetworkManager.SessionType.Online;

            InvokeSessionStartedAction(resultResponse);

            Mitosis.BaseManager<Mitosis.NetworkManager>.Instance.FireSessionStarted(null);
        }
    }
}

namespace Mitosis
{
    public class PlayerDataResponse : GenericResponse
    {
        public MiderelPlayerModel data = null;
    }
}
