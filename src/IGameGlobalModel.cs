/*
 * Contract for global game data: dialog models, the playable board list, lookups between board
 * index, identifier and info, and a hard-board check.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IGameGlobalModel
{
    List<UIDialogModel> GetDialogModels();
    List<string> GetPlayableBoards();
    string FindPlayableBoardGuid(int index);
    string FindNextPlayableBoardGuid(string argPreviousGUID);
    int FindBoardIndex(string argBoardGUID);
    BoardInfo FindBoardInfo(string GUID);
    bool IsHardBoard(string GUID);
}
