// Stand-in for Unity's UnityWebRequest: real HTTP through HttpClient. SendWebRequest starts the
// request; the frame loop (StandInPlayer.Frame) polls it and completes its AsyncOperation once the
// response has arrived, so no frame waits on the network.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> InFlight = new List<UnityWebRequest>();

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        Task<HttpResponseMessage> _response;
        Task<byte[]> _body;
        CancellationTokenSource _cancel;
        UnityWebRequestAsyncOperation _operation;
        bool _timedOut;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        /// <summary>
        /// This stub jumps from 0 to 1 on completion, while Unity reports the fraction received as
        /// the body arrives.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : 0f; } }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }

        public void SetRequestHeader(string name, string value) { _headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; create a new request.");
            _operation = new UnityWebRequestAsyncOperation();
            InFlight.Add(this);
            if (downloadHandler != null && downloadHandler.AnswersLocally()) return _operation;

            var request = new HttpRequestMessage(new HttpMethod(method), url);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            if (body != null) request.Content = new ByteArrayContent(body);
            foreach (var h in _headers)
            {
                if (request.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                request.Content.Headers.Remove(h.Key);
                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (request.Content != null && request.Content.Headers.ContentType == null && uploadHandler != null && uploadHandler.contentType != null)
                request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);

            _cancel = new CancellationTokenSource();
            if (timeout > 0) _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            CancellationToken token = _cancel.Token;
            _response = Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
            _body = _response.ContinueWith(t => t.Result.Content.ReadAsByteArrayAsync(token), TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap();
            return _operation;
        }

        public void Abort()
        {
            if (_cancel != null && !isDone) _cancel.Cancel();
        }

        public void Dispose()
        {
            Abort();
            InFlight.Remove(this);
            // Only the download handler is disposed in this stub, while Unity by default disposes
            // the upload handler too.
            if (downloadHandler != null) downloadHandler.Dispose();
        }

        bool ResponseArrived { get { return _response == null || _response.IsFaulted || _response.IsCanceled || (_body != null && _body.IsCompleted); } }

        // Called by the frame loop: completes the requests whose response has arrived.
        internal static void PollAll()
        {
            foreach (UnityWebRequest r in InFlight.ToArray())
                if (r.ResponseArrived) r.Finish();
        }

        // Blocks until every request in flight has its response (or the time is up); engine control only.
        internal static bool WaitAll(int millisecondsTimeout)
        {
            var tasks = new List<Task>();
            foreach (UnityWebRequest r in InFlight.ToArray())
                if (!r.ResponseArrived) tasks.Add((Task)r._body ?? r._response);
            try { return Task.WaitAll(tasks.ToArray(), millisecondsTimeout); }
            catch (AggregateException) { return true; }
        }

        void Finish()
        {
            InFlight.Remove(this);
            byte[] data = null;
            if (_response == null)
            {
                // answered by the download handler (a cached asset bundle)
            }
            else if (_response.IsFaulted || _response.IsCanceled || _body.IsFaulted || _body.IsCanceled)
            {
                isNetworkError = true;
                _timedOut = timeout > 0 && _cancel.IsCancellationRequested;
                Exception e = _response.Exception?.GetBaseException() ?? _body.Exception?.GetBaseException();
                error = _timedOut ? "Request timeout" : e is HttpRequestException ? "Cannot connect to destination host" : (e?.Message ?? "Request aborted");
            }
            else
            {
                HttpResponseMessage response = _response.Result;
                responseCode = (long)response.StatusCode;
                data = _body.Result;
                if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                response.Dispose();
            }
            if (downloadHandler != null) downloadHandler.Receive(data, !isNetworkError && !isHttpError);
            isDone = true;
            _operation.Complete();
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }
}
