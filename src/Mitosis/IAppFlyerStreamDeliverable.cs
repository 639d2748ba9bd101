namespace Mitosis
{
    // Marks an event that can be sent to AppsFlyer (AppFlyerPayload).
    public interface IAppFlyerStreamDeliverable
    {
    }
}
