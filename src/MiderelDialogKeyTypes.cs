/// <summary>
/// Keys of the dialogs that are opened by name from more than one place.
/// </summary>
public static class MiderelDialogKeyTypes
{
    public const string InboxDialog = "InboxDialog";
    public const string ConnectedToFacebookDialog = "ConnectedToFacebookDialog";
}
