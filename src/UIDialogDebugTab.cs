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
    }

    void OnShowButtonClicked(string dialogName)
    {
		// This field is an Action that can be null; if it is never set, this call throws.
		ToggleDebugMenu();
    }

    void OnHideButtonClicked(string dialogName)
    {
        UIDialogManager.CloseDialog(dialogName);
    }

}
