/*
 * Plain fields that RESTTask's JSON replies are deserialized into: a shared kind field, a base for
 * successful payloads, and an error shape. Each ToString formats its fields for logging.
 */
namespace Mitosis
{ 
    public class IResponseData
    {
        public string kind = string.Empty;
    }

    public class GenericResponse : IResponseData
    {
        public string etag = string.Empty;
        public string updated = string.Empty;
        public string id = string.Empty;

        public override string ToString()
        {
            return string.Format("kind: {0}, etag: {1}, updated: {2}, id: {3}", kind, etag, updated, id);
        }
    }

    public class ResponseError : IResponseData
    {
        public string code;
        public string message;
        
        public ResponseError()
        {
            // Marks instances built in code, such as RESTTask's parse-error reply, as errors.
            kind = "error";

            code = string.Empty;
            message = string.Empty;
        }

        public override string ToString()
        {
            return string.Format("code: {0}, message: {1}", code, message);
        }
    }
}
