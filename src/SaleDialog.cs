using System.Text.RegularExpressions;
using Mitosis;
using TMPro;
using UnityEngine;

/// <summary>
/// Sale popup whose headline shows the largest discount found across the listed sales.
/// </summary>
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
			// Default headline used when no listed sale yields a percent above zero.
			PercentText.text = "10%";
		}
	}

	protected override void InternalShowDialog()
	{
		for (int i = 0; i < saleIdsToCheckForDisplay.Length; i++)
		{
			// The best percent restarts at zero for each sale id, and each id that finds one
			// overwrites the text, so the last qualifying id wins, not the largest overall.
			float num = 0f;
			string key = saleIdsToCheckForDisplay[i];
			if (StoreManager.SalesContainer.Sales.ContainsKey(key))
			{
				SaleModel saleModel = StoreManager.SalesContainer.Sales[key];
				if (saleModel.IsActiveBasedOnServerTime())
				{
					foreach (SaleProductEntryModel value in saleModel.ProductsOnSale.Values)
					{
						if (!StoreManager.Products.ContainsKey(value.TargetProductId))
						{
							continue;
						}
						StoreProductModel storeProductModel = StoreManager.Products[value.TargetProductId];
						int cost = storeProductModel.Cost;
						int num2 = (int)BaseManager<StoreManager>.Instance.GetFinalCostIncludingSale(storeProductModel);
						int num3 = cost - num2;
						// Fractional discount; cost 100 and final 80 give 0.2. A cost of zero
						// divides by zero.
						float num4 = (float)num3 / (float)cost;
						// A payout bonus counts as a discount when it is larger.
						num4 = Mathf.Max(num4, value.PayoutIncreasePercent);
						float num5 = num4 * 100f;
						if (num5 > num)
						{
							num = num5;
						}
						if (!string.IsNullOrEmpty(value.FlagText))
						{
							// Takes the first digit run in the flag text, so "SAVE 40% NOW" offers
							// 40 as a candidate.
							Regex regex = new Regex("[0-9]+");
							Match match = regex.Match(value.FlagText);
							if (match.Success)
							{
								string value2 = match.Value;
								float result = -1f;
								if (float.TryParse(value2, out result) && result > num)
								{
									num = result;
								}
							}
						}
					}
				}
			}
			if (num > 0f)
			{
				PercentText.text = num.ToString("N0") + "%";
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
