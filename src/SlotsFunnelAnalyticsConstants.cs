/// <summary>
/// Holds the step names for three analytics funnels: the main app and slot flow, the purchase flow
/// and the task flow. Each name starts with a five-digit number that orders the steps. Gaps between
/// the numbers leave room to insert a step, as 00810 sits between 00800 and 00900.
/// </summary>
public class SlotsFunnelAnalyticsConstants
{
    public const string FUNNEL_EVENT_APP_LOAD = "00100_app_load";
    public const string FUNNEL_EVENT_USER_CREATED = "00200_user_created";
    public const string FUNNEL_EVENT_SESSION_CREATED = "00300_session_created";
    public const string FUNNEL_EVENT_LOAD_META_START = "00400_load_meta_start";
    public const string FUNNEL_EVENT_LOAD_META_FINISH = "00500_load_meta_finish";
    public const string FUNNEL_EVENT_INTRO_CLICK = "00600_intro_click";
    public const string FUNNEL_EVENT_META_INIT = "00700_meta_init";
    public const string FUNNEL_EVENT_NAME_ENTER = "00800_name_enter";
    public const string FUNNEL_EVENT_INTRO_SEQUENCE_START = "00810_intro_sequence_start";
    public const string FUNNEL_EVENT_INTRO_SEQUENCE_CLICK = "00900_intro_sequence_click";
    public const string FUNNEL_EVENT_INTRO_SEQUENCE_FINISH = "01000_intro_sequence_finish";
    public const string FUNNEL_EVENT_DAILY_BONUS_COLLECT = "01100_daily_bonus_collect";
    public const string FUNNEL_EVENT_SLOT_LOBBY_OPEN = "01200_slot_lobby_open";
    public const string FUNNEL_EVENT_SLOT_LOAD_START = "01300_slot_load_start";
    public const string FUNNEL_EVENT_SLOT_LOAD_FINISH = "01400_slot_load_finish";
    public const string FUNNEL_EVENT_SPIN = "01500_spin";
    public const string FUNNEL_EVENT_SPIN_FTUE_FINISHED = "01600_spin_ftue_finished";
    public const string FUNNEL_EVENT_RETURN_TO_META_START = "01700_return_to_meta_start";
    public const string FUNNEL_EVENT_RETURN_TO_META_FINISH = "01800_return_to_meta_finish";

    /// <summary>
    /// Purchase steps restart at 00100, so the prefix alone does not show which funnel a name
    /// belongs to.
    /// </summary>
    public const string PURCHASE_FUNNEL_EVENT_STORE_OPEN = "00100_store_open";
    public const string PURCHASE_FUNNEL_EVENT_IAP_CLICK = "00200_iap_click";
    public const string PURCHASE_FUNNEL_EVENT_IAP_CONFIRM = "00300_iap_confirm";
    public const string PURCHASE_FUNNEL_EVENT_NATIVE_CONFIRM = "00400_iap_native_confirm";

    /// <summary>
    /// Declaration order is not step order: task_click is 03300 and task_button_click is 03200, so
    /// the prefix decides the sequence.
    /// </summary>
    public const string TASK_FUNNEL_EVENT_TASK_FTUE = "03100_task_ftue";
    public const string TASK_FUNNEL_EVENT_TASK_CLICK = "03300_task_click";
    public const string TASK_FUNNEL_EVENT_TASK_BUTTON_CLICK = "03200_task_button_click";
    public const string TASK_FUNNEL_EVENT_TASK_FINISH = "03400_task_finish";
}
