/*
 * Maps inventory item types and match-3 goal types to sprites loaded through AssetManager. The
 * string overloads turn an item name into an InventoryItemType with KeyFromString and pass it to
 * the enum overload. The enum overload picks an asset name in a switch and loads it from the
 * "commondialogs" bundle, or from the "store" bundle for the store variants. Types without an icon
 * leave the name empty and return null, so callers must handle a missing sprite. Goal sprites
 * build their asset name from a fixed prefix plus the goal name.
 */
using Mitosis;
using UnityEngine;

public class CommonDialogUtils
{
	public static Sprite GetInventoryItemSprite(string itemName)
	{
		MiderelInventoryConstants.InventoryItemType inventoryType = MiderelInventoryConstants.KeyFromString(itemName);
		return GetInventoryItemSprite(inventoryType);
	}

	public static Sprite GetInventoryItemSprite(MiderelInventoryConstants.InventoryItemType itemType)
	{
		// An empty string means no icon for this type; the check after the switch skips loading in
		// that case.
		string assetToLoad = string.Empty;

		switch (itemType)
		{
			case MiderelInventoryConstants.InventoryItemType.Coins:
				assetToLoad = "Icon_Coin";
				break;
			case MiderelInventoryConstants.InventoryItemType.Lives:
				assetToLoad = "Icon_Heart";
				break;
			case MiderelInventoryConstants.InventoryItemType.Radial_Boost:
				assetToLoad = "Icon_Radials";
				break;
			case MiderelInventoryConstants.InventoryItemType.Linear_Boost:
				assetToLoad = "Icon_Linears";
				break;
			case MiderelInventoryConstants.InventoryItemType.Rainbow_Boost:
				assetToLoad = "Icon_Rainbow";
				break;
			case MiderelInventoryConstants.InventoryItemType.Slingshot_Boost:
				assetToLoad = "Icon_Slingshot";
				break;
			case MiderelInventoryConstants.InventoryItemType.Shuffle_Boost:
				assetToLoad = "Icon_Shuffle";
				break;
			case MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost:
				assetToLoad = "Icon_InfiniteLives";
				break;
			// Misc, Crystals and any value without its own case assign no name, so the method
			// returns null for them instead of loading anything.
			case MiderelInventoryConstants.InventoryItemType.Misc:
			case MiderelInventoryConstants.InventoryItemType.Crystals:
			default:
				break;
		}

		// Loading happens only when a case set a name, so AssetManager is never asked for an empty
		// asset id.
		if (assetToLoad != string.Empty)
		{
			return AssetManager.LoadAsset<Sprite>("commondialogs", assetToLoad);
		}

		return null;
	}

	public static Sprite GetInventoryItemStoreSprite(string itemName)
	{
		MiderelInventoryConstants.InventoryItemType inventoryType = MiderelInventoryConstants.KeyFromString(itemName);
		return GetInventoryItemStoreSprite(inventoryType);
	}

	/// <summary>
	/// Same shape as GetInventoryItemSprite but with the store names and bundle; the names differ
	/// in form as well (for example "Store_Icon_Radial" here and "Icon_Radials" there). A new item
	/// type therefore needs a case in both switches.
	/// </summary>
	public static Sprite GetInventoryItemStoreSprite(MiderelInventoryConstants.InventoryItemType itemType)
	{
		string assetToLoad = string.Empty;

		switch (itemType)
		{
			case MiderelInventoryConstants.InventoryItemType.Coins:
				assetToLoad = "Store_Icon_Coin";
				break;
			case MiderelInventoryConstants.InventoryItemType.Lives:
				assetToLoad = "Store_Icon_Heart";
				break;
			case MiderelInventoryConstants.InventoryItemType.Radial_Boost:
				assetToLoad = "Store_Icon_Radial";
				break;
			case MiderelInventoryConstants.InventoryItemType.Linear_Boost:
				assetToLoad = "Store_Icon_Linear";
				break;
			case MiderelInventoryConstants.InventoryItemType.Rainbow_Boost:
				assetToLoad = "Store_Icon_Rainbow";
				break;
			case MiderelInventoryConstants.InventoryItemType.Slingshot_Boost:
				assetToLoad = "Store_Icon_Slingshot";
				break;
			case MiderelInventoryConstants.InventoryItemType.Shuffle_Boost:
				assetToLoad = "Store_Icon_Shuffle";
				break;
			case MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost:
				assetToLoad = "Store_Icon_InfiniteLives";
				break;
			case MiderelInventoryConstants.InventoryItemType.Misc:
			case MiderelInventoryConstants.InventoryItemType.Crystals:
			default:
				break;
		}

		if (assetToLoad != string.Empty)
		{
			return AssetManager.LoadAsset<Sprite>("store", assetToLoad);
		}

		return null;
	}

	/// <summary>
	/// Gem goals load "Gem" + goalName and relic goals load "Relic" + goalName, so a goalName of
	/// "Blue" with DropGems loads "GemBlue". Carpet ignores goalName, and any other goal type
	/// returns null.
	/// </summary>
	public static Sprite GetMatch3GoalSprite(Match3Constants.GoalType goalType, string goalName)
	{
		Sprite spriteToReturn = null;
		switch (goalType)
		{
			case Match3Constants.GoalType.CollectGems:
			case Match3Constants.GoalType.DropGems:
			case Match3Constants.GoalType.DestroyGems:
			{
				spriteToReturn = AssetManager.LoadAsset<Sprite>("match3", "Gem" + goalName);
				break;
			}
			case Match3Constants.GoalType.CollectRelics:
			{
				spriteToReturn = AssetManager.LoadAsset<Sprite>("match3", "Relic" + goalName);
				break;
			}
			case Match3Constants.GoalType.Carpet:
			{
				spriteToReturn = AssetManager.LoadAsset<Sprite>("match3", "DefaultCarpetIcon");
				break;
			}
		}

		return spriteToReturn;
	}
}
