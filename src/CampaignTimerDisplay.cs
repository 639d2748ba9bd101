/*
 * Each frame while its object is active in the hierarchy, fills the #TIMER# placeholder in the
 * label's original text with the time left until the tracked campaign's end date, measured from
 * estimated server time. If the campaign data or the tracked id is missing, the placeholder shows
 * 00:00:00 instead.
 */
using System;
using UnityEngine;
using Quavinix;
using Mitosis;


public class CampaignTimerDisplay : MonoBehaviour
{
	private const string TIMER_REPLACEMENT_STRING = "#TIMER#";
	public TMPro.TextMeshProUGUI TimerText;
	public string campaignIdToTrack = string.Empty;
	protected string cachedOriginalString = string.Empty;
	private void Awake()
	{
		if(TimerText != null)
		{
			// Kept as the template because Update overwrites TimerText.text every frame, and the
			// overwritten text no longer holds the placeholder.
			cachedOriginalString = TimerText.text;
		}
	}
	private void Update()
	{
		if(gameObject.activeInHierarchy)
		{
			bool updated = false;

			if(CampaignManager.CampaignData != null)
			{
				if(CampaignManager.CampaignData.Campaigns.ContainsKey( campaignIdToTrack ))
				{
					var campaignData = CampaignManager.CampaignData.Campaigns[campaignIdToTrack];

					if(TimerText != null)
					{
						DateTime now = ServerTimeEstimator.GetCurrentTimeWithFallback();
						TimeSpan duration = campaignData.endDate - now;
						string newTextString = TimedItemDisplay.GetDisplayTextForTimeSpan(duration);

						TimerText.text = cachedOriginalString.Replace(TIMER_REPLACEMENT_STRING, newTextString);
						updated = true;
					}
				}
			}

			if(!updated && TimerText != null)
			{
				TimerText.text = cachedOriginalString.Replace(TIMER_REPLACEMENT_STRING, "00:00:00");
			}
		}
	}
}
