/*
 * Sends one-shot funnel analytics events. Each event name goes out at most once per player,
 * tracked in the player model's FunnelAnalyticsSeen, and at most once per app session, tracked in
 * a static dictionary. A sent event becomes a MiscEventPayload with major name "funnel" or
 * "funnel_purchase" and is delivered to NetworkManager and to SignalFoxManager. Timed events work
 * in two steps: register a start time, then finalize, which fires the event with the elapsed
 * seconds as its payload.
 */
using UnityEngine;
using System.Collections.Generic;
using Mitosis;

public class FunnelAnalyticsManager : MonoBehaviour
{
    #region Private Constants

    private const string FUNNEL_ANALYTICS_MAJOR_NAME = "funnel";

    #endregion

    #region Public Constants

    // Funnel Event Payloads:
    public const string FUNNEL_PAYLOAD_NAME_OBJECT_CLICKED = "object_clicked";
    public const string FUNNEL_PAYLOAD_NAME_TIME_ELAPSED = "time_elapsed";

    public const string FUNNEL_PAYLOAD_VALUE_PLAY_BUTTON = "PLAY";
    public const string FUNNEL_PAYLOAD_VALUE_FB_BUTTON = "FB";

    // Funnel Event Names:
    public const string FUNNEL_EVENT_APP_LOAD = "00100_app_load";
    /// <summary>
    /// Names begin with a five-digit step number, so when sorted as strings they follow funnel
    /// order (00100 before 00200 and so on).
    /// </summary>
    public const string FUNNEL_EVENT_USER_CREATED = "00200_user_created";
    public const string FUNNEL_EVENT_SESSION_CREATED = "00300_session_created";
    public const string FUNNEL_EVENT_LOAD_META_START = "00400_load_meta_start";
    public const string FUNNEL_EVENT_LOAD_META_FINISH = "00500_load_meta_finish";
    public const string FUNNEL_EVENT_INTRO_CLICK = "00600_intro_click";
    public const string FUNNEL_EVENT_META_INIT = "00700_meta_init";
    public const string FUNNEL_EVENT_INTRO_SEQUENCE_START = "00800_intro_sequence_start";
    public const string FUNNEL_EVENT_INTRO_SEQUENCE_CLICK = "00900_intro_sequence_click";
    public const string FUNNEL_EVENT_INTRO_SEQUENCE_FINISH = "01000_intro_sequence_finish";
    public const string FUNNEL_EVENT_MATCH_LOAD_START = "01100_match_load_start";
    public const string FUNNEL_EVENT_MATCH_LOAD_FINISH = "01200_match_load_finish";
    public const string FUNNEL_EVENT_MATCH_DATA_LOAD_START = "01300_match_data_load_start";
    public const string FUNNEL_EVENT_MATCH_DATA_LOAD_FINISH = "01400_match_data_load_finish";
    public const string FUNNEL_EVENT_MATCH_SWAP = "01500_match_swap";
    public const string FUNNEL_EVENT_MATCH_SUCCESS = "01600_match_success";
    public const string FUNNEL_EVENT_META_UI_ANIM_START = "01700_meta_ui_anim_start";
    public const string FUNNEL_EVENT_META_UI_ANIM_FINISH = "01800_meta_ui_anim_finish";
    public const string FUNNEL_EVENT_TASK_BUTTON_CLICK = "01900_task_button_click";
    public const string FUNNEL_EVENT_TASK_CLICK = "02000_task_click";
    public const string FUNNEL_EVENT_META_PLAY_BUTTON_CLICK = "02100_meta_play_button_click";
    public const string FUNNEL_EVENT_PREGAME_PLAY_CLICK = "02200_pregame_play_click";

    /// <summary>
    /// Purchase events share both seen-dictionaries with the main funnel, and those are keyed by
    /// minor name only, so purchase names must stay distinct from main funnel names.
    /// </summary>
    private const string PURCHASE_FUNNEL_ANALYTICS_MAJOR_NAME = "funnel_purchase";

    public const string PURCHASE_FUNNEL_EVENT_STORE_OPEN = "00100_store_open";
    public const string PURCHASE_FUNNEL_EVENT_IAP_CLICK = "00200_iap_click";
    public const string PURCHASE_FUNNEL_EVENT_IAP_CONFIRM = "00300_iap_confirm";
    public const string PURCHASE_FUNNEL_EVENT_NATIVE_CONFIRM = "00400_iap_native_confirm";

    #endregion

    #region Private Static Members

    /// <summary>
    /// Static, so it spans every player for the life of the app domain; only keys matter, and the
    /// value is always true.
    /// </summary>
    private static Dictionary<string, bool> funnelEventsSentThisSession = new Dictionary<string, bool>();
    /// <summary>
    /// Start times in Unity Time.time seconds, one per timed event name.
    /// </summary>
    private static Dictionary<string, float> timedFunnelEventStartTimestamps = new Dictionary<string, float>();

    #endregion

    #region Timed Funnel Functions

    /// <summary>
    /// Calling this again for the same name overwrites the earlier start, which restarts the timer.
    /// </summary>
    public static void RegisterStartTimestampForTimedFunnelEvent(string funnelEventName)
    {
        if (!FunnelAnalyticsManager.timedFunnelEventStartTimestamps.ContainsKey(funnelEventName))
        {
            FunnelAnalyticsManager.timedFunnelEventStartTimestamps.Add(funnelEventName, 0);
        }

        FunnelAnalyticsManager.timedFunnelEventStartTimestamps[funnelEventName] = Time.time;
    }

    /// <summary>
    /// Returns -1 when no start was registered for the name.
    /// </summary>
    public static float GetTimestampForTimedFunnelEvent(string funnelEventName)
    {
        float timestampForEvent = -1;

        if (FunnelAnalyticsManager.timedFunnelEventStartTimestamps.ContainsKey(funnelEventName))
        {
            timestampForEvent = FunnelAnalyticsManager.timedFunnelEventStartTimestamps[funnelEventName];
        }

        return timestampForEvent;
    }

    /// <summary>
    /// The start time is not removed afterwards, but the dedup in FireFunnelEvent makes a second
    /// finalize for the same name send nothing.
    /// </summary>
    public static void FinalizeTimedFunnelEvent(string funnelEventName)
    {
        float elapsedTime = -1;

        // First, try to get the elapsed time for this funnel event
        if (FunnelAnalyticsManager.timedFunnelEventStartTimestamps.ContainsKey(funnelEventName))
        {
            // Example: registered when Time.time was 12.5 and finalized at 15.0 gives 2.5, sent as
            // the string "2.5".
            elapsedTime = Time.time - FunnelAnalyticsManager.timedFunnelEventStartTimestamps[funnelEventName];
        }

        // Then try to fire the event:
        if (elapsedTime >= 0)
        {
            FunnelAnalyticsManager.FireFunnelEvent(
                    funnelEventName,
                    FunnelAnalyticsManager.FUNNEL_PAYLOAD_NAME_TIME_ELAPSED,
                    elapsedTime.ToString()
                );
        }

        else
        {
            // Time.time does not decrease within a run, so this branch is reached when no start
            // was registered for the name.
            Debug.LogError("Negative time elapsed for funnel event!");
        }
    }

    #endregion

    #region Funnel Event Logging Functions

    public static void FireFunnelEvent(string funnelEventName)
    {
		FunnelAnalyticsManager.FireFunnelEvent (funnelEventName, string.Empty, string.Empty);
    }

    public static void FireFunnelEvent(string funnelEventName, string payloadName, string payloadValue)
    {
        // GetPlayerModelSafe returns null when the PlayerDataManager instance is missing, which
        // leads to the early return below.
        FunnelAnalyticsManager.FireFunnelEvent(GetPlayerModelSafe(),
                                               funnelEventName,
                                               payloadName,
                                               payloadValue);
    }

    public static void FireFunnelEvent(BasePlayerModel argMiderelPlayer,
                                       string funnelEventName,
                                       string payloadName,
                                       string payloadValue)
    {
        // With no player, nothing is sent; the error is logged only outside the utility
        // application.
        if (argMiderelPlayer == null)
        {
            // Potential to fire in the editor via menu buttons
            if (!MitosisApp.Instance.IsUitilityApplication)
            {
                Debug.LogError("[Analytics] Tried to log Funnel events on a null / non-existing player");
            }
            return;
        }

        if (argMiderelPlayer.FunnelAnalyticsSeen == null)
        {
            Debug.LogError("[Analytics] Player had a null funnel analytics dictionary!");
        }

        // Fires only if neither the player's record nor this session's record holds the name. Both
        // are marked before sending, so a later call with the same name sends nothing, even with a
        // different payload.
        if (!argMiderelPlayer.FunnelAnalyticsSeen.ContainsKey(funnelEventName) &&
            !FunnelAnalyticsManager.funnelEventsSentThisSession.ContainsKey(funnelEventName))
        {
            argMiderelPlayer.FunnelAnalyticsSeen.Add(funnelEventName, true);
            FunnelAnalyticsManager.funnelEventsSentThisSession.Add(funnelEventName, true);

            MiscEventPayload eventPayload = new MiscEventPayload();
            // Generic player fields are filled first, then the funnel-specific names and payload
            // are set on top.
            AnalyticsHelper.PopulateGenericEventData(eventPayload, argMiderelPlayer);

            eventPayload.nameMajor = FunnelAnalyticsManager.FUNNEL_ANALYTICS_MAJOR_NAME;
            eventPayload.nameMinor = funnelEventName;
            eventPayload.payloadName = payloadName;
            eventPayload.payloadValue = payloadValue;

            // The same payload goes to two sinks: NetworkManager here, and SignalFox on its
            // Misc_v2 endpoint below.
            NetworkManager.LogEvent(eventPayload);

            // New-firehose event:
            SignalFoxManager.Instance.LogEvent(eventPayload.GetSFEventData(), SignalFoxManager.Endpoint.Misc_v2);
        }
    }

    /// <summary>
    /// Same dedup and delivery as FireFunnelEvent, but it reads BasePlayerModel without checking
    /// the manager instance and uses the "funnel_purchase" major name.
    /// </summary>
    public static void FirePurchaseFunnelEvent(string funnelEventName, string payloadName, string payloadValue)
    {
        var playerModel = PlayerDataManager.BasePlayerModel;

        if (playerModel == null)
        {
            // Potential to fire in the editor via menu buttons
            if (!MitosisApp.Instance.IsUitilityApplication)
            {
                Debug.LogError("[Analytics] Tried to log Purchase Funnel events on a null / non-existing player");
            }

            return;
        }

        if (playerModel.FunnelAnalyticsSeen == null)
        {
            Debug.LogError("[Analytics] Player had a null purchase funnel analytics dictionary!");
        }


        if (!playerModel.FunnelAnalyticsSeen.ContainsKey(funnelEventName) &&
            !FunnelAnalyticsManager.funnelEventsSentThisSession.ContainsKey(funnelEventName))
        {
            playerModel.FunnelAnalyticsSeen.Add(funnelEventName, true);
            FunnelAnalyticsManager.funnelEventsSentThisSession.Add(funnelEventName, true);

            MiscEventPayload eventPayload = new MiscEventPayload();
            AnalyticsHelper.PopulateGenericEventData(eventPayload, playerModel);

            eventPayload.nameMajor = FunnelAnalyticsManager.PURCHASE_FUNNEL_ANALYTICS_MAJOR_NAME;
            eventPayload.nameMinor = funnelEventName;
            eventPayload.payloadName = payloadName;
            eventPayload.payloadValue = payloadValue;

            NetworkManager.LogEvent(eventPayload);

            // New-firehose event:
            SignalFoxManager.Instance.LogEvent(eventPayload.GetSFEventData(), SignalFoxManager.Endpoint.Misc_v2);
        }
    }

    #endregion

    /// <summary>
    /// Reads the static BasePlayerModel only after confirming the PlayerDataManager instance
    /// exists; otherwise returns null.
    /// </summary>
    static BasePlayerModel GetPlayerModelSafe()
    {
        BasePlayerModel playerModel = null;

        PlayerDataManager playerManager = BaseManager<PlayerDataManager>.Instance;
        if (playerManager != null)
        {
            playerModel = PlayerDataManager.BasePlayerModel;
        }

        return playerModel;
    }
}
