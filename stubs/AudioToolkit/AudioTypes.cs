// Stand-in for Audio Toolkit's AudioCategory, AudioItem, AudioSubItem and AudioObject: plain data;
// no AudioObject is ever made, as the stand-in plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioCategory
{
    public string Name;
    public float Volume = 1f;
    public readonly List<AudioItem> AudioItems = new List<AudioItem>();
}

[Serializable]
public class AudioItem
{
    public string Name;
    public AudioSubItem[] subItems = new AudioSubItem[0];
}

[Serializable]
public class AudioSubItem
{
    public AudioItem item;
}

public class AudioObject : MonoBehaviour, IRegisteredComponent
{
    public float timeUntilEnd { get { return 0f; } }

    public Type GetRegisteredComponentBaseClassType() { return typeof(AudioObject); }
}
