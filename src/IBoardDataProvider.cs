/*
 * Contract for board completion state: completed board records keyed by string, the current active
 * board, completion recording with stars and score, and completion queries.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IBoardDataProvider
{
    Dictionary<string, BoardCompleteModel> CompletedBoards { get; }
    string CurrentActiveBoardGUID { get; set; }
    
    bool HasCompletedBoardWithFewerThanThreeStars();

    bool HasCompletedBoard(string boardGUID);

    void CompleteBoard(string boardGUID, int stars, int score);
}
