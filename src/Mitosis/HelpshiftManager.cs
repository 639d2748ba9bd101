namespace Mitosis
{
    /// <summary>
    /// Keeps the player's user data for support. No Helpshift SDK is called: the data is held here
    /// and subclasses pass it on as metadata in Internal_UpdateMetaData.
    /// </summary>
    public class HelpshiftManager : BaseManager<HelpshiftManager>
    {
        public string UserID = string.Empty;
        public string UserName = string.Empty;
        public string UserEmail = string.Empty;

        public static void Initialize()
        {
            Instance.Internal_UpdateMetaData();
        }

        public void SetUserData(string id, string name, string email)
        {
            UserID = id;
            UserName = name;
            UserEmail = email;

            Internal_UpdateMetaData();
        }

        protected virtual void Internal_UpdateMetaData()
        {
        }

        protected override void CustomDispose()
        {
        }
    }
}
