/*
 * Returns true only when a WeekendPromoManager instance exists and reports the weekend promo as
 * active.
 */
using UnityEngine;

public class WeekendPromoActiveCondition : MonoBehaviour
{
    public bool Condition_WeekendPromoActive()
    {
        return WeekendPromoManager.Instance != null && WeekendPromoManager.Instance.IsWeekendPromoActive();
    }
}
