/*
 * Carries the item type and quantity for an inventory action, kept private behind get and set
 * methods. New or converted actions start at zero of the Misc type, while the copy constructor
 * takes both values from the source.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaSceneSequenceInventoryActionModel : DecoratorMetaSceneSequenceBaseActionModel
    {
        /// <summary>
        /// Private but marked SerializeField so Unity still serializes it, and JsonProperty so
        /// Json.NET fills it from the sequence data.
        /// </summary>
        [SerializeField, JsonProperty]
        int Quantity;

        /// <summary>
        /// Same serialization setup as Quantity: the field is private, yet both Unity and Json.NET
        /// fill it.
        /// </summary>
        [SerializeField, JsonProperty]
        MiderelInventoryConstants.InventoryItemType InventoryItem;

        public DecoratorMetaSceneSequenceInventoryActionModel()
        {
            ActionType = ActionTypes.Inventory;
            Quantity = 0;
            InventoryItem=MiderelInventoryConstants.InventoryItemType.Misc;

        }

        /// <summary>
        /// Converting a base action keeps its shared fields but resets the item data.
        /// </summary>
        public DecoratorMetaSceneSequenceInventoryActionModel(DecoratorMetaSceneSequenceBaseActionModel root) : base(root)
        {
            ActionType = ActionTypes.Inventory;
            Quantity = 0;
            InventoryItem = MiderelInventoryConstants.InventoryItemType.Misc;
        }

        public DecoratorMetaSceneSequenceInventoryActionModel(DecoratorMetaSceneSequenceInventoryActionModel root) : base(root)
        {
            ActionType = root.ActionType;
            Quantity = root.Quantity;
            InventoryItem = root.InventoryItem;
        }

        /// <summary>
        /// No range check is done, so any int, including zero or a negative number, is stored as
        /// given.
        /// </summary>
        public int getQuantity() { return Quantity; }
        public void setQuantity(int x) { Quantity = x; }

        public MiderelInventoryConstants.InventoryItemType getInventoryItem() { return InventoryItem; }
        public void setInventoryItem(MiderelInventoryConstants.InventoryItemType x) { InventoryItem = x; }

    }
}
