/// <summary>
/// Enums for audio: channel kinds, modes for picking sub-items, and whether a sub-item is a clip or
/// an item.
/// </summary>
public enum AudioChannelType
{
    Default,
    Music,
    Ambience,
}

public enum AudioPickSubItemMode
{
    Disabled,
    Random,
    RandomNotSameTwice,
    Sequence,
    SequenceWithRandomStart,
    AllSimultaneously,
    TwoSimultaneously,
    StartLoopSequenceWithFirst,
    RandomNotSameTwiceOddsEvens
}

public enum AudioSubItemType
{
    Clip,
    Item
}
