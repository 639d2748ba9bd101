/*
 * Plain data shapes for a user and that user's devices, exchanged with the service;
 * SessionEndpointModel.Request carries one DeviceData. String fields default to empty, so unset
 * values serialize as "" rather than null.
 */
using Mitosis;

namespace Mitosis
{
    /// <summary>
    /// Serialized payload for UsersMeEndpoint end point of service
    /// </summary>
    public class UserData
    {
        public string name = string.Empty;
        public string email = string.Empty;
        public string facebookId = string.Empty;
        public DeviceData[] devices;
    }

    public class DeviceData
    {
        public string id = string.Empty;
        public string platform = string.Empty;
        public string adId = string.Empty;
        public string model = string.Empty;
        public string os = string.Empty;
        public string language = string.Empty;
        public string cloudMessagingToken = string.Empty;
        public string ip_address = string.Empty;
        public string country_code = string.Empty;
        public string time_zone = string.Empty;
    }
}
