/*
 * On start, sets the Canvas camera to the dialog manager's UI camera, else the main camera.
 */
using Mitosis;
using UnityEngine;

public class BaseDialog : MonoBehaviour
{

    void Start()
    {
        if (UIDialogManager.Instance != null)
        {
            GetComponent<Canvas>().worldCamera = UIDialogManager.Instance.UICamera;
        }
        else
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }
    }
}
