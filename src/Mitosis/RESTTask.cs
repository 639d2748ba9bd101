/*
 * Sends one HTTP request to the backend, retries it after a fixed delay on network or HTTP errors,
 * and turns the JSON reply into a typed envelope. CustomExecute builds and sends the
 * UnityWebRequest and registers OnUpdate to poll it on each update. When the request completes,
 * OnUpdate either schedules CustomExecute again, calls OnFailure, or calls OnSuccess. Both outcome
 * paths read the body through GetResponseData into Response and pass the data or error object to
 * DataManager.ProcessRawData before finishing or failing the task.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;


namespace Mitosis
{
    //
    // Wraps the basic header info we send back to the server.
    //
    public class RESTRequestHeader
    {
        /// <summary>
        /// Seconds assigned to UnityWebRequest.timeout on every attempt, including retries.
        /// </summary>
        public const int HTTP_TIMEOUT_SECONDS = 10;

        public string Name;
        public string Value;

        public RESTRequestHeader (string name, string value)
        {
            Name = name;
            Value = value;
        }
    }


    //
    // RESTTask wraps an HTTP request. The data required from the server is also wrapped up in an object we deserialize to.
    //
    public class RESTTask<T> : Task where T : GenericResponse
    {
        /// <summary>
        /// Envelope that the whole reply body is deserialized into; data is parsed as T and error
        /// as ResponseError.
        /// </summary>
        public class RESTResponse
        {
            public bool success;
            public T data;
            public ResponseError error;

            public int status;

            public string apiVersion = string.Empty;
            public string environment = string.Empty;
            public string traceId = string.Empty;

            public void DebugLog()
            {
                Log.Show(Log.REST_TASK_CHANNEL, "id: " + traceId );
                Log.Show(Log.REST_TASK_CHANNEL, "api_version: " + apiVersion );
                Log.Show(Log.REST_TASK_CHANNEL, "success: " + success );

                if(data != null)
                    Log.Show(Log.REST_TASK_CHANNEL, "data: " + data.ToString() );

                if(error != null)
                    Log.Show(Log.REST_TASK_CHANNEL, "error: " + error.ToString() );
            }
        }


        public RESTResponse Response { get; private set; }

        private UpdateableAction          _updateAction;
        private RESTRequestType           _requestType;
        private string                    _requestURI;
        private List<RESTRequestHeader>   _requestHeaders;
        private string                    _requestBody;
        private UnityEngine.Networking.UnityWebRequest      _webRequest;
        private AsyncOperation            _asyncOp;

        /// <summary>
        /// Retries left after an error. Each error decrements it, with a floor of -1. With 2, the
        /// first two errors retry and the third fails. With -1, Max(-1, -2) keeps it at -1, so it
        /// never reaches 0 and retries never stop.
        /// </summary>
        public int _reattemptsBeforeFailure;
        /// <summary>
        /// Delay passed to Updater.ExecuteDelayed before each retry.
        /// </summary>
        public float _reattemptTimer;


        // CONSTRUCTORS --
        public RESTTask(string name, RESTRequestType type, string endpoint, List<RESTRequestHeader> headers, string body, int argReattempts)
            : base(name)
        {
            _requestType    = type;
            // This is plain concatenation, so the endpoint must carry any separator the backend
            // URL lacks.
            _requestURI     = DataManager.DefaultBackendUrl + endpoint;
            _requestHeaders = headers;
            _requestBody    = body;

            // reattempts set to -1 assume failing over and over again.
            _reattemptsBeforeFailure = argReattempts;

            _reattemptTimer = 2.5f;
        }


        // TASK IMPLEMENTATION --

        protected override void CustomExecute()
        {
            switch(_requestType)
            {
                case RESTRequestType.GET:
                    _webRequest = UnityEngine.Networking.UnityWebRequest.Get(_requestURI);
                    break;

                case RESTRequestType.POST:
                    // Body needed.
                    byte[] postData = null;
                    if (string.IsNullOrEmpty(_requestBody) == false)
                    {
                        postData = Encoding.UTF8.GetBytes(_requestBody);
                    }
                    // Put attaches the body bytes as a raw upload. Switching the method afterwards
                    // sends them as a POST body instead of the form encoding UnityWebRequest.Post
                    // would apply. A null or empty body sends no data.
                    _webRequest = UnityEngine.Networking.UnityWebRequest.Put(_requestURI, postData);
                    _webRequest.method = "POST";
                    break;

                case RESTRequestType.PUT:
                    // Body needed.
                    byte[] putData = null;
                    if (string.IsNullOrEmpty(_requestBody) == false)
                    {
                        putData = Encoding.UTF8.GetBytes(_requestBody);
                    }
                    _webRequest = UnityEngine.Networking.UnityWebRequest.Put(_requestURI, putData);
                    break;

                case RESTRequestType.DELETE:
                    _webRequest = UnityEngine.Networking.UnityWebRequest.Delete(_requestURI);
                    // Delete creates no download handler, and GetResponseData reads
                    // downloadHandler.text, so one is attached here.
                    _webRequest.downloadHandler = new DownloadHandlerBuffer();
                    break;
            }

            foreach (RESTRequestHeader header in _requestHeaders)
            {
                _webRequest.SetRequestHeader(header.Name, header.Value);
            }

            _webRequest.timeout = RESTRequestHeader.HTTP_TIMEOUT_SECONDS;

            // Each attempt, including retries, builds a fresh request and registers a new polling
            // action.
            _asyncOp     = _webRequest.SendWebRequest();
            _updateAction = Updater.ExecuteUntilRemoved(OnUpdate);
        }



        // PRIVATE --

        private void OnUpdate()
        {

            if(_asyncOp.isDone)
            {
                if(_webRequest.isNetworkError || _webRequest.isHttpError)
                {
                    //Reattempts flag set -- no reattempts push to failure
                    if(_reattemptsBeforeFailure == 0)
                    {
                        OnFailure(); //Failure
                    }
                    else
                    {
                        _reattemptsBeforeFailure = Mathf.Max(-1, _reattemptsBeforeFailure - 1);
                        // ExecuteDelayed only queues the retry, so the removal below still targets
                        // this attempt's polling action before CustomExecute replaces it.
                        Updater.ExecuteDelayed(CustomExecute, _reattemptTimer);
                    }
                }
                else
                {
                    OnSuccess();
                }
                // Removed in every completed case so a finished request is not polled again.
                Updater.RemoveAction(_updateAction);
            }
        }

        private void OnSuccess()
        {
            // Any exception during parsing or processing, including a failed reply whose error is
            // null, ends in Fail with the exception message.
            try
            {
                GetResponseData();
                if(Response.success)
                {
                    DataManager.ProcessRawData(Response.data);	// queue up data for processing once we're back on main thread

                    MarkAsFinished();
                }
                else
                {
                    DataManager.ProcessRawData(Response.error);
                    Fail(Response.error.ToString());
                }
            }
            catch(System.Exception e)
            {
                Fail("Exception while parsing respose data: " + e.Message);
            }
        }

        private void OnFailure()
        {
            Debug.LogError("RESTTask Failed: " + _webRequest.error);

            // A network error also sets NetworkManager.InternetConnected to false, which
            // StartSessionTask checks before trying to connect.
            if(_webRequest.isNetworkError)
            {
                NetworkManager.InternetConnected.SetValue(false);
            }

            if(_webRequest.isHttpError)
            {
                // Didn't we get response data on err?
                GetResponseData();
                // Response can be null when the body deserializes to nothing, such as an empty
                // body, so both checks are needed before the error is used.
                if(Response != null && Response.error != null)
                {
                    DataManager.ProcessRawData(Response.error);
                    Fail(Response.error.ToString());
                }
                else
                {
                    Fail("Unknown http error");
                }
            }
            else
            {
                Fail(_webRequest.error);
            }
        }

        private void GetResponseData()
        {
            try
            {
                Log.Show(Log.REST_TASK_CHANNEL, _webRequest.downloadHandler.text );
                // TypeNameHandling.None makes the serializer ignore type names in the JSON, so
                // only RESTResponse and its declared field types are created.
                Response = JsonConvert.DeserializeObject<RESTResponse>(_webRequest.downloadHandler.text
                    , new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
            }
            catch(System.Exception e)
            {
                Debug.LogError("Could not parse server response: " + e.Message);
                Log.Error(Log.REST_TASK_CHANNEL, "Could not parse server response: " + e.Message);
                // A parse failure becomes a synthetic failed reply with status 400 and code
                // CLIENT_PARSE_ERROR, so callers get a Response with success false and take their
                // failure branch.
                Response = new RESTResponse()
                {
                    success = false,
                    status = (int)System.Net.HttpStatusCode.BadRequest,
                    error = new ResponseError()
                    {
                        code = "CLIENT_PARSE_ERROR",
                        message = e.Message
                    }
                };
            }
        }
    }
}
