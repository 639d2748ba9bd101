/*
 * Keeps a registry of dialog models by key and one instance per loaded model, parented under one
 * of three canvases chosen by the model's type. Initialize must run before loading or showing,
 * since both dereference the canvases it creates. LoadBundlePreLoad registers models and
 * instantiates required ones at once; ShowDialog loads the rest on demand, activates the instance
 * on its canvas, constructs it with any data and plays its intro. Closing either hands completion
 * to the dialog's outro-animation callback or calls DialogOutroComplete directly, which hides the
 * instance and destroys it for one-off models.
 */
using System;
using System.Collections.Generic;
using Mitosis;
using Quavinix;
using UnityEngine;

/// <summary>
/// Manger class for loading and opening Dialogs.
/// </summary>
public class UIDialogManager : BaseManager<UIDialogManager>
{
    //--------------------------------------------------------------//
    //  EVENTS
    //--------------------------------------------------------------//
    public static event Action ShowedNewDialogEvent;

    public static event Action ClosedDialogEvent;

    //--------------------------------------------------------------//
    //  VARIABLES
    //--------------------------------------------------------------//
    private UIDialogCanvas _2DCanvas;

    private UIDialogCanvas _2DOverlayCanvas;

    private UIDialogCanvas _3DCanvas;

    public Camera UICamera;

    /// <summary>
    /// Holds one instance per model; an entry holds null when the prefab has no OverlayUIDialog
    /// component. One-off models are removed after closing while their key mapping remains, so a
    /// later show instantiates them again.
    /// </summary>
    private Dictionary<UIDialogModel, OverlayUIDialog> _loadedOverlayDialogs = new Dictionary<UIDialogModel, OverlayUIDialog>();

    /// <summary>
    /// Every key-based lookup goes through this registry, so a key never registered by
    /// LoadBundlePreLoad cannot be shown or loaded by key.
    /// </summary>
    private Dictionary<string, UIDialogModel> _dialogModelMappings = new Dictionary<string, UIDialogModel>();

    //--------------------------------------------------------------//
    //  INITIALIZATION
    //--------------------------------------------------------------//
    public static void Initialize()
    {
        // Can be called repeatedly: canvases are created only when missing, but each one is
        // re-initialized with its own transform and type on every call.
        if (Instance != null)
        {
            if (Instance._2DCanvas == null)
            {
                Instance._2DCanvas = ObjectUtil.CreateObjectWithComponent<UIDialogCanvas>("2D Dialog Canvas",
                    Instance.transform);
            }

            Instance._2DCanvas.Initialize(Instance._2DCanvas.transform, UIDialogModel.DialogType._2D);

            //create the 2D Overlay object
            if (Instance._2DOverlayCanvas == null)
            {
                Instance._2DOverlayCanvas = ObjectUtil.CreateObjectWithComponent<UIDialogCanvas>("2D Overlay Dialog Canvas",
                    Instance.transform);
            }

            Instance._2DOverlayCanvas.Initialize(Instance._2DOverlayCanvas.transform, UIDialogModel.DialogType._2D_Overlay);



            if (Instance._3DCanvas == null)
            {
                Instance._3DCanvas = ObjectUtil.CreateObjectWithComponent<UIDialogCanvas>("3D Dialog Canvas",
                    Instance.transform);
            }

            Instance._3DCanvas.Initialize(Instance._3DCanvas.transform, UIDialogModel.DialogType._3D);
        }
    }

    public GameObject GetCanvasBase(UIDialogModel.DialogType type)
    {
        switch (type)
        {
            case UIDialogModel.DialogType._2D:
                {
                    return _2DCanvas.CanvasBase;
                }
            case UIDialogModel.DialogType._2D_Overlay:
                {
                    return _2DOverlayCanvas.CanvasBase;
                }
            case UIDialogModel.DialogType._3D:
                {
                    return _3DCanvas.CanvasBase;
                }
        }

        // Reached only for a type that matches none of the three cases.
        return null;
    }


    public static void LoadBundlePreLoad(List<UIDialogModel> dialogs)
    {
        if (Instance == null)
        {
            return;
        }

        foreach (var dialog in dialogs)
        {
            // When two models share a key, the first one registered wins and later duplicates are
            // ignored.
            if (!Instance._dialogModelMappings.ContainsKey(dialog.Key))
            {
                Instance._dialogModelMappings.Add(dialog.Key, dialog);
            }

            // Only required models are instantiated here; lazy ones wait for their first
            // ShowDialog.
            if (dialog.IsRequired())
            {
                Instance.LoadDialog(dialog);
            }
        }
    }

    public static void UnloadBundlePreLoad(List<UIDialogModel> dialogs)
    {
        if (Instance == null)
        {
            return;
        }

        foreach (var dialog in dialogs)
        {
            // Only a model that has a loaded entry loses its key mapping; a model registered but
            // never instantiated stays resolvable by key.
            Instance.UnloadDialog(dialog);
        }
    }

    #region Dispose

    protected override void CustomDispose()
    {
    }

    #endregion

    //--------------------------------------------------------------//
    //  LOADING
    //--------------------------------------------------------------//
    public void LoadDialog(string dialogKey)
    {
        UIDialogModel dialog = GetDialogModel(dialogKey);
        if (dialog == null)
        {
            Log.ShowFormat("UIDialogManager", "Trying to load dialog '{0}', but doesn't exist in any loaded data.",
                dialogKey);
            return;
        }

        LoadDialog(dialog);
    }

    public void LoadDialog(UIDialogModel dialog)
    {
        if (dialog == null)
        {
            return;
        }

        // An entry counts as loaded only when its instance is non-null.
        if (_loadedOverlayDialogs.ContainsKey(dialog) && _loadedOverlayDialogs[dialog] != null)
        {
            return;
        }

        GameObject overlayDialog = AssetManager.LoadAsset<GameObject>(dialog.AssetBundleId, dialog.AssetPath);
        GameObject dialogObject = null;


        // Instances start under the canvas's inactive holder; any type other than _2D and
        // _2D_Overlay goes to the 3D canvas.
        if (dialog.Type == UIDialogModel.DialogType._2D)
        {
            dialogObject = Instantiate(overlayDialog, _2DCanvas.InactiveDialogHolder.transform);
        }
        else if (dialog.Type == UIDialogModel.DialogType._2D_Overlay)
        {
            dialogObject = Instantiate(overlayDialog, _2DOverlayCanvas.InactiveDialogHolder.transform);
        }
        else
        {
            dialogObject = Instantiate(overlayDialog, _3DCanvas.InactiveDialogHolder.transform);
        }

        OverlayUIDialog dialogComponent = dialogObject.GetComponent<OverlayUIDialog>();
        _loadedOverlayDialogs[dialog] = dialogComponent;
        if (_loadedOverlayDialogs[dialog] != null)
        {
            // Newly loaded dialogs stay deactivated until ShowDialog activates them through their
            // canvas.
            _loadedOverlayDialogs[dialog].gameObject.SetActive(false);
        }
    }

    public void UnloadDialog(UIDialogModel model)
    {
        if (model != null)
        {
            if (_loadedOverlayDialogs.ContainsKey(model))
            {
                if (_loadedOverlayDialogs[model].gameObject != null)
                {
                    Destroy(_loadedOverlayDialogs[model].gameObject);
                }

                _loadedOverlayDialogs.Remove(model);

                _dialogModelMappings.Remove(model.Key);
            }
        }
    }

    public UIDialogModel GetDialogModel(UIDialogModel model)
    {
        // The model must be non-null, since its Key is read directly.
        return GetDialogModel(model.Key);
    }

    public UIDialogModel GetDialogModel(string dialogKey)
    {
        if (!string.IsNullOrEmpty(dialogKey))
        {
            if (_dialogModelMappings.ContainsKey(dialogKey))
            {
                return _dialogModelMappings[dialogKey];
            }
        }

        return null;
    }
    public static T GetLoadedDialog<T>() where T : OverlayUIDialog
    {
        // Returns the first instance of type T in dictionary enumeration order, so when several
        // loaded dialogs share a type, which one is returned is not fixed.
        foreach (var item in Instance._loadedOverlayDialogs)
        {
            if (item.Value is T)
            {
                return item.Value as T;
            }
        }

        return null;
    }

    public static OverlayUIDialog GetLoadedDialog(string dialogKey)
    {
        return GetLoadedDialog<OverlayUIDialog>(dialogKey);
    }

    public static T GetLoadedDialog<T>(string dialogKey) where T : OverlayUIDialog
    {
        foreach (var item in Instance._loadedOverlayDialogs)
        {
            // Matches on the model's own Key rather than the registry; the first match ends the
            // search, and the cast yields null when that instance is not a T.
            if (item.Key.Key == dialogKey)
            {
                return item.Value as T;
            }
        }

        return null;
    }

    public T GetLoadedDialog<T>(UIDialogModel model) where T : OverlayUIDialog
    {
        T dialogObject = null;
        if (model != null)
        {
            dialogObject = GetLoadedDialog<T>(model.Key);
        }

        return dialogObject;
    }
    //--------------------------------------------------------------//
    //  SHOWING / CLOSING USER INTERFACE
    //--------------------------------------------------------------//
    public static OverlayUIDialog ShowDialog(string dialogKey, params object[] data)
    {
        if (Instance == null)
        {
            return null;
        }

        UIDialogModel dialog = Instance.GetDialogModel(dialogKey);
        // A missing key is only logged; the null model then reaches ShowDialog<T>, where the
        // lookup returns null and LoadDialog returns early, so the call yields null.
        if(dialog == null)
        {
            Log.Error(Log.MITOSIS_APP_CHANNEL, "Dialog Key not found: " + dialogKey);
        }

        return Instance.ShowDialog<OverlayUIDialog>(dialog, data);
    }

    public static T ShowDialog<T>(string dialogKey, params object[] data) where T : OverlayUIDialog
    {
        if (Instance == null)
        {
            return null;
        }
        UIDialogModel dialog = Instance.GetDialogModel(dialogKey);
        if (dialog == null)
        {
            Log.Error(Log.MITOSIS_APP_CHANNEL, "Dialog Key not found: " + dialogKey);
        }

        return Instance.ShowDialog<T>(dialog, data);
    }

    public T ShowDialog<T>(string dialogKey)
        where T : OverlayUIDialog
    {
        UIDialogModel dialog = GetDialogModel(dialogKey);
        // The null literal binds as the params array itself, so the dialog takes the parameterless
        // Construct path.
        return this.ShowDialog<T>(dialog, null);
    }

    public static OverlayUIDialog ShowDialog(string dialogKey)
    {
        if (Instance == null)
        {
            return null;
        }

        var dialog = Instance.GetDialogModel(dialogKey);
        return Instance.ShowDialog<OverlayUIDialog>(dialog);
    }

    public T ShowDialog<T>(UIDialogModel dialog)
        where T : OverlayUIDialog
    {
        return this.ShowDialog<T>(dialog, null);
    }

    public T ShowDialog<T>(UIDialogModel dialog, params object[] data)
        where T : OverlayUIDialog
    {
        // Loads lazily on first show; the lookup runs again afterwards because LoadDialog returns
        // nothing.
        if (this.GetLoadedDialog<T>(dialog) == null)
        {
            this.LoadDialog(dialog);
        }

        T dialogObject = this.GetLoadedDialog<T>(dialog);

        // Unity's object truth test also treats a destroyed instance as missing.
        if (dialogObject)
        {
            //set the dialog object active the correct canvas
            if (dialog.Type == UIDialogModel.DialogType._2D)
            {
                _2DCanvas.SetActive(dialogObject);
            }
            else if (dialog.Type == UIDialogModel.DialogType._2D_Overlay)
            {
                _2DOverlayCanvas.SetActive(dialogObject);
            }
            else
            {
                _3DCanvas.SetActive(dialogObject);
            }

            //construct the dialog with any data
            if (data == null)
            {
                dialogObject.Construct();
            }
            else
            {
                dialogObject.Construct(data);
            }

            // The key is assigned after Construct and before ShowDialog, ShowedNewDialogEvent
            // fires only once the dialog is showing, and the Intro trigger is set last.
            dialogObject.DialogKey = dialog.Key;
            dialogObject.ShowDialog();

            if (ShowedNewDialogEvent != null)
            {
                ShowedNewDialogEvent();
            }

            //get the animation controller
            Animator animator = dialogObject.GetComponent<Animator>();
            if (animator)
            {
                animator.SetTrigger("Intro");
            }
        }

        return dialogObject;
    }


    public static void CloseDialog(UIDialogModel dialog)
    {
        // The model must be non-null, since its Key is read directly.
        CloseDialog(dialog.Key);
    }

    public static void CloseDialog(string dialogKey)
    {
        if (Instance == null)
        {
            return;
        }

        //attempt to get
        OverlayUIDialog dialog = GetLoadedDialog<OverlayUIDialog>(dialogKey);

        if (dialog)
        {
            //get the animation controller
            Animator animator = dialog.GetComponent<Animator>();
            if (animator)
            {
                // With an Animator, completion is deferred: the dialog's OnOutroAnimationComplete
                // is attached as the outro callback instead of hiding the dialog now.
                animator.SetTrigger("Outro");

                //in some cases (keyboard etc..) the callback has been replaced explicitly for other user callback.
                //in legacy case we still use the onstatechangecallback in our animators.
                //we check the parameter in animator first. if empty callback then we fallback to animation callback.
                OnStateChangeCallback[] callBacks = animator.GetBehaviours<OnStateChangeCallback>();
                if (callBacks.Length > 0)
                {
                    //all the dialog animation controller should have outro.
                    foreach (OnStateChangeCallback callback in callBacks)
                    {
                        if (callback.IsKey("DialogOutro"))
                        {
                            callback.CallbackFunc = dialog.OnOutroAnimationComplete;
                        }
                    }
                }
                else
                {
                    // If the animator has neither kind of behaviour, only the Outro trigger is set
                    // and nothing here completes the close.
                    AnimationCallback animationCallback = animator.GetBehaviour<AnimationCallback>();
                    if (animationCallback)
                    {
                        // This subscription is added on every animated close; DialogOutroComplete
                        // and CloseAllOpenDialogs remove it, which keeps handlers from piling up
                        // across repeated closes.
                        animationCallback.OnAnimationComplete += dialog.OnOutroAnimationComplete;
                    }
                }
            }
            else
            {
                // Without an Animator the close completes immediately.
                Instance.DialogOutroComplete(dialog);
            }
        }
    }

    public static void ForceCloseDialog(UIDialogModel dialog)
    {
        // Skips the outro animation and completes the close at once; the model must be non-null.
        ForceCloseDialog(dialog.Key);
    }

    public static void ForceCloseDialog(string dialogKey)
    {
        if (Instance == null)
        {
            return;
        }
        //attempt to get
        OverlayUIDialog dialog = GetLoadedDialog<OverlayUIDialog>(dialogKey);
        if (dialog)
        {
            Instance.DialogOutroComplete(dialog);
        }
    }

    public static bool IsDialogShowing(UIDialogModel model)
    {
        return IsDialogShowing(model.Key);
    }

    public static bool IsDialogShowing(string dialogKey)
    {
        OverlayUIDialog dialog = GetLoadedDialog<OverlayUIDialog>(dialogKey);
        // A key with no loaded instance counts as not showing.
        return dialog != null ? dialog.IsDialogShowing() : false;
    }

    public static void CloseAllOpenDialogs()
    {
        if (Instance == null)
        {
            return;
        }

        // Hides and closes every loaded instance whether or not it is showing; unlike
        // DialogOutroComplete it neither destroys one-off dialogs nor raises ClosedDialogEvent.
        foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> dialogComponent in Instance._loadedOverlayDialogs)
        {
            if (dialogComponent.Value != null)
            {
                if (dialogComponent.Key.Type == UIDialogModel.DialogType._2D)
                {
                    Instance._2DCanvas.SetInactive(dialogComponent.Value);
                }
                else if (dialogComponent.Key.Type == UIDialogModel.DialogType._2D_Overlay)
                {
                    Instance._2DOverlayCanvas.SetInactive(dialogComponent.Value);
                }
                else
                {
                    Instance._3DCanvas.SetInactive(dialogComponent.Value);
                }


                Animator animator = dialogComponent.Value.GetComponent<Animator>();
                if (animator)
                {
                    AnimationCallback animationCallback = animator.GetBehaviour<AnimationCallback>();
                    if (animationCallback)
                    {
                        animationCallback.OnAnimationComplete -= dialogComponent.Value.OnOutroAnimationComplete;
                    }
                }

                dialogComponent.Value.CloseDialog();
            }
        }
    }

    public void DialogOutroComplete(OverlayUIDialog dialog)
    {
        Animator animator = dialog.GetComponent<Animator>();
        if (animator)
        {
            AnimationCallback animationCallback = animator.GetBehaviour<AnimationCallback>();
            if (animationCallback)
            {
                animationCallback.OnAnimationComplete -= dialog.OnOutroAnimationComplete;
            }
        }

        // The instance is matched by value to find its model, whose type selects the canvas to
        // hide it on.
        foreach (KeyValuePair<UIDialogModel, OverlayUIDialog> d in _loadedOverlayDialogs)
        {
            if (d.Value == dialog)
            {
                if (d.Key.Type == UIDialogModel.DialogType._2D)
                {
                    _2DCanvas.SetInactive(dialog);
                }
                else if (d.Key.Type == UIDialogModel.DialogType._2D_Overlay)
                {
                    _2DOverlayCanvas.SetInactive(dialog);
                }
                else
                {
                    _3DCanvas.SetInactive(dialog);
                }

                if (d.Key.CloseOnView())
                {
                    // One-off models are dropped and destroyed here; the break right after is
                    // required because changing the dictionary during foreach would make the next
                    // enumeration step throw.
                    _loadedOverlayDialogs.Remove(d.Key);
                    Destroy(d.Value.gameObject);
                }

                break;
            }
        }

        // Unity's Destroy takes effect at the end of the frame, so the instance can still be
        // closed here before ClosedDialogEvent fires.
        dialog.CloseDialog();

        if (ClosedDialogEvent != null)
        {
            ClosedDialogEvent();
        }
    }

    public static bool AnyFullscreenShowing()
    {
        if (Instance == null)
        {
            return false;
        }

        foreach (var dialog in Instance._loadedOverlayDialogs)
        {
            // True as soon as any loaded instance is both showing and fullscreen.
            if (dialog.Value != null && dialog.Value.IsDialogShowing() && dialog.Value.IsFullscreen())
            {
                return true;
            }
        }

        return false;
    }

    public static void AttachClosingCallbackToFullscreenDialog(Action callback)
    {
        if (Instance == null)
        {
            return;
        }

        // Attaches to the first showing fullscreen dialog in enumeration order and to no other.
        foreach (var dialog in Instance._loadedOverlayDialogs)
        {
            if (dialog.Value != null && dialog.Value.IsDialogShowing() && dialog.Value.IsFullscreen())
            {
                if (dialog.Value.OnDialogClosed == null)
                {
                    dialog.Value.OnDialogClosed = callback;
                }
                else
                {
                    dialog.Value.OnDialogClosed += callback;
                }

                break;
            }
        }
    }
}
