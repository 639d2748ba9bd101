/*
 * Builds the canvas that hosts dialogs of one type and moves dialogs between an active and an
 * inactive container under it. Initialize creates the base UI from a prefab chosen by dialog type,
 * adds a camera for the 3D type and creates both containers. SetActive and SetInactive only
 * reparent dialogs and need Initialize to have run.
 */
using UnityEngine;
using Mitosis;

public class UIDialogCanvas : MonoBehaviour
{
	public GameObject CanvasBase;
	public GameObject ActiveDialogHolder { get; private set; }
    public GameObject InactiveDialogHolder { get; private set; }

    GameObject _baseUI;
    Camera cam;

	public void Initialize(Transform parent, UIDialogModel.DialogType dialogType)
    {
        if (dialogType == UIDialogModel.DialogType._2D)
        {
            // Once a base UI exists, it is reused on later calls whatever type is passed, and only
            // its name changes.
            if (_baseUI == null)
            {
                _baseUI = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "2D_UI"), parent);
            }
            _baseUI.name = "2D_UI_Base";

            UnityEngine.Canvas canvas = _baseUI.GetComponent<UnityEngine.Canvas>();
            CanvasBase = canvas.gameObject;
        }
        else if(dialogType == UIDialogModel.DialogType._2D_Overlay)
        {
            if (_baseUI == null)
            {
                _baseUI = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "2D_Overlay_UI"), parent);
            }
            _baseUI.name = "2D_Overlay_UI_Base";

            UnityEngine.Canvas canvas = _baseUI.GetComponent<UnityEngine.Canvas>();
            CanvasBase = canvas.gameObject;
        }
        else if (dialogType == UIDialogModel.DialogType._3D)
        {
	        
            if (_baseUI == null)
            {
                _baseUI = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "3D_UI"), parent);
            }
            _baseUI.name = "3D_UI_Base";

            if (cam == null)
            {
                cam = AssetManager.CreateInstanceFromPrefabWithComponent<Camera>("commondialogs", "Character_Camera");
            }
            // The camera, created once, is moved under the given parent on every call and set as
            // the canvas's world camera below.
            cam.transform.SetParent(parent);

            UnityEngine.Canvas canvas = _baseUI.GetComponent<UnityEngine.Canvas>();
            CanvasBase = canvas.gameObject;
            canvas.worldCamera = cam;
        }

        // Containers are created once under the first base UI and kept across later calls.
        if (ActiveDialogHolder == null)
        {
            ActiveDialogHolder = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "ActiveContainer"), _baseUI.transform);
        }

        if(InactiveDialogHolder == null)
        {
            InactiveDialogHolder = Instantiate(AssetManager.LoadAsset<GameObject>("commondialogs", "InactiveContainer"), _baseUI.transform);
        }
    }

    public void SetActive(OverlayUIDialog dialog)
    {
        dialog.transform.SetParent(ActiveDialogHolder.transform);
    }

    public void SetInactive(OverlayUIDialog dialog)
    {
        dialog.transform.SetParent(InactiveDialogHolder.transform);
    }
}
