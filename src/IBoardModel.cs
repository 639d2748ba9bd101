/*
 * Read-only contract for a board's settings: identifier, timer use, moves, seconds, goals and
 * maximum loss streak.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IBoardModel
{
    string GetGUID();
    bool GetUsesTimer();
    bool GetSkipFinale();
    int GetMoves();
    int GetTimeSeconds();
    List<IGoalModel> GetGoals();
    int GetMaxLossStreak();
}
