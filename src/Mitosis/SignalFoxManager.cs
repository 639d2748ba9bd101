/*
 * Builds analytics event payloads and posts them as JSON to a SignalFox HTTP endpoint. Each
 * payload class extends LogEventPayload, names its event table and adds its fields to the base
 * event data. Some classes also build a separate dictionary with a timestamp, uid, time zone or
 * app id added through SFAnalyticEventUtils. SignalFoxManager.LogEvent takes a payload or a ready
 * dictionary, serializes it as a one-element JSON array, appends an endpoint path to the base URL
 * and starts a coroutine that POSTs it with a bearer token. The on/off switch only decides whether
 * that coroutine starts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

using Newtonsoft.Json;

namespace Mitosis {

    /// <summary>
    /// Event for the "bonus" table, carrying two name fields, an item and a quantity.
    /// </summary>
    public class DailyBonusEventPayload: LogEventPayload
    {
        public string nameMajor;
        public string nameMinor;
        public string item;
        public int quantity;

        public DailyBonusEventPayload() : base()
        {
        }

        public override string GetEventTableName()
        {
            return "bonus";
        }

        public override Dictionary<string, object> GetEventData()
        {
            // Dictionary.Add throws ArgumentException if the base data already holds one of these
            // keys, so field keys must differ from the base keys.
            Dictionary<string, object> data = base.GetEventData();
            data.Add("nameMajor", nameMajor);
            data.Add("nameMinor", nameMinor);
            data.Add("item", item);
            data.Add("quantity", quantity);

            return data;
        }

        /// <summary>
        /// Builds a new flat dictionary instead of extending the base data. Only uid is copied from
        /// the base, nameMajor is sent as type, and nameMinor goes into the generic char_value_1
        /// slot, with char_name_1 holding the literal label.
        /// </summary>
        public Dictionary<string, object> GetSFEventData()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            Dictionary<string, object> nameValuePair = base.GetEventData();

            SFAnalyticEventUtils.AddEventTimestampToEvent(ref dict);
            // The indexer throws KeyNotFoundException if the base data has no uid entry.
            dict.Add("uid", nameValuePair["uid"]);
            dict.Add("item", item);
            dict.Add("quantity", quantity);
            dict.Add("type", nameMajor);
            dict.Add("char_value_1", nameMinor);
            dict.Add("char_name_1", "nameMinor");
            SFAnalyticEventUtils.AddAppIdToEvent(ref dict);

            return dict;
        }
    }

    public class GiftEventPayload: LogEventPayload
    {
        /// <summary>
        /// These fields start as empty strings, so unset values serialize as "" rather than null.
        /// </summary>
        public string recipient = string.Empty;
        public string action = string.Empty;
        public string item = string.Empty;        
        public int quantity;

        public GiftEventPayload() : base()
        {
        }

        public override string GetEventTableName()
        {
            return "gift";
        }

        public override Dictionary<string, object> GetEventData()
        {
            Dictionary<string, object> data = base.GetEventData();
            data.Add("recipient", recipient);
            data.Add("action", action);
            data.Add("item", item);
            data.Add("quantity", quantity);

            return data;
        }
    }    

    public class FacebookEventPayload: LogEventPayload
    {
        public string fbid;
        public string firstName;
        public string lastName;
        public string gender;
        public string email;
        public int numFriends;
        public string trigger;

        public FacebookEventPayload() : base()
        {            
        }

        public override string GetEventTableName()
        {
            return "facebook";
        }

        /// <summary>
        /// Maps camelCase fields to snake_case keys such as first_name and num_friends.
        /// </summary>
        public override Dictionary<string, object> GetEventData()
        {
            Dictionary<string, object> data = base.GetEventData();
            data.Add("fbid", fbid);
            data.Add("first_name", firstName);
            data.Add("last_name", lastName);
            data.Add("gender", gender);
            data.Add("email", email);
            data.Add("num_friends", numFriends);
            data.Add("trigger", trigger);

            return data;
        }
    }

    /// <summary>
    /// Unlike FacebookEventPayload, GetEventData here builds the "login" record from scratch and
    /// copies only uid and platform from the base dictionary; it also reads both through the
    /// indexer, which throws if either is missing.
    /// </summary>
    public class SFFacebookEventPayload: LogEventPayload
    {
        public string fbid;
        public string firstName;
        public string lastName;
        public string gender;
        public string email;
        public int numFriends;
        public string trigger;
        public string appVersion;
        /// <summary>
        /// Label sent as int_name_1 for the value in int_value_1, which carries numFriends.
        /// </summary>
        public string intName1 = "num friends";
        public string loginType = "facebook";

        public SFFacebookEventPayload() : base()
        {            
        }

        public override string GetEventTableName()
        {
            return "login";
        }

        public override Dictionary<string, object> GetEventData()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            Dictionary<string, object> nameValuePair = base.GetEventData();

            SFAnalyticEventUtils.AddEventTimestampToEvent(ref dict);
            dict.Add("uid", nameValuePair["uid"]);
            dict.Add("platform", nameValuePair["platform"]);
            SFAnalyticEventUtils.AddTimeZoneToEvent(ref dict);
            dict.Add("login_id", fbid);
            dict.Add("first_name", firstName);
            dict.Add("last_name", lastName);
            dict.Add("gender", gender);
            dict.Add("email", email);
            dict.Add("int_value_1", (ulong)numFriends);
            dict.Add("placement", trigger);
            dict.Add("app_version", appVersion);
            dict.Add("int_name_1", intName1);
            dict.Add("login_type", loginType);

            return dict;            
        }
    }    

    public class MiscEventPayload: LogEventPayload
    {
        public string nameMajor = string.Empty;
        public string nameMinor = string.Empty;
        public string payloadName = string.Empty;
        public string payloadValue = string.Empty;

        public MiscEventPayload() : base()
        {
        }

        public override string GetEventTableName()
        {
            return "misc";
        }

        public override Dictionary<string, object> GetEventData()
        {
            Dictionary<string, object> data = base.GetEventData();
            data.Add("nameMajor", nameMajor);
            data.Add("nameMinor", nameMinor);
            data.Add("payloadName", payloadName);
            data.Add("payloadValue", payloadValue);

            return data;
        }

        /// <summary>
        /// Puts payloadName and payloadValue into the generic char_name_1 and char_value_1 pair,
        /// and stamps Application.version as app_version.
        /// </summary>
        public Dictionary<string, object> GetSFEventData()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            Dictionary<string, object> nameValuePair = base.GetEventData();

            SFAnalyticEventUtils.AddEventTimestampToEvent(ref dict);
            dict.Add("uid", nameValuePair["uid"]);
            dict.Add("platform", nameValuePair["platform"]);
            SFAnalyticEventUtils.AddTimeZoneToEvent(ref dict);
            dict.Add("name_major", nameMajor);
            dict.Add("name_minor", nameMinor);
            dict.Add("char_name_1", payloadName);
            dict.Add("char_value_1", payloadValue);
            dict.Add("app_version", Application.version);
            SFAnalyticEventUtils.AddAppIdToEvent(ref dict);

            return dict;
        }
    }

    /// <summary>
    /// Adds manifestId and appVersion under camelCase keys for the "bundleDownloaded" table.
    /// </summary>
    public class BundleDownloadedEventPayload: LogEventPayload
    {
        public int manifestId;
        public string appVersion;

        public BundleDownloadedEventPayload() : base()
        {
        }

        public override string GetEventTableName()
        {
            return "bundleDownloaded";
        }

        public override Dictionary<string, object> GetEventData()
        {
            Dictionary<string, object> data = base.GetEventData();
            data.Add("manifestId", manifestId);
            data.Add("appVersion", appVersion);

            return data;
        }
    }

}

public class SignalFoxManager : MonoBehaviour
{
    /// <summary>
    /// Sent as the bearer token in the Authorization header of every request.
    /// </summary>
    private const string _apiToken = "YOUR_SIGNALFOX_API_TOKEN";
    /// <summary>
    /// Checked only right before StartCoroutine, so URL building, serialization and the "Starting
    /// Coroutine" log still run while events are off.
    /// </summary>
    private bool active = true;

    /// <summary>
    /// Null until SetBaseUrl: the AppConfig setting SignalFoxBaseUrl is used.
    /// </summary>
    private string _baseUrl = null;
    /// <summary>
    /// Set in Awake, so each later instance's Awake overwrites it.
    /// </summary>
    public static SignalFoxManager Instance = null;

    public bool SKU2Flag = false;
    public string SkuCode = "1";

    public void TurnOffSignalFoxEvents()
    {
        active = false;
    }

    public void TurnOnSignalFoxEvents()
    {
        active = true;
    }

    public void SetBaseUrl(string url)
    {
        _baseUrl = url;
    }

    /// <summary>
    /// Passing true switches SkuCode to "2". Passing false clears the flag but leaves SkuCode as it
    /// was.
    /// </summary>
    public void SetSKU2Flag(bool flag)
    {
        SKU2Flag = flag;
        if (SKU2Flag)
        {
            SkuCode = "2";
        }
        
    }

    private void Awake()
    {
        Instance = this;
    }
    public void LogEvent<T>(T SFEvent, Endpoint ep) where T: Mitosis.LogEventPayload
    {
        // The endpoint paths have no leading slash, so the base URL needs its own trailing slash.
        // For example, a base ending in "/" plus Endpoint.Misc_v2 ends in "misc/".
        string url = (_baseUrl ?? Mitosis.DataManager.AppConfigModel.SignalFoxBaseUrl) + EndpointEnumToString(ep);
        // The brackets send a JSON array with one event; Formatting.Indented only adds whitespace.
        string jsonStr = "[" + JsonConvert.SerializeObject(SFEvent.GetEventData(), Formatting.Indented) + "]";

        Debug.Log("Starting Coroutine");
        if(active)
            StartCoroutine( SendSFEvent(jsonStr, url) );
    }

    /// <summary>
    /// Overload for dictionaries built elsewhere, such as those returned by GetSFEventData, with
    /// the same URL building and array wrapping.
    /// </summary>
    public void LogEvent(Dictionary<string, object> dict, Endpoint ep)
    {
        string url = (_baseUrl ?? Mitosis.DataManager.AppConfigModel.SignalFoxBaseUrl) + EndpointEnumToString(ep);
        string jsonStr = "[" + JsonConvert.SerializeObject(dict, Formatting.Indented) + "]";

        Debug.Log("Starting Coroutine");
        if (active)
            StartCoroutine(SendSFEvent(jsonStr, url));
    }

    private IEnumerator SendSFEvent(string data, string url)
    {  
        Debug.Log(data);

        UnityWebRequest www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(data);
        // With chunked transfer off, the whole UTF-8 body is sent in one piece rather than in
        // chunks.
        www.chunkedTransfer = false;
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        // DownloadHandlerBuffer keeps the response body so downloadHandler.text can be read once
        // the request finishes.
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Authorization", "Bearer " + _apiToken);
        www.SetRequestHeader("Content-Type", "application/json");
        // Yielding the send operation suspends the coroutine until the request completes.
        yield return www.SendWebRequest();
        // The HTTP and network checks are independent: after an HTTP error the else branch below
        // still runs and logs the response body.
        if (www.isHttpError)
        {
            Debug.Log("SignalFoxManager: Http error");
            Debug.Log(www.responseCode);
        }
        if (www.isNetworkError)
        {
            Debug.Log("SignalFoxMgr: Data send error: " + www.error);
        }
        else
        {
            // We do not want to interpret the html response as an error in the system
            if( IsHtmlResponse(www.downloadHandler.text))
            {
                Debug.Log("SignalFoxMgr: Response came back as html");
            }
            else
            {
                Debug.Log("SignalFoxMgr: Data successfully sent! Response = " + www.downloadHandler.text);
            }
        }

    }

    /// <summary>
    /// Treats a body as an HTML page when, after lower-casing, it has at least 60 characters,
    /// "&lt;html&gt;" appears within the first 50, "&lt;head&gt;" appears within characters 6 to
    /// 55, and no "{" appears in the first 50.
    /// </summary>
    private bool IsHtmlResponse(string input)
    {
        if (string.IsNullOrEmpty(input))
            return false;

        string lowerCase = input.ToLower();
        int len = lowerCase.Length;

        // The minimum html response has length 59 for our design
        if (len < 60)
            return false;

        // The length check above keeps both Substring calls in range, since the second window
        // needs 56 characters.
        string htmlWindow = lowerCase.Substring(0, 50);
        string headWindow = lowerCase.Substring(6, 50);

        // Example: a body starting "<html><head><title>" that is long enough passes every check,
        // while a JSON body starting with "[" or "{" fails here.
        if(!htmlWindow.Contains("<html>"))
        {
            return false;
        }

        if (!headWindow.Contains("<head>"))
        {
            return false;
        }

        // HTML return responses never have { characters
        if (htmlWindow.Contains("{"))
        {
            return false;
        }

        return true;
    }

    public string EndpointEnumToString(Endpoint ep)
    {
        switch (ep)
        {
            case Endpoint.Init:
                return "init_events/";
            case Endpoint.PurchaseEvents:
                return "purchase_events/";
            case Endpoint.PurchaseProxy:
                return "purchase_proxy_events/";
            case Endpoint.Engagement1:
                return "engagement_1_events/";
            case Endpoint.Engagement2:
                return "engagement_2_events/";
            case Endpoint.Engagement3:
                return "engagement_3_events/";
            case Endpoint.Slow:
                return "progress_slow_events/";
            case Endpoint.Fast:
                return "progress_fast_events/";
            case Endpoint.Social:
                return "social_events/";
            case Endpoint.Funnel:
                return "funnel_events/";
            case Endpoint.AdReferral:
                return "adreferral_events/";
            case Endpoint.Users:
                return "users/";
            case Endpoint.Purchase_v2:
                return "purchase/";
            case Endpoint.Attribution_v2:
                return "attribution/";
            case Endpoint.Bonus_v2:
                return "bonus/";
            case Endpoint.Engagement_v2:
                return "engagement/";
            case Endpoint.Engagement2_v2:
                return "engagement_2/";
            case Endpoint.Funnel_v2:
                return "funnel/";
            case Endpoint.Init_v2:
                return "init/";
            case Endpoint.Misc_v2:
                return "misc/";
            case Endpoint.Social_v2:
                return "social/";
            case Endpoint.User_v2:
                return "user/";
            case Endpoint.Session_v2:
                return "session/";    
            case Endpoint.Product_v2:
                return "product/";
            case Endpoint.Progress_v2:
                return "progress/";
            case Endpoint.Login_v2:
                return "login/";
            case Endpoint.Revenue_v2:
                return "revenue/";            

        }

        // This should never happen
        Debug.LogError("Unhandled Signal Fox Endpoint = " + ep);
        // Every named Endpoint member has a case above, so this path is reached only by a value
        // cast from an integer outside the enum, and the URL is then the bare base.
        return string.Empty;
    }




    /// <summary>
    /// Paths come from the switch rather than from the numeric values, so reordering members
    /// changes their integers but not their paths.
    /// </summary>
    public enum Endpoint
    {
        Init,
        PurchaseEvents,
        PurchaseProxy,
        Engagement1,
        Engagement2,
        Engagement3,
        Slow,
        Fast,
        Social,
        Funnel,
        AdReferral,
        Users,
        Init_v2,
        Purchase_v2,
        Revenue_v2,
        Session_v2,
        Progress_v2,
        Login_v2,
        Attribution_v2,
        Funnel_v2,
        Social_v2,
        Engagement_v2,
        Engagement2_v2,
        Bonus_v2,
        Misc_v2,
        User_v2,
        Product_v2
    }
};
