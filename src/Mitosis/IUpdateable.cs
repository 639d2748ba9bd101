namespace Mitosis
{
    // IUpdateable
    //
    // Something the Updater steps each frame; InternalUpdate returns true once it is done and is to
    // be removed.
    //
    public interface IUpdateable
    {
        bool Enabled { get; set; }
        bool IsLateUpdate { get; set; }
        bool InternalUpdate(float deltaSec);
        void Dispose();
    }
}
