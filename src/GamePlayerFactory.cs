/*
 * Default factory that connects the match-three game to stub types: a StubMatch3Player, an
 * initializer that does nothing, and StubBoardModel and StubMatch3GlobalModel instances loaded as
 * JSON through AssetManager. Every method is virtual and can be overridden.
 */
using UnityEngine;
using Mitosis;
using Mitosis.MatchThreeGame;

public class GamePlayerFactory
{


    /// <summary>
    /// Overwritten by each CreatePlayer call, so it holds the most recently created player.
    /// </summary>
    public IGamePlayer GamePlayerInstance = null; 
    public GamePlayerFactory()
    {
    }

    public virtual IGamePlayer CreatePlayer(IBoardModel board, Match3Constants.Difficulty difficulty)
    {
        GamePlayerInstance = new StubMatch3Player();
        return GamePlayerInstance;
    }

    public virtual void InitializeGameData(IGameGlobalModel gameModel)
    {
        StubMatch3Data.Initialize(gameModel);
    }

    public virtual IBoardModel CreateOrLoadBoardModel(string bundleName, string boardName)
    {
        return AssetManager.LoadJson<StubBoardModel>(bundleName, boardName);
    }

    public virtual IGameGlobalModel CreateOrLoadGameGlobalModel(string bundleName, string assetName)
    {
        return AssetManager.LoadJson<StubMatch3GlobalModel>("m3global", "M3Global");
    }
}
