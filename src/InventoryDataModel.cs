/*
 * Tracks a consumable quantity held as separate free and paid balances, plus running totals of how
 * much of each has been spent. IncreaseAmount caps free grants against the combined balance, while
 * IncreasePaidAmount is not capped. DecreaseAmount spends paid units before free ones and moves
 * each spent unit into the matching used counter. The cap and _type are excluded from JSON, so a
 * deserialized instance keeps their field defaults.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class InventoryDataModel
{
    public const int INVENTORY_TYPE_MISC_DEFAULT = 0;

    public ulong _amount;
    public ulong _amountPaid;
    public ulong _amountUsed;
    public ulong _paidAmountUsed;

    [JsonIgnore]
    public int _type;

    [JsonIgnore]
    public ulong _maxCounterAmount = long.MaxValue;

    public InventoryDataModel() { }

    public InventoryDataModel(ulong argMaxCounterAmount)
    {
        _maxCounterAmount = argMaxCounterAmount;
    }

    public ulong Amount()
    {
        return _amount;
    }

    public ulong PaidAmount()
    {
        return _amountPaid;
    }

    public ulong TotalAmount()
    {
        return Amount() + PaidAmount();
    }

    public ulong UsedAmount()
    {
        return _amountUsed;
    }

    public ulong UsedPaidAmount()
    {
        return _paidAmountUsed;
    }

    public ulong TotalUsedAmount()
    {
        return UsedAmount() + UsedPaidAmount();
    }

    public void IncreaseAmount(ulong amount)
    {
        // Room is the gap between the cap and the combined balance, clamped to zero so the
        // unsigned subtraction cannot wrap; e.g. cap 10, free 4, paid 3: a grant of 5 adds only 3.
        ulong room = _maxCounterAmount > TotalAmount() ? _maxCounterAmount - TotalAmount() : 0;
        _amount += Math.Min(amount, room);
    }

    public void IncreasePaidAmount(ulong amount)
    {
        _amountPaid += amount;
    }

    public bool IsAtMaxAmount()
    {
        return TotalAmount() >= _maxCounterAmount;
    }

    public void DecreaseAmount(ulong amount)
    {
        // A shortfall is only logged; the steps below still run and drain both balances to zero.
        if(TotalAmount() < amount)
        {
            Debug.Log(string.Format("Attempting to decrement from {0} without sufficient amount.", _type));
        }

        ulong tempAmount = amount;
        // Paid units go first; e.g. paid 3, free 5, decrease 6 spends all 3 paid, leaving 3 to
        // take from the free balance, which ends at 2.
        if (PaidAmount() > 0)
        {
            if (PaidAmount() >= tempAmount)
            {
                SubtractPaidAmount(tempAmount);
                AddUsedPaidAmount(tempAmount);
                tempAmount = 0;
            }
            else
            {
                ulong paid = _amountPaid;
                SubtractPaidAmount(paid);
                AddUsedPaidAmount(paid);
                tempAmount -= paid;
            }
        }

        if (Amount() > 0)
        {
            if (Amount() >= tempAmount)
            {
                AddUsedAmount(tempAmount);
                SubtractAmount(tempAmount);
            }
            else
            {
                AddUsedAmount(Amount());
                SubtractAmount(Amount());
            }
        }
    }
    #region helper
    void SubtractAmount(ulong amount)
    {
        _amount -= amount;
    }

    void SubtractPaidAmount(ulong amount)
    {
        _amountPaid -= amount;
    }

    void AddUsedAmount(ulong amount)
    {
        _amountUsed += amount;
    }

    void AddUsedPaidAmount(ulong amount)
    {
        _paidAmountUsed += amount;
    }

    #endregion
}
