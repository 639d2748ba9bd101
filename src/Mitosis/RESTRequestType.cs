namespace Mitosis
{
    // The HTTP method of a RESTTask.
    public enum RESTRequestType
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
