/*
 * Holds campaigns, each with a date window, required asset bundles and per-touchpoint dialog
 * rules, and decides when a touchpoint should open a campaign dialog for a player.
 * TryToShowDialogForTouchpoint filters the campaigns that list a touchpoint and pushes each match
 * onto a stack together with the player's tracking record. ShowNextDialogInStack pops and opens
 * one dialog at a time, and only while PendingSubDialogCounter is zero. The dialog manager's show
 * and close events move that counter, and a fullscreen dialog adds one placeholder count and
 * registers ShowNextDialogInStack to run when it closes. Bundle expiry checks also look through
 * the same campaign list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

using Mitosis;

/// <summary>
/// Per-player record of how often a campaign touchpoint dialog has opened and when it last opened,
/// stored in the player's tracker under a combined campaign and touchpoint key.
/// </summary>
[Serializable]
public class TouchpointTrackingModel
{
	public int numberOfViews = 0;
	/// <summary>
	/// With the MinValue default, the current time minus this value is thousands of years in
	/// seconds, so the first interval check passes for any repeatIntervalSeconds.
	/// </summary>
	public DateTime lastViewTimestamp = DateTime.MinValue;
}

/// <summary>
/// A single campaign: it is live strictly between startDate and endDate, needs every ActiveBundles
/// entry loaded, and maps touchpoint ids to their dialog rules.
/// </summary>
[Serializable]
public class CampaignModel
{
	public string CampaignId;
	public bool isDisabled;
	public DateTime startDate;
	public DateTime endDate;
	public List<string> ActiveBundles = new List<string>();
	/// <summary>
	/// Keyed by touchpoint id, so TryToShowDialogForTouchpoint can index it with the same id that
	/// GetCampaignsWithTouchpoint matched.
	/// </summary>
	public Dictionary<string, CampaignTouchpointModel> Touchpoints = new Dictionary<string, CampaignTouchpointModel>();

	public string metaUIButtonPrefab;

	/// <summary>
	/// Stops at the first bundle the asset manager does not report as loaded; an empty
	/// ActiveBundles list returns true.
	/// </summary>
	public bool AreBundlesLoadedByAssetManager()
	{
		bool isReady = true;

		for (int i = 0; i < ActiveBundles.Count; i++)
		{
			if (!AssetManager.Instance.IsBundleLoaded(ActiveBundles[i]))
			{
				isReady = false;
				break;
			}
		}

		return isReady;
	}

	/// <summary>
	/// Uses the estimated server time when one exists, otherwise UtcNow. A campaign that has not
	/// started yet also counts as expired, while a time exactly equal to startDate or endDate does
	/// not.
	/// </summary>
	public bool IsExpired()
	{
		DateTime currentTime = DateTime.UtcNow;

		if (NetworkManager.Instance != null && NetworkManager.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
		{
			currentTime = NetworkManager.Instance.ServerTimeEstimator.GetEstimatedServerTime();
		}

		return (startDate > currentTime || endDate < currentTime);
	}
}

/// <summary>
/// String ids for touchpoints; a campaign's Touchpoints dictionary is keyed by these values, as
/// GenerateDebugCampaign does with one of them.
/// </summary>
public class TouchpointId
{
	public const string META_ENTRY_ANY = "meta_entry_any";
	public const string META_ENTRY_WITH_SEQUENCE = "meta_entry_with_sequence";
	public const string META_ENTRY_WITH_NO_SEQUENCE = "meta_entry_with_no_sequence";
	public const string META_PLAY_BUTTON_PRESSED = "meta_play_button_pressed";

	public const string TASK_DIALOG_OPEN = "task_dialog_open";
	public const string LEVEL_ENTRY_DIALOG_OPEN = "level_entry_dialog_open";

	public const string M3_LOSE_DIALOG = "m3_lose_dialog";

	public const string COIN_STORE_DIALOG = "coin_store_dialog";
}

/// <summary>
/// Rules for one touchpoint: no dialog before activeDate, at most repeatCount views (a negative
/// value means unlimited), at least repeatIntervalSeconds between views, and an ads-manager check
/// when isAd is set.
/// </summary>
[Serializable]
public class CampaignTouchpointModel
{
	public string touchpointId;
	public DateTime activeDate;
	public string dialogIdToOpen;
	public int repeatCount;
	public float repeatIntervalSeconds;
	public bool isAd;
}

[Serializable]
public class CampaignContainerModel
{
	/// <summary>
	/// Keyed by CampaignId.
	/// </summary>
	public Dictionary<string, CampaignModel> Campaigns = new Dictionary<string, CampaignModel>();
	
	// This stack contains the TouchpointTrackingModel to update when the UIDialog opens, and the string
	// for the overlay to spawn with the UIDialogManager
	private Stack<KeyValuePair<TouchpointTrackingModel, string>> TouchpointDialogSpawnStack = new Stack<KeyValuePair<TouchpointTrackingModel, string>>();

	// Incremented when subdialogs are added, decrement when closed
	private int PendingSubDialogCounter = 0;

	/// <summary>
	/// The two handlers count dialogs that open and close while campaign dialogs wait on the stack.
	/// </summary>
	public CampaignContainerModel()
	{
		UIDialogManager.ShowedNewDialogEvent += SubDialogAdded;
		UIDialogManager.ClosedDialogEvent += SubDialogClosed;
	}

	~CampaignContainerModel()
	{
		UIDialogManager.ShowedNewDialogEvent -= SubDialogAdded;
		UIDialogManager.ClosedDialogEvent -= SubDialogClosed;
	}

	/// <summary>
	/// Adds a campaign that runs from one day ago to 30 days ahead, with two bundles and one
	/// touchpoint allowing three views at least 60 seconds apart, then logs the whole container as
	/// indented JSON. A second call throws, because Dictionary.Add gets the same CampaignId again.
	/// </summary>
	public void GenerateDebugCampaign()
	{
		CampaignModel campaignModel = new CampaignModel();

		campaignModel.startDate = (DateTime.UtcNow - TimeSpan.FromDays(1));
		campaignModel.endDate = (DateTime.UtcNow + TimeSpan.FromDays(30));
		campaignModel.CampaignId = "test_easter_campaign";
		campaignModel.ActiveBundles.Add("storesale_easter");
		campaignModel.ActiveBundles.Add("commondialogs_easter");

		CampaignTouchpointModel newTouchpoint = new CampaignTouchpointModel();

		newTouchpoint.touchpointId = TouchpointId.META_ENTRY_WITH_NO_SEQUENCE;
		newTouchpoint.activeDate = (DateTime.UtcNow - TimeSpan.FromDays(1));
		newTouchpoint.dialogIdToOpen = "FlashSaleDialog";

		newTouchpoint.repeatCount = 3;
		newTouchpoint.repeatIntervalSeconds = 60;

		campaignModel.Touchpoints.Add(newTouchpoint.touchpointId, newTouchpoint);

		Campaigns.Add(campaignModel.CampaignId, campaignModel);		

		Debug.Log(JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto
		}));
	}

	/// <summary>
	/// A campaign is skipped when it is disabled, when any bundle is unloaded, when there is no
	/// server time estimate, when it is an ad the ads manager refuses, when it is outside its
	/// window or before activeDate, or when the player's view count or interval forbids it.
	/// </summary>
	public void TryToShowDialogForTouchpoint(string argTouchpointID, BasePlayerModel argPlayerModel)
	{
		// Has a dialog been opened for a level-end over full screen (m3 level complete / fail)
		bool hasBeenQueued = false;

		// Have we pushed a dialog onto the local stack
		bool hasPushedLocalStack = false;

		List<CampaignModel> campaignsForTouchpoint = GetCampaignsWithTouchpoint(argTouchpointID);

		for (int i = 0; i < campaignsForTouchpoint.Count; i++)
		{
			CampaignModel campaignModel = campaignsForTouchpoint[i];

			if (campaignModel != null && !campaignModel.isDisabled && campaignModel.AreBundlesLoadedByAssetManager())
			{
				if (NetworkManager.Instance != null && NetworkManager.Instance.ServerTimeEstimator != null && NetworkManager.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
				{
					// This index cannot miss, because GetCampaignsWithTouchpoint returns only
					// campaigns that contain this id.
					CampaignTouchpointModel touchpointModel = campaignModel.Touchpoints[argTouchpointID];

					if (touchpointModel.isAd && !AdsManager.Instance.CanShowPopupAd(argTouchpointID))
					{
						continue;
					}

					DateTime currentTime = NetworkManager.Instance.ServerTimeEstimator.GetEstimatedServerTime();

					// The comparisons are strict, so nothing shows at exactly startDate,
					// activeDate or endDate.
					if (campaignModel.startDate < currentTime && touchpointModel.activeDate < currentTime && campaignModel.endDate > currentTime)
					{
						// Example: campaign "A" with touchpoint "m3_lose_dialog" gives
						// "A_m3_lose_dialog", so the same touchpoint in two campaigns is counted
						// separately.
						string fullTouchpointId = campaignModel.CampaignId + "_" + touchpointModel.touchpointId;

						if (!argPlayerModel.campaignTouchpointTracker.ContainsKey(fullTouchpointId))
						{
							argPlayerModel.campaignTouchpointTracker.Add(fullTouchpointId, new TouchpointTrackingModel());
						}

						TouchpointTrackingModel trackingModel = argPlayerModel.campaignTouchpointTracker[fullTouchpointId];

						// Example: with repeatCount 3, views 0, 1 and 2 pass, and once
						// numberOfViews reaches 3 the touchpoint stops showing.
						if (trackingModel.numberOfViews < touchpointModel.repeatCount || touchpointModel.repeatCount < 0) // negative numberOfTimes means infinite times
						{
							// Example: with an interval of 60 and a last view 45 seconds ago, 45 >
							// 60 is false, so this campaign is skipped on this call.
							if ((currentTime - trackingModel.lastViewTimestamp).TotalSeconds > touchpointModel.repeatIntervalSeconds)
							{
								// Check to see if any full screen dialog is shown (ex M3 level complete), since hiding
								// popups on top of this causes batching issues with UI
								if (!hasBeenQueued && UIDialogManager.AnyFullscreenShowing())
								{
									// Setting the flag once per call keeps a single callback and a
									// single placeholder count even when several campaigns match.
									hasBeenQueued = true;
									UIDialogManager.AttachClosingCallbackToFullscreenDialog(ShowNextDialogInStack);
									PendingSubDialogCounter++; // Dummy subdialog so we hold off spawning new dialogs until this full screen is closed
								}

								// Push the Dialog onto the list of dialogs to show on GameEnd & Updating tracking
								TouchpointDialogSpawnStack.Push(new KeyValuePair<TouchpointTrackingModel, string>(trackingModel, touchpointModel.dialogIdToOpen));
								hasPushedLocalStack = true;
							}
						}
					}
				}
			}
		}

		// The stack is last-in-first-out, so the campaign matched last opens first. Any further
		// entries wait until SubDialogClosed brings the counter back to zero, and when a
		// fullscreen dialog caused the queuing, the first entry waits for its closing callback
		// instead.
		if (!hasBeenQueued && hasPushedLocalStack)
		{
			ShowNextDialogInStack();
		}
	}

	/// <summary>
	/// The entry is popped before the open is attempted. If ShowDialog returns null, the entry is
	/// gone and no view is counted.
	/// </summary>
	private void ShowNextDialogInStack()
	{
		if (TouchpointDialogSpawnStack.Count > 0 && PendingSubDialogCounter == 0)
		{
			KeyValuePair<TouchpointTrackingModel, string> dialogStackItem = TouchpointDialogSpawnStack.Pop();

			string dialogIdToOpen = dialogStackItem.Value;
			OverlayUIDialog result = UIDialogManager.ShowDialog(dialogIdToOpen);

			if (result != null)
			{
				TouchpointTrackingModel trackingModel = dialogStackItem.Key;
				trackingModel.numberOfViews++;
				trackingModel.lastViewTimestamp = NetworkManager.Instance.ServerTimeEstimator.GetEstimatedServerTime();
			}
		}
	}

	/// <summary>
	/// Dialogs are counted only while entries are waiting, so dialogs opened with an empty stack
	/// never hold the queue.
	/// </summary>
	public void SubDialogAdded()
	{
		if (TouchpointDialogSpawnStack.Count > 0)
		{
			PendingSubDialogCounter++;
		}
	}

	/// <summary>
	/// Example: a counter of 2 drops to 1 on one close and nothing opens; the next close drops it
	/// to 0 and pops the next entry.
	/// </summary>
	public void SubDialogClosed()
	{
		if (TouchpointDialogSpawnStack.Count > 0 && PendingSubDialogCounter > 0)
		{
			PendingSubDialogCounter--;

			if (PendingSubDialogCounter == 0)
			{
				ShowNextDialogInStack();
			}
		}
	}

	/// <summary>
	/// Builds a new list on each call, in dictionary enumeration order; the list is empty when no
	/// campaign has the touchpoint.
	/// </summary>
	public List<CampaignModel> GetCampaignsWithTouchpoint(string argTouchpointID)
	{
		List<CampaignModel> result = new List<CampaignModel>();

		foreach (CampaignModel campaign in Campaigns.Values)
		{
			if (campaign.Touchpoints.ContainsKey(argTouchpointID))
			{
				result.Add(campaign);
			}
		}

		return result;
	}

	/// <summary>
	/// Returns the first campaign whose ActiveBundles lists the id, or null. If several campaigns
	/// list it, which one is returned depends on dictionary enumeration order.
	/// </summary>
	public CampaignModel GetCampaignForBundle(string argFullBundleId)
	{
		CampaignModel result = null;

		foreach (CampaignModel campaign in Campaigns.Values)
		{
			if (campaign.ActiveBundles.Contains(argFullBundleId))
			{
				result = campaign;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Defers to the owning campaign's IsExpired, so a bundle whose campaign has not yet started
	/// also reports as expired.
	/// </summary>
	public bool IsBundleExpired(string argFullBundleId)
	{
		bool expired = false; // If not part of a campaign, treat as "non-expired"

		CampaignModel checkCampaign = GetCampaignForBundle(argFullBundleId);

		if (checkCampaign != null)
		{
			expired = checkCampaign.IsExpired();
		}

		return expired;
	}
}
