/*
 * One checkable friend row that holds its friend model, shows the friend's name and optional
 * picture, and reports every check change to a callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendChunk : MonoBehaviour
{
  public Image ProfilePicture;
  public TextMeshProUGUI FriendName;
  [HideInInspector]
  public Action OnToggleCallback;
  [HideInInspector]
  public FriendModel Friend;

  private Toggle _checkMark;

  /// <summary>
  /// Must run before GetToggle or SetToggle, because they use the Toggle cached here from the same
  /// GameObject.
  /// </summary>
  public void Initialize(FriendModel friend, Action toggleCallback)
  {
    Friend = friend;
    _checkMark = GetComponent<Toggle>();

    OnToggleCallback = toggleCallback;

    FriendName.text = Friend.Name;

    // Without a profile sprite, the image keeps whatever sprite it already had.
    if (Friend.ProfileSprite != null)
    {
      ProfilePicture.sprite = Friend.ProfileSprite;
    }
  }

  public bool GetToggle()
  {
    return _checkMark.isOn;
  }

  public void SetToggle(bool value)
  {
    _checkMark.isOn = value;
  }

  /// <summary>
  /// The new value is ignored, because the callback rescans every row itself.
  /// </summary>
  public void OnToggle(bool value)
  {
    if (OnToggleCallback != null)
    {
      OnToggleCallback();
    }
  }
}
