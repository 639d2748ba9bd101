namespace Mitosis
{
    /// <summary>
    /// One entry of the player's inbox: a gift of an item (Object) or a friend's request for one
    /// (Request), with the server's record of it.
    /// </summary>
    public class GiftModel
    {
        public enum GiftType
        {
            Object,
            Request
        }

        public GiftType Type;
        public GiftsEndpointModel.GiftResponseModel Data;

        public GiftModel(GiftType type, GiftsEndpointModel.GiftResponseModel data)
        {
            Type = type;
            Data = data;
        }
    }
}
