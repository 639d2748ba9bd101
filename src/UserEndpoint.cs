/*
 * Handles the user endpoint response. When the response has a non-empty token, the response id
 * becomes the player model's PlayerID and the token its access token. The model is then saved
 * locally and NetworkManager.ValidUser is set to true. The request wraps a UserData instance, and
 * the response also carries the creation time, enabled flag, devices and skus.
 */
using System.Collections.Generic;
using UnityEngine;
using Mitosis;

public class UserEndpoint
{
    public class Request
    {
        public UserData UserData = new UserData();
    }

    public class Response : GenericResponse
    {
        public string created = string.Empty;
        public string token = string.Empty;
        public bool enabled;
        public List<string> devices;
        public List<string> skus;
        private MiderelPlayerModel data;

        public override string ToString()
        {
            var result = base.ToString();
            // Prints the enabled flag under the label "active" and leaves out devices, skus and
            // data.
            return string.Format("{0}, active: {1}, created: {2}, token: {3}",
                result,
                this.enabled,
                this.created,
                this.token);
        }
    }

    public class PayloadHandler : IEndpointPayloadHandler
    {
        private PlayerDataManager _playerDataManager;

        public PayloadHandler(PlayerDataManager argPlayerDataManager)
        {
            _playerDataManager = argPlayerDataManager;
        }

        public void HandlePayload(IResponseData payload)
        {
            // This result is not null-checked, so a payload of any other type throws when the
            // token is read.
            Response userResponse = payload as Response;

            // A null or empty token leaves the player model, the local save and ValidUser
            // untouched.
            if (!string.IsNullOrEmpty(userResponse.token))
            {
                _playerDataManager.GetBasePlayerModel().PlayerID = userResponse.id.ToString();
                _playerDataManager.GetBasePlayerModel().SetMitosisAccessToken(userResponse.token);
                _playerDataManager.SaveToLocal();
                NetworkManager.ValidUser.SetValue(true);
            }
        }
    }
}
