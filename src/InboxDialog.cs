using Mitosis;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's waiting gifts and friends' requests, one row each, accepted through the gifting
/// manager; the send and request lives buttons open the friends dialog of that type.
/// </summary>
public class InboxDialog : OverlayUIDialog
{
  public GameObject GiftContainer;
  public GameObject GiftPrefab;
  public GameObject EmptyContainer;

  private List<GameObject> _rows = new List<GameObject>();

  public override void Construct()
  {
    foreach (GiftModel gift in GiftingManager.Instance.Gifts)
    {
      GameObject row = Instantiate(GiftPrefab, GiftContainer.transform);

      // A gift reads "<sender> sent you <quantity> <item>", a request "<sender> asks for <item>".
      string sender = gift.Data.sender != null ? gift.Data.sender.name : string.Empty;
      row.GetComponentInChildren<TextMeshProUGUI>(true).text = gift.Type == GiftModel.GiftType.Object
        ? string.Format("{0} sent you {1} {2}", sender, gift.Data.quantity, gift.Data.item)
        : string.Format("{0} asks for {1}", sender, gift.Data.item);

      GiftModel rowGift = gift;
      row.GetComponentInChildren<Button>(true).onClick.AddListener(() => OnAcceptPressed(rowGift, row));
      _rows.Add(row);
    }

    EmptyContainer.SetActive(_rows.Count == 0);
  }

  protected override void InternalCloseDialog()
  {
    foreach (GameObject row in _rows)
    {
      MonoBehaviour.Destroy(row);
    }

    _rows.Clear();
  }

  /// <summary>
  /// A refused accept (offline, or no room for more of the item) leaves the row in place.
  /// </summary>
  private void OnAcceptPressed(GiftModel gift, GameObject row)
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    if (GiftingManager.Instance.AcceptGift(gift))
    {
      MonoBehaviour.Destroy(row);
      _rows.Remove(row);
      EmptyContainer.SetActive(_rows.Count == 0);
    }
  }

  public void OnSendLivesPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    UIDialogManager.ShowDialog("FriendsDialog", FriendsDialog.DialogType.Send);
  }

  public void OnRequestLivesPressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    UIDialogManager.ShowDialog("FriendsDialog", FriendsDialog.DialogType.Request);
  }

  public void OnClosePressed()
  {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
    UIDialogManager.CloseDialog(DialogKey);
  }
}
