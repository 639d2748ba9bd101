using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Base for dialogs; subclasses hook into show and close through InternalShowDialog and
/// InternalCloseDialog.
/// </summary>
public class OverlayUIDialog : MonoBehaviour, IPointerClickHandler
{
    [HideInInspector]
    public string DialogKey = string.Empty;

    /// <summary>
    /// Fullscreen property will reduce view rendering performance when set to true.
    /// However if it's not fullscreen other dialog's outro animation will not get updated.
    /// Use false for unimportant informational tooltips
    /// Use true for dialog that does not interrupt other dialog's animation playing in the background
    /// </summary>
    protected bool _isFullscreen = true;

	public System.Action OnTransitionComplete = null;
	public System.Action OnDialogClosed = null;

    protected bool _isShowing = false; // Flag for multiple show call.

    #region Constructors
    public virtual void Construct(params object[] data)
    {

    }

    public virtual void Construct()
    {

    }
	#endregion

	#region Visibility controls
	/// <summary>
	/// Does nothing if already showing, so the sound and InternalShowDialog run once per show.
	/// </summary>
	public void ShowDialog()
	{
        if (!IsDialogShowing())
        {
            // The sound key is built from DialogKey, e.g. key "Shop" plays "SFX_Shop_Show".
            GenericAudioPlayer.PlaySFX("SFX_" + DialogKey + "_Show");
            _isShowing = true;
            gameObject.SetActive(true);
            InternalShowDialog();
        }
	}

	/// <summary>
	/// Runs without checking whether the dialog is showing, so InternalCloseDialog and
	/// OnDialogClosed fire on every call.
	/// </summary>
	public void CloseDialog()
	{
        _isShowing = false;
        gameObject.SetActive(false);
		InternalCloseDialog();
		if(OnDialogClosed != null)
		{
			OnDialogClosed();
		}
	}

	protected virtual void InternalShowDialog()
	{
		
	}

	protected virtual void InternalCloseDialog()
	{

	}
	#endregion

	#region Semantics
	/// <summary>
	/// Requires both the flag and the active state, so an object activated elsewhere without
	/// ShowDialog does not count as showing.
	/// </summary>
	public virtual bool IsDialogShowing()
	{
        if (gameObject.activeSelf && _isShowing)
		    return true;

		return false;
	}

    public bool IsFullscreen()
    {
        return _isFullscreen;
    }
    #endregion

    #region Event Handles
    public virtual void OnPointerClick(PointerEventData eventData)
    {  }

	public virtual void OnTransitionAnimationComplete()
	{
		if(OnTransitionComplete != null)
		{
			OnTransitionComplete();
		}
	}

	/// <summary>
	/// When the animator has OnStateChangeCallback behaviours, only the "DialogOutro" key reports
	/// completion and the state name is not checked; without them, the current layer 0 state must
	/// be "Idle_Out".
	/// </summary>
	public void OnOutroAnimationComplete()
	{
		Animator anim = GetComponent<Animator>();

		if(anim)
		{
			OnStateChangeCallback [] behaviours = anim.GetBehaviours<OnStateChangeCallback>();

			if(behaviours.Length > 0)
			{
				foreach(OnStateChangeCallback behaviour in behaviours)
				{
					if(behaviour.IsKey("DialogOutro"))
					{
						UIDialogManager.Instance.DialogOutroComplete(this);
						return;
					}
				}
			}
			else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Idle_Out"))
			{
				UIDialogManager.Instance.DialogOutroComplete(this);
			}
		}
	}
	#endregion
}
