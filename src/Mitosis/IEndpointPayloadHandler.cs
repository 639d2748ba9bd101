namespace Mitosis
{
    // A class that takes over a server payload of one kind (DataManager.RegisterRawDataHandler).
    public interface IEndpointPayloadHandler
    {
        void HandlePayload(IResponseData payload);
    }
}
