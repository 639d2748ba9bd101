/*
 * Fills the sale banner with the biggest discount percent found among the listed sales that are
 * active on server time, falling back to the 10% set in Construct. For each product in a sale it
 * takes the larger of the price cut and the payout increase, and also any number in the flag text.
 */
using System.Text.RegularExpressions;
using Mitosis;
using TMPro;
using UnityEngine;

public class SaleDialog : OverlayUIDialog
{
	public TextMeshProUGUI PercentText;

	public TextMeshProUGUI TitleText;

	public TextMeshProUGUI BodyText;

	public string[] saleIdsToCheckForDisplay;

	public string storeContextToOpen;

	public override void Construct()
	{
		if (PercentText != null)
		{
			PercentText.text = "10%";
		}
	}

	protected override void InternalShowDialog()
	{
		for (int i = 0; i < saleIdsToCheckForDisplay.Length; i++)
		{
			// Reset for each sale id, so the last id with a positive value sets the text, not the
			// largest across all ids.
			float bestPercent = 0f;
			string key = saleIdsToCheckForDisplay[i];
			if (StoreManager.SalesContainer.Sales.ContainsKey(key))
			{
				SaleModel saleModel = StoreManager.SalesContainer.Sales[key];
				if (saleModel.IsActiveBasedOnServerTime())
				{
					foreach (SaleProductEntryModel saleEntry in saleModel.ProductsOnSale.Values)
					{
						if (!StoreManager.Products.ContainsKey(saleEntry.TargetProductId))
						{
							continue;
						}
						StoreProductModel storeProductModel = StoreManager.Products[saleEntry.TargetProductId];
						int cost = storeProductModel.Cost;
						int finalCost = (int)BaseManager<StoreManager>.Instance.GetFinalCostIncludingSale(storeProductModel);
						int discountAmount = cost - finalCost;
						// A cost of 500 with a final cost of 400 gives 100/500 = 0.2, or 20. A
						// PayoutIncreasePercent of 0.5 would win and give 50.
						float discountFraction = (float)discountAmount / (float)cost;
						discountFraction = Mathf.Max(discountFraction, saleEntry.PayoutIncreasePercent);
						float discountPercent = discountFraction * 100f;
						if (discountPercent > bestPercent)
						{
							bestPercent = discountPercent;
						}
						if (!string.IsNullOrEmpty(saleEntry.FlagText))
						{
							// The first run of digits in the flag text is read as a percent, so a
							// flag containing 60 beats a 50 computed above.
							Regex regex = new Regex("[0-9]+");
							Match match = regex.Match(saleEntry.FlagText);
							if (match.Success)
							{
								string flagDigits = match.Value;
								float flagPercent = -1f;
								if (float.TryParse(flagDigits, out flagPercent) && flagPercent > bestPercent)
								{
									bestPercent = flagPercent;
								}
							}
						}
					}
				}
			}
			if (bestPercent > 0f)
			{
				// N0 rounds to a whole number, so 33.3 shows as 33%.
				PercentText.text = bestPercent.ToString("N0") + "%";
			}
		}
	}

	protected override void InternalCloseDialog()
	{
	}

	public void OnCloseClicked()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog(DialogKey);
	}

	public void OnStoreClicked()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		UIDialogManager.CloseDialog(DialogKey);
		StoreManager.Show(storeContextToOpen, "flash_sale_dialog");
	}
}
