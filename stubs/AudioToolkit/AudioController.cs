// Stand-in for Audio Toolkit's AudioController: plays nothing; keeps the audio categories, their
// items and volumes.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    readonly Dictionary<string, AudioCategory> _categories = new Dictionary<string, AudioCategory>();

    public static AudioCategory GetCategory(string name)
    {
        Dictionary<string, AudioCategory> categories = Instance._categories;
        if (!categories.TryGetValue(name, out AudioCategory category))
            categories[name] = category = new AudioCategory { Name = name };
        return category;
    }

    public static void SetCategoryVolume(string name, float volume) { GetCategory(name).Volume = volume; }

    public static void AddToCategory(AudioCategory category, AudioItem item)
    {
        if (!category.AudioItems.Contains(item)) category.AudioItems.Add(item);
    }

    /// <summary>
    /// Play returns null in this stub and plays no sound, unlike Audio Toolkit, which returns the
    /// AudioObject it plays.
    /// </summary>
    public static AudioObject Play(string audioID) { return null; }
    public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj) { return null; }
    public static AudioObject PlayMusic(string audioID) { return null; }
    public static void Stop(string audioID) { }

    public void PlayOneShotOnGlobalAudio(AudioClip clip, bool ignoreListenerPause = false) { }
}
