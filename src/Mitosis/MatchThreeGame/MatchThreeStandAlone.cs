using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// A standalone app entry that plays its one board asset on the player under PlayerRoot.
	/// </summary>
	public class MatchThreeStandAlone : QuavinixApp
	{
		public GameObject PlayerRoot = null;
		public TextAsset StandAloneBoard = null;

		void Start()
		{
			// As the demo: the game's data, bundles and dialogs are loaded as the full game loads
			// them, then the board is played with the match-three factory.
			gameFactory = new Match3GamePlayerFactory();
			LoadFullApplication();
			GlobalGameDataManager.LoadCommonGlobalData();
			GlobalGameDataManager.LoadMatch3GlobalData();
			gameFactory.InitializeGameData(GlobalGameDataManager.M3GlobalData);
			AssetManager.LoadBundle("match3");
			UIDialogManager.Initialize();
			UIDialogManager.LoadBundlePreLoad(Match3Data.Global.GetDialogModels());
			WeekendPromoManager.Initialize();
			PlayerRoot.SetActive(true);
			gameFactory.CreatePlayer(Newtonsoft.Json.JsonConvert.DeserializeObject<BoardModel>(StandAloneBoard.text), Match3Constants.Difficulty.Normal);
			gameFactory.GamePlayerInstance.StartGame(false, 0, null, false);
		}
	}
}
