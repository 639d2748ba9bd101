/*
 * Sends the first configured WebRequest when the component starts, with its headers and a UTF-8
 * encoded body, and stores the response text in outString. GetRequest runs as a coroutine: it
 * builds the request, yields until the WWW finishes, then either logs the error or copies the
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

namespace Mitosis.XXXAssetManager {
    [Serializable]
    public class WebRequest
    {
        public HeaderData[] headerData;
        public string name = string.Empty;
        public string uri = string.Empty;
        public string body = string.Empty;
    }

    public class CDNManager : MonoBehaviour {

        public WebRequest[] webReqData;
        public string outString;
        
        private IEnumerator GetRequest(WebRequest webReq)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            foreach(HeaderData d in webReq.headerData){
                // Dictionary.Add throws on a repeated key, so each header key may appear only once
                // per request.
                headers.Add(d.key, d.value);
            }

            Byte[] body = System.Text.Encoding.UTF8.GetBytes(webReq.body);
            // A non-empty body makes WWW send the request as a POST.
            WWW www = new WWW(webReq.uri, body, headers);

            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                try
                {
                    outString = www.text;
                }catch(UnityException e)
                {
                    Debug.Log(e);
                }
            }
        }


        // Use this for initialization
        void Start ()
        {
            // Only the first entry of webReqData is sent, so the array needs at least one element.
            StartCoroutine(GetRequest(webReqData[0]));
        }

        // Update is called once per frame
        void Update ()
        {
		
        }

    }
}
