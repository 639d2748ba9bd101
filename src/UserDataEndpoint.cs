/*
 * Handles the player-data endpoint response. When the payload is a Response with a player model,
 * the model is serialized back to JSON, loaded into the PlayerDataManager given at construction,
 * and saved locally. The loaded ID, Facebook name and email are then passed to the Helpshift
 * manager. Any other payload, or one without data, is ignored.
 */
using UnityEngine;
using Mitosis;

public class UserDataEndpoint
{
    public class Request
    {
        public object data = null;
    }

    public class Response : GenericResponse
    {
        public MiderelPlayerModel data = null;

        public override string ToString()
        {
            var result = base.ToString();
            return string.Format("{0}, data: {1}",
                result,
                data);
        }
    }

    public class UserDataPayloadHandler : IEndpointPayloadHandler
    {
        private PlayerDataManager _playerDataManager = null;

        public UserDataPayloadHandler(PlayerDataManager argPlayerDataManager)
        {
            _playerDataManager = argPlayerDataManager;
        }

        public void HandlePayload(IResponseData payload)
        {
            Response postSaveResponse = payload as Response;

            if (postSaveResponse != null && postSaveResponse.data != null)
            {
                // The model goes through JSON text because LoadJsonData takes its input as a
                // string.
                _playerDataManager.LoadJsonData<MiderelPlayerModel>(Newtonsoft.Json.JsonConvert.SerializeObject(postSaveResponse.data));
                _playerDataManager.SaveToLocal();

                // The model is read back after loading, so Helpshift gets the values just loaded.
                BasePlayerModel localData = _playerDataManager.GetBasePlayerModel();
                BaseManager<HelpshiftManager>.Instance.SetUserData(localData.PlayerID, localData.FacebookName, localData.email);
            }
        }
    }
}
