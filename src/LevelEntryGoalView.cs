/*
 * Shows one board goal: its target amount as text and a sprite chosen from the goal's type and
 * name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelEntryGoalView : MonoBehaviour
{
    public Image _goalImage;
    public TextMeshProUGUI _goalText;

    public void Initialize(IGoalModel goalModel)
    {
        _goalText.text = goalModel.GetGoalAmount().ToString();

        _goalImage.sprite = CommonDialogUtils.GetMatch3GoalSprite( goalModel.GetGoalType() , goalModel.GetGoalName() );
    }
}
