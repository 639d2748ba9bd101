/*
 * Button view for one booster in the level entry dialog, tracking whether it is selected for the
 * next board. Initialize binds it to a player model, store context and item type, hooks its click
 * and the static purchase-finalized event, and draws it; Shutdown must later remove both hooks. A
 * click toggles selection when the player owns the booster and opens the store otherwise, and
 * every change goes through UpdatePowerupButton. PreSelect selects it through an animator callback
 * instead of a click.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Mitosis;

public class LevelEntryPowerupView : MonoBehaviour
{
    //toggleable powerup and behavior
    //purchase cost and behavior
    //show check mark if selected

    public Button powerupButton;
    public TextMeshProUGUI powerupAmountText;

	public GameObject NumberObject;
	public GameObject CheckMarkObject;
	public GameObject ActiveBacking;
	public GameObject InactiveBacking;
	public GameObject PlusObject;

    BasePlayerModel _playerModel;
	/// <summary>
	/// Defaults to Hearts until Initialize sets it; it is the store page opened when none are
	/// owned.
	/// </summary>
	MiderelStoreManager.Context _context = MiderelStoreManager.Context.Hearts;

    bool _selected = false;
    MiderelInventoryConstants.InventoryItemType _itemType;

	public string PreSelectTrigger;
	public string PreSelectCallbackKey;

	private Animator _animator;

    public LevelEntryPowerupView()
    {

    }

    /// <summary>
    /// False for the Misc item type or the Bundles context, which makes OwnedPowerupCount 0 and
    /// sends every click to the store.
    /// </summary>
    bool ButtonHasInventoryAsscociation 
    {
        get 
        {
            return _itemType != MiderelInventoryConstants.InventoryItemType.Misc 
                && _context != MiderelStoreManager.Context.Bundles;
        }
    }

    ulong OwnedPowerupCount 
    {
        get 
        {
            // Stays 0 before Initialize, when no player model is set.
            ulong result = 0;
            if (_playerModel != null && ButtonHasInventoryAsscociation)
            {
                result = _playerModel.TotalAmount( _itemType.ToString() );
            }
            return result;
        }
    }

    public void Initialize(BasePlayerModel argPlayerModel, MiderelStoreManager.Context context)
    {
        Initialize(argPlayerModel, context, MiderelInventoryConstants.InventoryItemType.Misc);
    }

    public void Initialize(BasePlayerModel argPlayerModel, MiderelStoreManager.Context context, MiderelInventoryConstants.InventoryItemType argItemType)
    {
		_animator = GetComponent<Animator>();
        _itemType = argItemType;
        _playerModel = argPlayerModel;

		_selected = false;
		_context = context;

        powerupButton.onClick.AddListener(HandleOnPowerUpButtonClicked);
        // The event is static, so a view never shut down keeps receiving purchases; any finalized
        // purchase redraws the count.
        MiderelStoreManager.OnAnyPurchaseFinalized += MiderelStoreManager_HandleOnAnyPurchaseFinalized;

        UpdatePowerupButton();
    }

    public void Shutdown()
    {
        powerupButton.onClick.RemoveListener( HandleOnPowerUpButtonClicked );
        MiderelStoreManager.OnAnyPurchaseFinalized -= MiderelStoreManager_HandleOnAnyPurchaseFinalized;
    }

    private void MiderelStoreManager_HandleOnAnyPurchaseFinalized(StoreProductModel argProduct, MiderelStoreManager.StorePurchasedFinalizedResult argResult)
    {
        UpdatePowerupButton();
    }

    public void HandleOnPowerUpButtonClicked()
    {
        GenericAudioPlayer.PlaySFX( "SFX_ui_generic_confirmation" );

        if( OwnedPowerupCount > 0 )
        {
            OnSelectButtonClicked();
        }
        else
        {
            OnPurchaseButtonClicked();
        }
    }

    public void OnSelectButtonClicked()
    {
        SetSelected( !_selected );
    }

    public void OnPurchaseButtonClicked()
    {
		Debug.Log("OnPurchaseButtonClicked()");
		MiderelStoreManager.Show( _context, "pregame_dialog" );
    }

    public void UpdatePowerupButton()
    {
        // When owned, the count shows, and selection swaps the number and inactive backing for the
        // check mark and active backing. When none are owned, only the plus and inactive backing
        // show, whatever _selected holds.
        if (OwnedPowerupCount > 0)
        {
            if (powerupAmountText != null)
            {
                powerupAmountText.text = OwnedPowerupCount.ToString();
            }

			if(CheckMarkObject != null)
			{
				CheckMarkObject.gameObject.SetActive(_selected);
			}
			if(ActiveBacking != null)
			{
				ActiveBacking.gameObject.SetActive(_selected);
			}
			if(InactiveBacking != null)
			{
				InactiveBacking.gameObject.SetActive(!_selected);
			}
			if(NumberObject != null)
				NumberObject.SetActive(!_selected);
			if(PlusObject != null)
			{
				PlusObject.gameObject.SetActive(false);
			}
			if(powerupAmountText != null)
			{
				powerupAmountText.gameObject.SetActive(true);
			}
        }
        else
        {
			if(CheckMarkObject != null)
			{
				CheckMarkObject.gameObject.SetActive(false);
			}
			if(ActiveBacking != null)
			{
				ActiveBacking.gameObject.SetActive(false);
			}
			if(InactiveBacking != null)
			{
				InactiveBacking.gameObject.SetActive(true);
			}
			if(NumberObject != null)
			{
				NumberObject.SetActive(false);
			}
			if(PlusObject != null)
			{
				PlusObject.gameObject.SetActive(true);
			}
			if(powerupAmountText != null)
			{
				powerupAmountText.gameObject.SetActive(false);
			}
        }
    }

	public bool IsPowerupSelected()
	{
		return _selected;
	}

	public void PreSelect()
	{
		// Needs Initialize first for _animator. The trigger starts the animation, and
		// SetSelected(true) is attached to each state callback whose key matches, so selection is
		// deferred to that animator callback.
		_animator.SetTrigger(PreSelectTrigger);

		OnStateChangeCallback[] callbacks = _animator.GetBehaviours<OnStateChangeCallback>();

		foreach(OnStateChangeCallback callback in callbacks)
		{
			if(callback.IsKey(PreSelectCallbackKey))
			{
				//set the callback func to set it on enter so that it is called and preselected at the appropriate time
				callback.CallbackFunc = () => { SetSelected(true); };	
			}
		}
	}

	public void SetSelected(bool selected)
	{
		_selected = selected;
		// Redraws at once so the check mark follows the flag.
		UpdatePowerupButton();
	}
}
