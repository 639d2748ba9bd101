using System.Collections.Generic;
using Mitosis.MatchThreeGame;

namespace Mitosis
{
	/// <summary>
	/// Restarts the match already loaded, using the results and pregame powerups from before the
	/// scene switch.
	/// </summary>
	public class RestartMatch3Task : Task
	{
		private List<Match3Constants.Color> _pregamePowerups;
		
		public RestartMatch3Task(string name, List<Match3Constants.Color> powerups) : base(name)
		{
			_pregamePowerups = powerups;
		}

		protected override void CustomExecute()
		{
			var pdm = BaseManager<PlayerDataManager>.Instance;
			var player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
			//We're going to directly apply and use the lastGameResults from the saved out player model and call a corresponding restart function on Match3Player
			//This is done instead of rebinding because we still need to remake a bunch of sprites, and our declarative game object is not able to do that on context switch
			MitosisApp.Instance.gameFactory.GamePlayerInstance.ApplyPreviousGameResults(player.lastGameResults);
			//We need to restart our newly loaded match3 player
			MitosisApp.Instance.gameFactory.GamePlayerInstance.RestartGame(_pregamePowerups, player.lastGameResults.SkipFinale);
			
			MarkAsFinished();
		}
		
		
	}
}
