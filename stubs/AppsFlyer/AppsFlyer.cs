// Stand-in for the AppsFlyer SDK's static AppsFlyer class: sends nothing; keeps the settings and
// records the events, for tests to read.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static string DevKey { get; private set; }
    public static string AppID { get; private set; }
    public static string CustomerUserID { get; private set; }
    public static bool Initialized { get; private set; }
    public static readonly List<(string Name, Dictionary<string, string> Values)> Events = new List<(string, Dictionary<string, string>)>();

    public static void setAppsFlyerKey(string key) { DevKey = key; }
    public static void setAppID(string appID) { AppID = appID; }
    public static void setCustomerUserID(string id) { CustomerUserID = id; }
    public static void init(string devKey, string callbackObjectName) { DevKey = devKey; Initialized = true; }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { Events.Add((eventName, eventValues)); }
}
