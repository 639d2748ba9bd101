/*
 * Shows one inventory item's amount and countdown each frame. Awake caches TimerText's original
 * text as a template holding #TIMER#. Each frame fills the template from the cached copy, so the
 * placeholder is still there for the next frame. Without a player model or a timed entry, the
 * timer shows 00:00:00.
 */
using UnityEngine;
using TMPro;
using Mitosis;


public class TimedItemDisplay : MonoBehaviour
{
    private const string TIMER_REPLACEMENT_STRING = "#TIMER#";

    public TextMeshProUGUI TimerText;
    public TextMeshProUGUI AmountText;

    public string inventoryIdToTrack = string.Empty;

    protected string cachedOriginalString = string.Empty;

    void Awake()
    {
        if (this.TimerText != null)
        {
            // Has to run before the first Update replaces the text, or the #TIMER# placeholder
            // would be lost.
            this.cachedOriginalString = this.TimerText.text;
        }
    }

    void Update()
    {
        if (this.gameObject.activeInHierarchy)
        {
            bool hasSetText = false;

            if (PlayerDataManager.BasePlayerModel != null)
            {
                ulong amount = 0;

                // When the entry is missing, AmountText keeps its previous value.
                if (PlayerDataManager.BasePlayerModel.InventoryData.ContainsKey(this.inventoryIdToTrack))
                {
                    amount = PlayerDataManager.BasePlayerModel.InventoryData[this.inventoryIdToTrack].TotalAmount();

                    if (this.AmountText != null)
                    {
                        this.AmountText.text = amount.ToString();
                    }
                }

                if (PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap.ContainsKey(this.inventoryIdToTrack)
                    && this.TimerText != null)
                {
                    System.TimeSpan timeRemaining = PlayerDataManager.BasePlayerModel.TimedInventoryData.EntryMap[this.inventoryIdToTrack].remainingTime;
                    string displayText = TimedItemDisplay.GetDisplayTextForTimeSpan(timeRemaining);

                    this.TimerText.text = cachedOriginalString.Replace(TimedItemDisplay.TIMER_REPLACEMENT_STRING, displayText);
                    hasSetText = true;
                }
            }

            // Covers a missing player model and a missing timed entry alike.
            if(!hasSetText && this.TimerText != null)
            {
                this.TimerText.text = cachedOriginalString.Replace(TimedItemDisplay.TIMER_REPLACEMENT_STRING, "00:00:00");
            }
        }
    }

    /// <summary>
    /// Days take priority, then hours:minutes:seconds; zero or negative spans give "00:00:00".
    /// </summary>
    public static string GetDisplayTextForTimeSpan(System.TimeSpan timeToDraw)
    {
        string timeDisplay = string.Empty;

        if (timeToDraw.Days > 0)
        {
            // Whole days plus one: 2 days 3 hours shows "3 Days"; 1 hour 5 minutes 9 seconds goes
            // to the next branch and shows "01:05:09".
            timeDisplay = string.Format("{0:D} Days", timeToDraw.Days + 1);
        }
        else if (timeToDraw.TotalSeconds > 0)
        {
            timeDisplay = string.Format("{0:D2}:{1:D2}:{2:D2}", timeToDraw.Hours, timeToDraw.Minutes, timeToDraw.Seconds);
        }
        else
        {
            timeDisplay = "00:00:00";
        }

        return timeDisplay;
    }
}
