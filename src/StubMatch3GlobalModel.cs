/*
 * Global model whose dialog and board lists start empty. Every lookup returns a fixed result
 * whatever its argument: an empty string, index 0, null board info, or false for IsHardBoard.
 */
using System.Collections.Generic;
using Mitosis;
using Newtonsoft.Json;

public class StubMatch3GlobalModel: IGameGlobalModel
{
    List<UIDialogModel> DialogModels = new List<UIDialogModel>();
    List<string> PlayableBoards = new List<string>();

    public StubMatch3GlobalModel()
    {
    }

    public List<UIDialogModel> GetDialogModels()
    {
        return DialogModels;
    }

    public List<string> GetPlayableBoards()
    {
        return PlayableBoards;
    }


    public string FindPlayableBoardGuid(int index)
    {
        return string.Empty;
    }

    public string FindNextPlayableBoardGuid(string argPreviousGUID)
    {
        return string.Empty;
    }

    public int FindBoardIndex(string argBoardGUID)
    {
        // Returns 0 for any GUID, so a caller cannot tell an unknown board from the first one.
        return 0;
    }

    public BoardInfo FindBoardInfo(string GUID)
    {
        return null;
    }

    public bool IsHardBoard(string GUID)
    {
        return false;
    }
}
