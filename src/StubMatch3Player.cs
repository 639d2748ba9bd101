/*
 * IGamePlayer with empty methods: it has no GameObject, never raises GameOverEvent or ExitEvent,
 * and CreatePlayer returns this same instance. The Color alias makes Color mean
 * Match3Constants.Color rather than UnityEngine.Color.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Mitosis;
using Color = Match3Constants.Color;
using static Match3Constants;

public class StubMatch3Player : IGamePlayer
{
    public event Action<GameResults> GameOverEvent;
    public event Action ExitEvent;
    public GameObject gameObject
    {
        get { return null; }
    }

    public void DestroyPlayer()
    {
    }

    public void StartGame(bool previouslyBeaten, int previousStars, List<Match3Constants.Color> pregamePowerups, bool skipFinale)
    {
    }

    public void FireOnExitEvent()
    {
    }

    public IGamePlayer CreatePlayer(IBoardModel board, Difficulty difficulty)
    { return this; }
    public void ApplyPreviousGameResults(GameResults results)
    { }
    public void RestartGame(List<Color> pregamePowerups, bool skipFinale)
    { }
}
