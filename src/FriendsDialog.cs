/*
 * Lists the friends who can still receive a life gift or a life request, depending on the mode
 * passed in, and sends one gift or request for each checked row. Confirmations arrive through
 * GiftingManager's SendGiftCallback, which is hooked only while the dialog is shown. Each
 * confirmation removes the matching row and counts down the pending sends, and the dialog closes
 * when that count reaches zero. The _ignoreToggle flag keeps the select-all toggle and the row
 * toggles from re-triggering each other.
 */
using Mitosis;
using Quavinix;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

public class FriendsDialog : OverlayUIDialog
{
  public enum DialogType
  {
    Send,
    Request
  }

  public TextMeshProUGUI TitleText;
  public GameObject FriendContainer;
  public GameObject FriendPrefab;

  public GameObject NoFriendsContainer;
  public GameObject CantGiftContainer;

  public Toggle SelectAllToggle;
  public Button SendLifeButton;
  public Button RequestLifeButton;
  public Button OKButton;

  /// <summary>
  /// Set while this dialog writes toggle states itself, so change handlers fired by those writes
  /// return at once.
  /// </summary>
  private bool _ignoreToggle;

  /// <summary>
  /// Counts sends that SendGiftCallback has not yet answered; while it is above zero, the close
  /// button does nothing.
  /// </summary>
  private int _giftsSent     = 0;
  private List<FriendChunk> _friends = new List<FriendChunk>();

  private DialogType _type;

  public override void Construct(object[] data)
  {
    // data[0] must hold a DialogType, which picks the friend flag that filters the rows and the
    // texts and button that appear.
    _type = (DialogType) data[0];

    // Counts every friend, giftable or not, so that having no friends can be told apart from
    // having none left to gift.
    bool hasFriends = GiftingManager.Instance.Friends.Count > 0;

    foreach (KeyValuePair<int, FriendModel> pair in GiftingManager.Instance.Friends)
    {
      if (  _type == DialogType.Send    && pair.Value.CanSendGift ||
            _type == DialogType.Request && pair.Value.CanSendRequest)
      {
        FriendChunk friend = Instantiate(FriendPrefab, FriendContainer.transform).GetComponent<FriendChunk>();

        friend.Initialize(pair.Value, OnFriendToggle);

        _friends.Add(friend);
      }
    }

    // Should we show the can't gift friends container?
    bool hasGiftableFriends = (_friends.Count > 0);

    // Set the dialog text data
    string titleString      = string.Empty;
    string cantGiftString   = string.Empty;
    switch (_type)
    {
      case DialogType.Send:
        titleString = "SEND LIVES!";
        cantGiftString = "You already sent lives to all your friends today. Come back tomorrow.";
        break;
      case DialogType.Request:
        titleString = "REQUEST LIVES!";
        cantGiftString = "You already requested lives from all your friends today. Come back tomorrow.";
        break;
    }

    // SET THE PREFABS UP
    if (NoFriendsContainer != null)
    {
      NoFriendsContainer.gameObject.SetActive(!hasFriends);
    }

    if (CantGiftContainer != null)
    {
      // Example: with four friends who were all sent lives today, hasFriends is true but no rows
      // are built. This message and the OK button show, and select-all and the send button stay
      // hidden. With no friends at all, the no-friends container shows instead.
      CantGiftContainer.gameObject.SetActive(hasFriends && !hasGiftableFriends);
      var cantGiftText = CantGiftContainer.GetComponentInChildren<TextMeshProUGUI>();
      if (cantGiftText != null)
      {
        cantGiftText.text = cantGiftString;
      }
    }

    if (TitleText != null)
    {
      TitleText.text = titleString;
    }

    if (SelectAllToggle != null)
    {
      SelectAllToggle.gameObject.SetActive((_friends.Count > 0));
      SelectAllToggle.isOn = true;
    }

    if (SendLifeButton != null)
    {
      SendLifeButton.gameObject.SetActive(_type == DialogType.Send && _friends.Count > 0);
    }

    if (RequestLifeButton != null)
    {
      RequestLifeButton.gameObject.SetActive(_type == DialogType.Request && _friends.Count > 0);
    }

    if (OKButton != null)
    {
      OKButton.gameObject.SetActive(_friends.Count == 0);
    }

    // Turned back on at every Construct, because a send made earlier in this dialog turns them
    // off.
    SendLifeButton.enabled = true;
    RequestLifeButton.enabled = true;
  }

  protected override void InternalShowDialog()
  {
    // Removed again in InternalCloseDialog, so a closed dialog stops receiving confirmations.
    GiftingManager.Instance.SendGiftCallback += OnSendSuccess;
  }

  protected override void InternalCloseDialog()
  {
    GiftingManager.Instance.SendGiftCallback -= OnSendSuccess;

    // Rows are created anew in each Construct, so they are destroyed here and the list is cleared
    // for the next build.
    foreach (FriendChunk chunk in _friends)
    {
      MonoBehaviour.Destroy(chunk.gameObject);
    }

    _friends.Clear();
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

    // We can't close if we just sent something! Wait a second, would you?!
    if (_giftsSent > 0)
    {
      // The dialog stays open until OnSendSuccess has counted down every pending send; it then
      // calls this method itself to close.
      return;
    }

    UIDialogManager.CloseDialog(DialogKey);
  }

  public void OnInvitePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

    if (FacebookManager.Instance != null)
    {
      FacebookManager.Instance.InviteFriends(null);
    }
  }

  public void OnActionPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

    // Add up all the gifts we are sending
    switch (_type)
    {
      case DialogType.Send:
        foreach (FriendChunk friend in _friends)
        {
          if (friend.GetToggle())
          {
            GiftingManager.Instance.SendGift(MiderelGiftingManager.HEART_GIFT, friend.Friend.ID);
            // Example: with three checked rows, _giftsSent becomes 3, and three confirmations must
            // arrive before the dialog closes itself.
            ++_giftsSent;
          }
        }
        break;
      case DialogType.Request:
        foreach (FriendChunk friend in _friends)
        {
          if (friend.GetToggle())
          {
            GiftingManager.Instance.SendRequest(MiderelGiftingManager.HEART_GIFT, friend.Friend.ID);
            ++_giftsSent;
          }
        }
        break;
    }

    // Disable the button after we send.
    if (_giftsSent > 0)
    {
      // Turning off the Button components blocks a second send while confirmations are pending.
      // With nothing checked, the count stays 0 and the buttons stay on.
      SendLifeButton.enabled = false;
      RequestLifeButton.enabled = false;
    }
  }

  public void OnSelectAllToggle(bool value)
  {
    // Suspend toggle callbacks.
    if (_ignoreToggle)
    {
      return;
    }

    // Writing each row's isOn can call back into OnFriendToggle; the flag makes those calls
    // return, so the rows are not rescanned in the middle of the loop.
    _ignoreToggle = true;

    foreach (FriendChunk friend in _friends)
    {
      friend.SetToggle(value);
    }

    // With no rows, both buttons are off even while select-all is on.
    SendLifeButton.enabled = _friends.Count > 0 && value;
    RequestLifeButton.enabled = _friends.Count > 0 && value;

    _ignoreToggle = false;
  }

  private void OnFriendToggle()
  {
    // When a friend toggle is toggled, check whether all the children of the friend's container
    // are toggled, and toggle the checkbox, if at least one child is toggled, enable the send button.

    // Suspend toggle callbacks
    if (_ignoreToggle)
    {
      return;
    }

    // With no rows, allToggled stays true and anyToggled stays false, so select-all shows as
    // checked while both buttons are off.
    bool allToggled   = true;
    bool anyToggled   = false;

    foreach (FriendChunk friend in _friends)
    {
      if (friend.GetToggle())
      {
        anyToggled = true;
      }
      else
      {
        allToggled = false;
      }
    }

    _ignoreToggle = true;
    // Example: two of three rows checked turns select-all off and both buttons on. The flag stops
    // the select-all handler from then unchecking every row.
    SelectAllToggle.isOn = allToggled;
    SendLifeButton.enabled = anyToggled;
    RequestLifeButton.enabled = anyToggled;
    _ignoreToggle = false;
  }

  private void OnSendSuccess(string itemName, int userID)
  {
    // An empty item name still counts down below, so a send answered that way also releases the
    // dialog.
    if (!String.IsNullOrEmpty(itemName))
    {
      // Find the user that the item was sent to, and remove it from the list!
      foreach (FriendChunk friend in _friends)
      {
        if (friend.Friend.ID == userID)
        {
          MonoBehaviour.Destroy(friend.gameObject);
          // Removing from the list being iterated works here only because the loop breaks right
          // afterwards.
          _friends.Remove(friend);

          // Update the friends model that they can no longer send gifts.
          if (friend.Friend != null)
          {
            if (_type == DialogType.Send)
            {
              // Clearing the model flag keeps this friend out of the list the next time this mode
              // is built.
              friend.Friend.CanSendGift = false;
            }
            else if (_type == DialogType.Request)
            {
              friend.Friend.CanSendRequest = false;
            }
          }

          break;
        }
      }

      // Recomputes select-all and the buttons now that a row is gone.
      OnFriendToggle();
    }

    _giftsSent--;
    if (_giftsSent <= 0)
    {
      // Reached when the last pending send is answered; OnClosePressed then sees zero and closes.
      OnClosePressed();
    }
  }
}
