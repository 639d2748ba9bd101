using UnityEngine;
using Mitosis;

public class HasInventoryItemCondition : MonoBehaviour
{
	public string InventoryIdKey = string.Empty;

	// Checks to see if the player has the item.
	// - Condition fails when player doesn't have any of the item
	public bool ConditionHasInventoryItem()
	{
		bool hasItem = false;

		// If cached player model and data exist
		if(PlayerDataManager.BasePlayerModel != null && PlayerDataManager.BasePlayerModel.InventoryData.ContainsKey(InventoryIdKey))
		{
			// We will turn disable the condition if the value of the item is 0. This is used for fake inventory items we have for UI purpose only.
			hasItem = PlayerDataManager.BasePlayerModel.InventoryData[InventoryIdKey].TotalAmount() != 0;
		}

		return hasItem;
	}
}
