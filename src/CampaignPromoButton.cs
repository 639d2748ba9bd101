/*
 * Shows a campaign promo button that counts down to the campaign's end date and opens a dialog
 * when clicked. Initialize must run first: it stores the campaign and hooks the click, and until
 * then Update does nothing. Each frame, the button hides itself once the campaign has ended, is
 * disabled, or its show condition fails.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CampaignPromoButton : MonoBehaviour
{
	public Button button;
	public string dialogKeyToOpen;
	public string alternateDialogKeyToOpen;
	public ConditionalGameObject conditionForAlternateDialog;
	public ConditionalGameObject conditionForShowing;

	public TextMeshProUGUI campaignTimerText;

	CampaignModel campaignModel;

	public virtual void Initialize(CampaignModel argCampaignModel)
	{
		campaignModel = argCampaignModel;

		if(button != null)
		{
			button.onClick.AddListener(OnButtonClick);
		}
	}

	// Update is called once per frame
	void Update () 
	{
		DateTime now = ServerTimeEstimator.GetCurrentTimeWithFallback();

		if(campaignModel == null)
		{
			return;
		}

		TimeSpan timeRemain = campaignModel.endDate - now;

		bool conditionForShow = conditionForShowing == null || conditionForShowing.EnableCondition.Evaluate();

		if(timeRemain.TotalSeconds > 0 && !campaignModel.isDisabled && conditionForShow)
		{
			if(campaignTimerText != null)
			{
				campaignTimerText.text = TimedItemDisplay.GetDisplayTextForTimeSpan(timeRemain);
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void OnButtonClick()
	{
		// The alternate dialog opens only when its condition is set, its key is non-empty and the
		// condition holds; otherwise the default key is used.
		if(conditionForAlternateDialog != null && !string.IsNullOrEmpty(alternateDialogKeyToOpen) && conditionForAlternateDialog.EnableCondition.Evaluate())
		{
			UIDialogManager.ShowDialog(alternateDialogKeyToOpen);
		}
		else
		{
			UIDialogManager.ShowDialog(dialogKeyToOpen);
		}
	}
}
