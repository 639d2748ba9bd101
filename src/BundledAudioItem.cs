using UnityEngine;

/// <summary>
/// An audio item shipped inside a bundle's prefab: it joins the AudioController under its category
/// so that it can be played by name, and leaves it again when no longer needed.
/// </summary>
public class BundledAudioItem : MonoBehaviour
{
    public string CategoryName = "SFX";
    public AudioItem AudioItem = new AudioItem();

    public void AddToCategory()
    {
        AudioController.AddToCategory(AudioController.GetCategory(CategoryName), AudioItem);
    }

    public void RemoveAudioItem()
    {
        AudioController.GetCategory(CategoryName).AudioItems.Remove(AudioItem);
    }
}
