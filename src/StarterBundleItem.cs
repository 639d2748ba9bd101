/*
 * Shows an inventory item's store icon and amount in the starter bundle view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StarterBundleItem : MonoBehaviour
{
	public Image ItemIcon;

	public TextMeshProUGUI AmountText;

	private MiderelInventoryConstants.InventoryItemType _itemType;

	public void SetItem(MiderelInventoryConstants.InventoryItemType itemType)
	{
		_itemType = itemType;
		if (ItemIcon != null)
		{
			ItemIcon.sprite = CommonDialogUtils.GetInventoryItemStoreSprite(_itemType);
		}
	}

	public void SetAmount(int amount)
	{
		SetAmount((ulong)amount);
	}

	public void SetAmount(ulong amount)
	{
		if (AmountText != null)
		{
			// The format depends on the type stored by SetItem, so call SetItem first. An infinite
			// lives boost of 3 shows as 3h; other items show the plain number.
			if (_itemType == MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost)
			{
				AmountText.text = string.Format("{0}h", amount);
			}
			else
			{
				AmountText.text = amount.ToString();
			}
		}
	}
}
