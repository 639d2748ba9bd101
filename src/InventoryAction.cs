/*
 * Adds or removes a quantity of one inventory item on the player model, then completes. A
 * non-negative quantity is added, and a negative one is removed by its magnitude; for example, -3
 * calls DecreaseAmount(3).
 */
using UnityEngine;
using Mitosis;
using System;

[System.Serializable]
public class InventoryAction : BaseAction
{
    /// <summary>
    /// Fetched by the field initializer, so the player model is read when the action is
    /// constructed.
    /// </summary>
    [SerializeField]
    MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();

    [SerializeField]
    int quantity;

    [SerializeField]
    String InventoryItemString;

    public InventoryAction(Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceInventoryActionModel data)
    {
        _data = data;

        quantity = data.getQuantity();

        // The item is converted to a string and used as the inventory key.
        InventoryItemString = data.getInventoryItem().ToString();
    }

    public override void Internal_PlayAction()
    {
        if (quantity >= 0)
        {
            // Zero takes this branch and adds 0.
            player.InventoryData[InventoryItemString].IncreaseAmount(System.Convert.ToUInt64(quantity));
            Debug.Log("InventoryData[" + InventoryItemString + "].IncreaseAmount(" + quantity.ToString() + ")");
        }

        else if ((quantity < 0))
        {
            player.InventoryData[InventoryItemString].DecreaseAmount(System.Convert.ToUInt64(-quantity));
            Debug.Log("InventoryData[" + InventoryItemString + "].DecreaseAmount(" + quantity.ToString() + ")");
        }

        else
        {
            player.InventoryData[InventoryItemString].DecreaseAmount( 0 );
            Debug.Log("Watch out! Only enter integers. " + InventoryItemString + " changed by 0.");
        }

        OnActionComplete();
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
