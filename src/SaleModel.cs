/*
 * A single sale with a start and end time, a priority, and per-product entries keyed by product
 * id.
 */
using System;
using System.Collections.Generic;
using Mitosis;

[Serializable]
public class SaleModel
{
	public string SaleId;
	public DateTime saleStartDate;
	public DateTime saleEndDate;
	public int salePrioriry;
	public Dictionary<string, SaleProductEntryModel> ProductsOnSale = new Dictionary<string, SaleProductEntryModel>();

	public SaleModel()
	{
	}

	/// <summary>
	/// Returns false whenever there is no server time estimate, so no sale is active before a
	/// session starts. The bounds are strict, so the exact start and end times are excluded.
	/// </summary>
	public bool IsActiveBasedOnServerTime()
	{
		bool result = false;

		if (NetworkManager.Instance != null && NetworkManager.Instance.ServerTimeEstimator != null && NetworkManager.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
		{
			DateTime currentTime = NetworkManager.Instance.ServerTimeEstimator.GetEstimatedServerTime();
			result = saleStartDate < currentTime && saleEndDate > currentTime;
		}

		return result;
	}
}
