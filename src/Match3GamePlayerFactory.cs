/*
 * Supplies the match-three game's players, boards and global data. Boards and the global model are
 * read as JSON through AssetManager. The global model is handed to Match3Data.Initialize. Players
 * come from a Match3Player component found in the scene.
 */
using Mitosis;
using UnityEngine;

using Mitosis.MatchThreeGame;

public class Match3GamePlayerFactory : GamePlayerFactory
{
    public override IGamePlayer CreatePlayer(IBoardModel board, Match3Constants.Difficulty difficulty)
    {
        // A Match3Player must exist in the scene; with none, FindObjectOfType returns null and the
        // next line throws.
        Match3Player player = GameObject.FindObjectOfType<Match3Player>();
        GamePlayerInstance = player.CreatePlayer(board, difficulty);

        return GamePlayerInstance;
    }

    public override void InitializeGameData(IGameGlobalModel gameModel)
    {
        // Initialize the global gem data with JSON defined Gem data
        Mitosis.MatchThreeGame.Match3GlobalModel globalModel = gameModel as Mitosis.MatchThreeGame.Match3GlobalModel;
        Match3Data.Initialize(globalModel);
    }

    public override IBoardModel CreateOrLoadBoardModel(string bundleName, string boardName)
    {
        return AssetManager.LoadJson<BoardModel>(bundleName, boardName);
    }

    public override IGameGlobalModel CreateOrLoadGameGlobalModel(string bundleName, string assetName)
    {
        return AssetManager.LoadJson<Match3GlobalModel>("m3global", "M3Global");
    }
}
