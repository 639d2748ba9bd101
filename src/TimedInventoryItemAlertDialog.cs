/*
 * Alert dialog that shows a countdown for a timed inventory item and closes through either of its
 * two buttons. Each frame while active, it shows the item's remaining time if the player holds a
 * nonzero amount and a timed entry exists. Otherwise it restores the text captured on first show,
 * with its timer marker replaced by zeros.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mitosis;

public class TimedInventoryItemAlertDialog : OverlayUIDialog
{
	const string TIMER_REPLACEMENT_STRING = "#TIMER#";

	#region Members
	public TextMeshProUGUI TimerText;
    public Button ConfirmButton;
    public Button CloseButton;
    public string inventoryIdToTrack = string.Empty;

    private string cachedOriginalString = string.Empty;
    #endregion

    #region Constructor
    public override void Construct(object[] data)
    {
    }
    #endregion

    #region Overrides
    // Update is called once per frame
    void Update()
	{
		// timer logic
		if(gameObject.activeInHierarchy)
		{
			bool textUpdated = false;
			if(PlayerDataManager.BasePlayerModel != null)
			{
                // An item missing from the inventory counts as zero, which sends the display to
                // the fallback text.
                ulong itemAmount = 0;
                if (PlayerDataManager.BasePlayerModel.InventoryData.ContainsKey(inventoryIdToTrack))
                {
                    itemAmount = PlayerDataManager.BasePlayerModel.InventoryData[inventoryIdToTrack].TotalAmount();
                }
				if(itemAmount > 0 && PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap.ContainsKey(inventoryIdToTrack))
				{
					TimeSpan timeRemain = PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap[inventoryIdToTrack].remainingTime;
					TimerText.text = TimedItemDisplay.GetDisplayTextForTimeSpan(timeRemain);
					textUpdated = true;
				}
			}

			if(!textUpdated)
			{
            	TimerText.text = cachedOriginalString.Replace(TIMER_REPLACEMENT_STRING, "00:00:00");
			}
        }
	}
	#endregion

	#region Transition controls
	protected override void InternalShowDialog()
	{
		// caching the original timer text first.
		// We will use it later
		if(string.IsNullOrEmpty(cachedOriginalString))
		{
			// Captured only on first show, before Update has rewritten the text, so the fallback
			// template keeps its marker.
			cachedOriginalString = TimerText.text;
		}

		if(ConfirmButton)
		{
			// Listeners added here are removed in InternalCloseDialog, so reopening the dialog
			// does not stack duplicate handlers.
			ConfirmButton.onClick.AddListener(OnQuitPressed);
		}

		if(CloseButton)
		{
            CloseButton.onClick.AddListener(OnCloseDialog);
		}
    }

    protected override void InternalCloseDialog()
    {
		if(ConfirmButton)
		{
			ConfirmButton.onClick.RemoveListener(OnQuitPressed);
		}
		
		if(CloseButton)
		{
            CloseButton.onClick.RemoveListener(OnCloseDialog);
		}
    }
    #endregion

    #region UnityEvents
	private void OnCloseDialog()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        UIDialogManager.CloseDialog(DialogKey);
	}

	private void OnQuitPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        UIDialogManager.CloseDialog(DialogKey);
	}
    #endregion
}
