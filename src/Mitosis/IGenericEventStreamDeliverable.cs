using System.Collections.Generic;

namespace Mitosis
{
    // An event that EventSender can put on the events stream: its table (event name) and data.
    public interface IGenericEventStreamDeliverable
    {
        string GetEventTableName();
        Dictionary<string, object> GetEventData();
    }
}
