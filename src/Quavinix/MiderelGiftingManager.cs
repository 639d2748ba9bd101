/*
 * Sets gifting rules for this game. Hearts can be accepted only up to the room left under the
 * lives cap. Object gifts add their quantity to the player's inventory. Requests are answered by
 * sending the requested item back to the sender.
 */
using Mitosis;
using UnityEngine;
using UnityEngine.UI;

namespace Quavinix
{
    public class MiderelGiftingManager : GiftingManager
    {
        public static string HEART_GIFT = "Hearts";
        protected override int GetGiftAcceptCount(string itemName)
        {
            // Any item other than hearts has no accept limit.
            int count = int.MaxValue;

            if (itemName == HEART_GIFT)
            {
                MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                ulong playerCurHearts = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives);

                // Room left under the cap: for example, a cap of 5 with 3 lives held gives 2.
                count = BasePlayerModel.NUM_MAX_LIVES - (int)playerCurHearts;
            }

            return count;
        }

        protected override void ProcessGiftAccept(GiftModel gift)
        {
            if (gift.Type == GiftModel.GiftType.Object)
            {
                MiderelPlayerModel playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                MiderelInventoryConstants.InventoryItemType item = MiderelInventoryConstants.KeyFromString(gift.Data.item);
                playerModel.IncreaseAmount(item, (ulong)gift.Data.quantity);
            }
            else if (gift.Type == GiftModel.GiftType.Request)
            {
                SendGift(gift.Data.item, gift.Data.sender.id);
            }
        }
    }
}
