/*
 * Shows one level chunk per playable board and scrolls the grid to the player's current board.
 * Construct creates the chunks, each show binds every chunk to the board at its position and sets
 * the scroll, and close destroys them, so the list refills only when Construct runs again. During
 * the Replay FTUE step scrolling stays locked until a chunk's OnClick turns it back on.
 */
using System.Collections.Generic;
using Mitosis;
using UnityEngine;
using UnityEngine.UI;

public class ReplayDialog : OverlayUIDialog
{
	public GameObject LevelChunkPrefab;

	public GameObject LevelContainer;

	public ScrollRect LevelScrollRect;

	private int _activeLevelIndex;

	private const string REPLAY_FTUE = "Replay";

	private List<ReplayLevelChunk> _levelChunks = new List<ReplayLevelChunk>();

	public override void Construct()
	{
		List<string> playableBoards = GlobalGameDataManager.M3GlobalData.GetPlayableBoards();
		foreach (string item in playableBoards)
		{
			GameObject obj = Object.Instantiate(LevelChunkPrefab, LevelContainer.transform);
			ReplayLevelChunk component = obj.GetComponent<ReplayLevelChunk>();
			_levelChunks.Add(component);
		}
		MiderelPlayerModel concretePlayerModel = Mitosis.PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		_activeLevelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(concretePlayerModel.CurrentActiveBoardGUID);
	}

	protected override void InternalShowDialog()
	{
		for (int i = 0; i < _levelChunks.Count; i++)
		{
			_levelChunks[i].Initialize(GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[i]);
		}
		// Rows hold four chunks. For index 10 and 30 chunks, the target row is 2-1=1, the
		// scrollable rows are 8-3=5 and the position is 1-1/5=0.8. Indexes below 4 give row -1,
		// which clamps to the top.
		int targetRow = Mathf.FloorToInt((float)_activeLevelIndex / 4f) - 1;
		int scrollableRows = Mathf.CeilToInt((float)_levelChunks.Count / 4f) - 3;
		// Updates the layout for the new chunks before the scroll position is set.
		Canvas.ForceUpdateCanvases();
		LevelScrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01((float)targetRow / (float)scrollableRows);
		if (GlobalGameDataManager.PlayNextStepFTUEDialog("Replay", TryFlipFTUEMiderel))
		{
			FTUEStepDialog loadedDialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>("FTUEStepDialog");
			if (loadedDialog != null)
			{
				SetScrollingEnabled(isEnabled: false);
				loadedDialog.SetDynamicObjectPosition(_levelChunks[_activeLevelIndex - 1].transform.position);
			}
		}
	}

	protected override void InternalCloseDialog()
	{
		foreach (ReplayLevelChunk levelChunk in _levelChunks)
		{
			Object.Destroy(levelChunk.gameObject);
		}
		_levelChunks.Clear();
		SetScrollingEnabled(isEnabled: true);
	}

	public void OnClosePressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog(DialogKey);
	}

	public void SetScrollingEnabled(bool isEnabled)
	{
		LevelScrollRect.enabled = isEnabled;
	}

	private void TryFlipFTUEMiderel()
	{
		FTUEStepDialog loadedDialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>("FTUEStepDialog");
		if (loadedDialog != null)
		{
			// The FTUE dialog's dynamic object flips when the chunk before the active board sits
			// in column 0 or 1. Index 6 gives 5%4=1, so it flips; index 8 gives 7%4=3, so it does
			// not.
			if ((_activeLevelIndex - 1) % 4 < 2)
			{
				loadedDialog.SetDynamicObjectScale(new Vector3(-1f, 1f, 1f));
			}
		}
	}
}
