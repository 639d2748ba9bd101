/*
 * Fills one goal slot on the lose screen with the goal's sprite and either its remaining count or
 * a checkmark.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoseGoalView : MonoBehaviour
{
	public Image            GemImage;
	public TextMeshProUGUI	Remaining;
	public Image			checkmark;

	public void Initialize( Mitosis.MatchThreeGame.GoalModel goal, int remaining )
	{
		int amount = goal.Amount - remaining;
		Remaining.text = remaining.ToString();
		// True exactly when remaining > 0: Amount 10 and remaining 3 give 7 < 10, so the count
		// shows.
		if( amount < goal.Amount )
		{
			Remaining.gameObject.SetActive( true );
			checkmark.gameObject.SetActive( false );
		}
		else
		{
			Remaining.gameObject.SetActive( false );
			checkmark.gameObject.SetActive( true );
		}
		GemImage.sprite = CommonDialogUtils.GetMatch3GoalSprite( goal.Type, goal.Name );
	}
}
