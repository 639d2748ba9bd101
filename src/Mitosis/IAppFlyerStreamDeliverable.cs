using System.Collections.Generic;

namespace Mitosis
{
    // An event that can be sent to AppsFlyer: its name and data.
    public interface IAppFlyerStreamDeliverable
    {
        string GetEventName();
        Dictionary<string, string> GetEventData();
    }
}
