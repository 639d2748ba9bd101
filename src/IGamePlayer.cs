/*
 * Contract for a game player that sits on a Unity GameObject. An instance creates a player from a
 * board model and difficulty. The player starts or restarts with pregame powerups and a
 * skip-finale flag, can take previous results, and reports game over and exit through events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------
// KEEP ALL USINGS HERE
//------------------------------------------------------------------------------

public interface IGamePlayer
{
    event System.Action<Match3Constants.GameResults> GameOverEvent;
    event System.Action ExitEvent;
    GameObject gameObject { get; }

    void DestroyPlayer();
    void StartGame(bool previouslyBeaten, int previousStars, List<Match3Constants.Color> pregamePowerups, bool skipFinale);
    void FireOnExitEvent();
    IGamePlayer CreatePlayer(IBoardModel board, Match3Constants.Difficulty difficulty);
    void ApplyPreviousGameResults(Match3Constants.GameResults results);
    void RestartGame(List<Match3Constants.Color> pregamePowerups, bool skipFinale);
}
