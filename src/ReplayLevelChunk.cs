/*
 * Shows one board's number and state in the replay grid, and opens its level entry when the board
 * can be played. Initialize picks completed, active or locked from the player model, and caches
 * whether the board can be played and whether it is hard.
 */
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReplayLevelChunk : MonoBehaviour
{
	public TextMeshProUGUI LevelNumber;

	public GameObject[] Stars = new GameObject[3];

	public Animator StateAnimator;

	public string CompletedTrigger;

	public string ActiveTrigger;

	public string LockedTrigger;

	public Image[] HardLevelSpriteSwaps;

	private int _levelIndex = -1;

	private bool _canPlay;

	private bool _isHardLevel;

	private const string REPLAY_FTUE = "Replay";

	public void Initialize(string levelGuid)
	{
		_levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(levelGuid);
		_isHardLevel = GlobalGameDataManager.M3GlobalData.IsHardBoard(levelGuid);
		// Board indexes are zero-based, so index 0 shows as 1.
		LevelNumber.text = (_levelIndex + 1).ToString();
		MiderelPlayerModel concretePlayerModel = Mitosis.PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		// Completion wins over being the active board: a completed board lights its first Stars
		// count stars and stays playable.
		if (concretePlayerModel.CompletedBoards.ContainsKey(levelGuid))
		{
			BoardCompleteModel boardCompleteModel = concretePlayerModel.CompletedBoards[levelGuid];
			for (int i = 0; i < boardCompleteModel.Stars; i++)
			{
				Stars[i].SetActive(value: true);
			}
			StateAnimator.SetTrigger(CompletedTrigger);
			_canPlay = true;
			return;
		}
		if (levelGuid == concretePlayerModel.CurrentActiveBoardGUID)
		{
			StateAnimator.SetTrigger(ActiveTrigger);
			_canPlay = true;
		}
		else
		{
			StateAnimator.SetTrigger(LockedTrigger);
			_canPlay = false;
		}
	}

	public void OnClick()
	{
		if (_canPlay)
		{
			GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
			// Undoes the scroll lock set during the Replay FTUE step, then opens level entry with
			// this board's index and advances the FTUE. A locked board does nothing.
			UIDialogManager.GetLoadedDialog<ReplayDialog>().SetScrollingEnabled(isEnabled: true);
			UIDialogManager.ShowDialog<LevelEntryDialogView>("LevelEntryDialog", _levelIndex, LevelEntryDialogView.Context.Meta, null);
			GlobalGameDataManager.PlayNextStepFTUEDialog("Replay", null);
		}
	}

	public bool Condition_IsHardLevel()
	{
		return _isHardLevel;
	}
}
