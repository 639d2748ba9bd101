/*
 * Base for debug menu pages: ShowTab runs the ShowInternal hook before activating TabObject, so
 * subclasses can rebuild their content first, while Init is a setup hook.
 */
using UnityEngine;
using System;

public class DebugMenuTab : MonoBehaviour
{
    public GameObject TabObject;

    public string Name = string.Empty;

    public System.Action ToggleDebugMenu;

    public int TabIndex = -1;

    public void ShowTab()
    {
        ShowInternal();
        TabObject.SetActive(true);
    }

    public void HideTab()
    {
        TabObject.SetActive(false);
    }

    public virtual void Init()
    {
    }

    protected virtual void ShowInternal()
    {
    }
}
