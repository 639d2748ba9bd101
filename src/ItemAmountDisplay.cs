/*
 * Each frame, writes the total amount of the inventory entry named by inventoryIdToTrack into
 * AmountText, and leaves the text unchanged when the player model or the entry is missing.
 */
using UnityEngine;
using TMPro;
using Mitosis;

public class ItemAmountDisplay : MonoBehaviour
{
    public TextMeshProUGUI AmountText;

    public string inventoryIdToTrack = string.Empty;

    void Update()
    {
        if (this.gameObject.activeInHierarchy &&
            PlayerDataManager.BasePlayerModel != null &&
            PlayerDataManager.BasePlayerModel.InventoryData.ContainsKey(this.inventoryIdToTrack))
        {
            ulong amount = PlayerDataManager.BasePlayerModel.InventoryData[this.inventoryIdToTrack].TotalAmount();

            if(this.AmountText != null)
            {
                this.AmountText.text = amount.ToString();
            }
        }
    }
}
