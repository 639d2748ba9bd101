// Stand-in for the AppsFlyer SDK's static AppsFlyer class: sends nothing; records the events, for
// tests to read.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static readonly List<(string Name, Dictionary<string, string> Values)> Events = new List<(string, Dictionary<string, string>)>();

    public static void setAppsFlyerKey(string key) { }
    public static void setAppID(string appID) { }
    public static void setCustomerUserID(string id) { }
    public static void init(string devKey, string callbackObjectName) { }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { Events.Add((eventName, eventValues)); }
}
