/*
 * Lets the player choose between the local save and the server save when the two conflict.
 * Construct receives both models, and show fills two matching columns of text and wires each
 * button. Either choice overwrites the stored player model, saves, raises
 * OnSaveGameConflictResolved and closes the dialog. Choosing the server save also reloads the game
 * from that data, unless the app is still in its intro scene.
 */
using System;
using Mitosis;
using Quavinix;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class SaveGameConflictDialog : OverlayUIDialog
{
	public TextMeshProUGUI clientDataLevelsText;

	public TextMeshProUGUI clientDataCoinsText;

	public TextMeshProUGUI clientDataCrystalsText;

	public TextMeshProUGUI clientDataNameText;

	public TextMeshProUGUI clientDataSaveTimeText;

	public Button chooseClientDataLeftBtn;

	public TextMeshProUGUI ServerTitleText;

	public Image FacebookIcon;

	public TextMeshProUGUI serverDataLevelsText;

	public TextMeshProUGUI serverDataCoinsText;

	public TextMeshProUGUI serverDataCrystalsText;

	public TextMeshProUGUI serverDataNameText;

	public TextMeshProUGUI serverDataSaveTimeText;

	public Button chooseServerDataRightBtn;

	private BasePlayerModel serverPlayerModel;

	private BasePlayerModel clientPlayerModel;

	public event Action OnSaveGameConflictResolved;

	public override void Construct(object[] data)
	{
		// Expects data[0] to be the client model and data[1] the server model.
		clientPlayerModel = data[0] as BasePlayerModel;
		serverPlayerModel = data[1] as BasePlayerModel;
		// Without a Facebook id the server column gets a plain title and no icon; with one, the
		// title and icon stay as authored.
		if (string.IsNullOrEmpty(serverPlayerModel.FacebookID))
		{
			ServerTitleText.text = "Server Data:";
			FacebookIcon.gameObject.SetActive(value: false);
		}
	}

	protected override void InternalShowDialog()
	{
		// The field order must match PopulateTextField: levels, coins, crystals, name, save time.
		TextMeshProUGUI[] clientFields = new TextMeshProUGUI[5] { clientDataLevelsText, clientDataCoinsText, clientDataCrystalsText, clientDataNameText, clientDataSaveTimeText };
		PopulateTextField(clientFields, clientPlayerModel as MiderelPlayerModel);
		// Each show removes the listener an earlier show added, so a reopen keeps one handler per
		// button.
		chooseClientDataLeftBtn.onClick.RemoveListener(OnClientDataSelectedLeftBtn);
		chooseClientDataLeftBtn.onClick.AddListener(OnClientDataSelectedLeftBtn);
		TextMeshProUGUI[] serverFields = new TextMeshProUGUI[5] { serverDataLevelsText, serverDataCoinsText, serverDataCrystalsText, serverDataNameText, serverDataSaveTimeText };
		PopulateTextField(serverFields, serverPlayerModel as MiderelPlayerModel);
		chooseServerDataRightBtn.onClick.RemoveListener(OnServerDataSelectedRightBtn);
		chooseServerDataRightBtn.onClick.AddListener(OnServerDataSelectedRightBtn);
	}

	public void OnClientDataSelectedLeftBtn()
	{
		ResolveConflictAndCloseDialog(clientPlayerModel);
	}

	public void OnServerDataSelectedRightBtn()
	{
		ResolveConflictAndCloseDialog(serverPlayerModel);
		MiderelApp miderelApp = MitosisApp.Instance as MiderelApp;
		// Runs after the overwrite, so any player model read below holds the server data.
		if (!(miderelApp == null) && !miderelApp.IsInIntroScene())
		{
			if (miderelApp.ShouldPlayQuickplay())
			{
				// Quickplay loads the first playable board directly, holding its asset bundle only
				// while the board model is created and loaded.
				string boardGuid = GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[0];
				BoardInfo boardInfo = GlobalGameDataManager.M3GlobalData.FindBoardInfo(boardGuid);
				AssetManager.LoadBundle(boardInfo.Bundle);
				IBoardModel model = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel(boardInfo.Bundle, boardInfo.Name);
				GlobalGameDataManager.LoadBoard(model, new System.Collections.Generic.List<Match3Constants.Color>(), false, 0);
				AssetManager.UnloadBundle(boardInfo.Bundle);
			}
			else
			{
				// Otherwise the game returns to the meta zone of the pending or current task, in
				// the last loaded scene.
				MiderelPlayerModel concretePlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
				string zoneForPendingOrCurrentTask = concretePlayerModel.GetZoneForPendingOrCurrentTask();
				GlobalGameDataManager.LoadMeta(zoneForPendingOrCurrentTask, GlobalGameDataManager.GetLastLoadedScene(), null);
			}
		}
	}

	private void PopulateTextField(TextMeshProUGUI[] argTextAreas, MiderelPlayerModel argPlayerModel)
	{
		// Replace edits the authored text in place, so once #NUM is gone a later show leaves the
		// first three values as they were.
		argTextAreas[0].text = argTextAreas[0].text.Replace("#NUM", argPlayerModel.CompletedBoards.Count.ToString());
		argTextAreas[1].text = argTextAreas[1].text.Replace("#NUM", argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins).ToString());
		argTextAreas[2].text = argTextAreas[2].text.Replace("#NUM", argPlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals).ToString());
		argTextAreas[3].text = GetPlayerNameToDisplay(argPlayerModel);
		argTextAreas[4].text = argPlayerModel.lastClientSaveTimestamp.ToString();
	}

	private string GetPlayerNameToDisplay(MiderelPlayerModel argPlayerModel)
	{
		// PlayerName wins over FacebookName, and the placeholder shows only when both are empty.
		string result = "<No Name>";
		if (!string.IsNullOrEmpty(argPlayerModel.FacebookName))
		{
			result = argPlayerModel.FacebookName;
		}
		if (!string.IsNullOrEmpty(argPlayerModel.PlayerName))
		{
			result = argPlayerModel.PlayerName;
		}
		return result;
	}

	private void ResolveConflictAndCloseDialog(BasePlayerModel argModelToUse)
	{
		BaseManager<PlayerDataManager>.Instance.OverwritePlayerModel(argModelToUse);
		BaseManager<PlayerDataManager>.Instance.SaveData(false);
		// Listeners run before the dialog closes.
		if (this.OnSaveGameConflictResolved != null)
		{
			this.OnSaveGameConflictResolved();
		}
		UIDialogManager.CloseDialog("SaveGameConflictDialog");
	}
}
