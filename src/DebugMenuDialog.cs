/*
 * Labels one debug row and makes its show and hide buttons pass that same name to the callbacks
 * given to Init.
 */
using UnityEngine;
using System;
using Quavinix;
using UnityEngine.UI;

public class DebugMenuDialog : MonoBehaviour
{
    public Button ShowButton;
    public Button HideButton;
    public Text Label;

    public void Init(string name, Action<string> onShow, Action<string> onHide)
    {
        Label.text = name;
        ShowButton.onClick.AddListener(() => { onShow(name); });
        HideButton.onClick.AddListener(() => { onHide(name); });
    }
}
