/*
 * Holds the image that MetaUIDialog turns on while the infinite lives boost is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class MetaUILivesButton : MonoBehaviour
{
    public Image infiniteLivesImage;
}
