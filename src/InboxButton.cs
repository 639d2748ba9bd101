/*
 * Switches between empty and full inbox icons according to the sum of GiftingManager's gift and
 * request counts. Init wires the click callback, draws the current total and subscribes to change
 * events on both counts; OnDestroy unsubscribes if the manager still exists.
 */
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InboxButton : MonoBehaviour
{
  public GameObject InboxEmpty;
  public GameObject InboxFull;
  public TextMeshProUGUI GiftCountText;

  private Button _button;

  public void OnDestroy()
  {
    if (GiftingManager.Instance)
    {
      GiftingManager.Instance.GiftCount.ChangedEvent    -= OnUpdateGiftCount;
      GiftingManager.Instance.RequestCount.ChangedEvent -= OnUpdateGiftCount;
    }
  }

  public void Init(UnityEngine.Events.UnityAction clickCallback)
  {
    if (_button == null)
    {
      // The first Button found among the children is cached and reused on later calls.
      _button = GetComponentInChildren<Button>();
    }

    if (_button != null)
    {
      _button.onClick.AddListener(clickCallback);
    }

    if (GiftingManager.Instance != null)
    {
      // Example: two gifts and one request give 3, so the full icon shows with the text 3. A total
      // of 0 shows the empty icon and leaves the text unchanged.
      SetNumGifts(GiftingManager.Instance.GiftCount + GiftingManager.Instance.RequestCount);

      GiftingManager.Instance.GiftCount.ChangedEvent    += OnUpdateGiftCount;
      GiftingManager.Instance.RequestCount.ChangedEvent += OnUpdateGiftCount;
    }
  }

  public void OnUpdateGiftCount(int curGifts, int prevGifts)
  {
    // Both arguments are ignored and the total is read again from both counts, because each event
    // belongs to only one of them.
    SetNumGifts(GiftingManager.Instance.GiftCount + GiftingManager.Instance.RequestCount);
  }

  private void SetNumGifts(int numGifts)
  {
    bool hasGifts = numGifts > 0;

    InboxEmpty.SetActive(!hasGifts);
    InboxFull.SetActive(hasGifts);

    if (hasGifts && GiftCountText != null)
    {
      GiftCountText.text = numGifts.ToString();
    }
  }
}
