/*
 * Debug tab that lists every dialog model in the global common data. Its rows open or close the
 * matching dialog by key through UIDialogManager.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavinix;
using UnityEngine.UI;

public class UIDialogDebugTab : DebugMenuTab
{
    public GameObject DialogList;
    public GameObject DialogPrefab;

    private List<GameObject> _dialogObjects = new List<GameObject>();

    protected override void ShowInternal()
    {
        // Rebuilds one row per dialog model, each named after its key, with its show and hide buttons.
        foreach (GameObject dialogObject in _dialogObjects)
        {
            // Destroy takes effect at the end of the frame, so old rows can linger beside the new
            // ones until then.
            Destroy(dialogObject);
        }
        _dialogObjects.Clear();

        foreach (UIDialogModel dialog in GlobalGameDataManager.GlobalCommonData.DialogModels)
        {
            GameObject dialogObject = Instantiate(DialogPrefab, DialogList.transform);
            dialogObject.name = dialog.Key;
            dialogObject.GetComponent<DebugMenuDialog>().Init(dialog.Key, OnShowButtonClicked, OnHideButtonClicked);
            _dialogObjects.Add(dialogObject);
        }
    }

    void OnShowButtonClicked(string dialogName)
    {
		// ToggleDebugMenu is the delegate that DebugMenu.Initialize assigns, so the menu must have
		// initialized this tab before any row is clicked.
		ToggleDebugMenu();
		UIDialogManager.ShowDialog(dialogName);
    }

    void OnHideButtonClicked(string dialogName)
    {
        UIDialogManager.CloseDialog(dialogName);
    }

}
