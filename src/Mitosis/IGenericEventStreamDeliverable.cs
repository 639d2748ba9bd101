namespace Mitosis
{
    // Marks an event that EventSender can put on the events stream (LogEventPayload).
    public interface IGenericEventStreamDeliverable
    {
    }
}
