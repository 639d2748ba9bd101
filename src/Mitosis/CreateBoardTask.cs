/*
 * Turns a pending board model into a running match-three player after a scene load. The
 * constructors settle the board and subscribe to the static player-awake event. The coroutine
 * started by CustomExecute waits until that event has fired, builds the player with a difficulty
 * taken from the saved player model, and keeps it across scene loads. It then unsubscribes and
 * finishes the task.
 */
using System.Collections;
using System.Collections.Generic;
using Mitosis.MatchThreeGame;
using UnityEngine;

namespace Mitosis
{
	public class CreateBoardTask : Task
	{
		private IBoardModel _pendingBoardModel;
		private Match3Player cachedPlayerToStart;
		public string BundleContextKey = string.Empty;
		private string bundleName = string.Empty;
		private string boardName = string.Empty;

		#region Constructors
		public CreateBoardTask(string name, IBoardModel pendingBoardModel) : base(name)
		{
			_pendingBoardModel = pendingBoardModel;
			FunnelAnalyticsManager.FinalizeTimedFunnelEvent("01200_match_load_finish");
			FunnelAnalyticsManager.FireFunnelEvent("01300_match_data_load_start");
			FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("01400_match_data_load_finish");
			MitosisApp.Instance.gameFactory.InitializeGameData(GlobalGameDataManager.M3GlobalData);
			// Subscribed here, not in CustomExecute, so a player that wakes before execution is
			// still caught; the static event keeps this task referenced until
			// OnCreatePlayerComplete unsubscribes.
			Match3Player.OnAnyMatch3PlayerAwake += Match3Player_OnAnyMatch3PlayerAwake;
		}
		
		public CreateBoardTask(string name, string bundleName, string boardName) : base(name)
		{
			_pendingBoardModel = null;
			// Loads only when both names are non-empty; the bundle stays open just while the model
			// is built and handed to the global data manager.
			if (bundleName != string.Empty && boardName != string.Empty)
			{
				AssetManager.LoadBundle(bundleName);
				_pendingBoardModel = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel(bundleName, boardName);
				GlobalGameDataManager.SetPendingBoard(_pendingBoardModel);
				AssetManager.UnloadBundle(bundleName);
			}

			FunnelAnalyticsManager.FinalizeTimedFunnelEvent("01200_match_load_finish");
			FunnelAnalyticsManager.FireFunnelEvent("01300_match_data_load_start");
			FunnelAnalyticsManager.RegisterStartTimestampForTimedFunnelEvent("01400_match_data_load_finish");
			Match3Player.OnAnyMatch3PlayerAwake += Match3Player_OnAnyMatch3PlayerAwake;
		}
		#endregion Constructors
		
		private void Match3Player_OnAnyMatch3PlayerAwake(Match3Player obj)
		{
			// A later awake overwrites the cached player; only whether it is non-null matters to
			// the coroutine.
			cachedPlayerToStart = obj;
		}

		protected override void CustomExecute()
		{
			MitosisApp.Instance.StartCoroutine(WaitForMatch3PlayerCreation());
		}

		private IEnumerator WaitForMatch3PlayerCreation()
		{
			//Yield until the player is actually created after scene load
			while (cachedPlayerToStart == null)
			{
				// Checked once per frame; if no player ever wakes, the task never finishes.
				yield return null;
			}
			
			//We need to rehydrate our game sprites for this board, since they're reset after restoring state
			MitosisApp.Instance.gameFactory.InitializeGameData(GlobalGameDataManager.M3GlobalData);
			var player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
			// With no Miderel player model, Normal difficulty is used.
			var diff = player == null
				? Match3Constants.Difficulty.Normal
				: player.GetDifficulty(_pendingBoardModel.GetMaxLossStreak());
			MitosisApp.Instance.gameFactory.CreatePlayer(_pendingBoardModel, diff);
			
			//Because we're cashing our match3 player, we need to make sure it doesn't get destroyed when loading up a scene
			UnityEngine.Object.DontDestroyOnLoad(MitosisApp.Instance.gameFactory.GamePlayerInstance.gameObject.transform.root.gameObject);
			
			OnCreatePlayerComplete();
			
		}
		
		
		private void OnCreatePlayerComplete()
		{
			Match3Player.OnAnyMatch3PlayerAwake -= Match3Player_OnAnyMatch3PlayerAwake;
			MarkAsFinished();
		}
	}
}
