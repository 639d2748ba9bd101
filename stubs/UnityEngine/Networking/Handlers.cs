// Stand-in for Unity's download and upload handlers of UnityWebRequest.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        byte[] _data;
        public bool isDone { get; private set; }
        public byte[] data { get { return _data; } }
        public string text { get { return _data == null ? string.Empty : Encoding.UTF8.GetString(_data); } }

        // A handler that can answer without the network (a cached bundle) says so before the request is sent.
        internal virtual bool AnswersLocally() { return false; }

        internal virtual void Receive(byte[] body, bool success)
        {
            _data = body;
            isDone = true;
        }

        public virtual void Dispose() { }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
            contentType = "application/octet-stream";
        }
    }
}
