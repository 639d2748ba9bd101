// Stand-in for Unity's WWW: a UnityWebRequest (GET, or POST with a body and headers) sent at once;
// yielding it waits until it is done.
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, System.IDisposable
    {
        readonly UnityWebRequest _request;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _request = postData == null ? UnityWebRequest.Get(url)
                : new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            if (headers != null)
                foreach (var h in headers) _request.SetRequestHeader(h.Key, h.Value);
            _request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !_request.isDone; } }
        public string error { get { return _request.isDone ? _request.error : null; } }
        public string text { get { return _request.isDone ? _request.downloadHandler.text : string.Empty; } }
        public byte[] bytes { get { return _request.isDone ? _request.downloadHandler.data : new byte[0]; } }
        public void Dispose() { _request.Dispose(); }
    }
}
