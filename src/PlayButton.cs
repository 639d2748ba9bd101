/*
 * Shows the level number on the play button, remembers the board GUID for that level and keeps a
 * weekend promo icon in step with the promo manager.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine.EventSystems;

public class PlayButton : MonoBehaviour
{
    private string _boardGuid = string.Empty;
    private Button _button;
    public GameObject WeekendPromoIcon;
    /// <summary>
    /// Call before use: it resolves the board GUID and caches the first child Button.
    /// </summary>
    public void Init(int levelIndex)
    {
        _boardGuid = GlobalGameDataManager.M3GlobalData.FindPlayableBoardGuid(levelIndex);
        if (_button == null)
        {
            _button = GetComponentInChildren<Button>();
        }

        TextMeshProUGUI levelText = GetComponentInChildren<TextMeshProUGUI>();
        if (levelText != null)
        {
            // The label is one-based: level index 0 shows "1" and index 4 shows "5".
            levelText.text = (levelIndex + 1).ToString();
        }

        if (BaseManager<WeekendPromoManager>.Instance != null && WeekendPromoIcon != null)
        {
            WeekendPromoIcon.SetActive(
                BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive());
        }
    }

    public void Update()
    {
        // Checked every frame, but SetActive is called only when the promo state differs from the
        // icon.
        if (BaseManager<WeekendPromoManager>.Instance != null && WeekendPromoIcon != null)
        {
            var active = BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive();
            if (active != WeekendPromoIcon.activeSelf)
                WeekendPromoIcon.SetActive(active);
        }
    }

    /// <summary>
    /// Asks the global data whether the board GUID stored by Init is a hard board.
    /// </summary>
    public bool Condition_IsHardLevel()
    {
        return GlobalGameDataManager.M3GlobalData.IsHardBoard(_boardGuid);
       
    }
}
