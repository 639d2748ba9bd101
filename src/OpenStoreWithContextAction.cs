/*
 * Closes the dialog named by DialogKey, then opens the store with the configured context and
 * analytics source.
 */
using UnityEngine;

public class OpenStoreWithContextAction : MonoBehaviour
{
    public string storeContextToOpen;
    public string analyticsSourceContext;
    public string DialogKey;

    public void OpenStore()
    {
        UIDialogManager.CloseDialog(DialogKey);
        Mitosis.StoreManager.Show(storeContextToOpen, analyticsSourceContext);
    }
}
