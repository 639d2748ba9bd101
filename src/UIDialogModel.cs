using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// A serializable class defining the Dialogs in this game. This allows for loading dialogs at 
/// the start of the game, unloading them on returning to the base scene, while having the ability 
/// to open them with the Dialog key.
/// </summary>
[System.Serializable]
public class UIDialogModel
{
    /// <summary>
    /// REQUIRED_* models are instantiated at preload and LAZY_* ones on first show. The *_ONE_OFF
    /// types are destroyed when their close completes.
    /// </summary>
    public enum DialogLoadType
    {
        LAZY_ONE_OFF,
        REQUIRED_ONE_OFF,
        LAZY_NORMAL,
        REQUIRED_NORMAL,
    }

    public enum DialogType
    {
        _2D,
        _2D_Overlay,
        _3D
    }

    /// <summary>
    /// Serialized by member name, so renaming a member breaks existing JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public DialogType Type;

    [JsonConverter(typeof(StringEnumConverter))]
    public DialogLoadType LoadType;

    /// <summary>
    /// The lookup key for loading, showing and closing.
    /// </summary>
    public string Key = string.Empty;
    public string AssetPath = string.Empty;
    public string AssetBundleId = string.Empty;

    public bool IsRequired()
    {
        return LoadType == DialogLoadType.REQUIRED_NORMAL || LoadType == DialogLoadType.REQUIRED_ONE_OFF;
    }

    public bool CloseOnView()
    {
        return LoadType == DialogLoadType.LAZY_ONE_OFF || LoadType == DialogLoadType.REQUIRED_ONE_OFF;
    }
}
