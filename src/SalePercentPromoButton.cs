using Mitosis;

/// <summary>
/// Promo button for one store product, hidden whenever buying it would exceed an inventory cap.
/// </summary>
public class SalePercentPromoButton : CampaignPromoButton
{
	public string StoreProductKey;

	private StoreProductModel _bundleProduct;

	private SaleProductEntryModel _saleProduct;

	public override void Initialize(CampaignModel argCampaignModel)
	{
		base.Initialize(argCampaignModel);
		_bundleProduct = BaseManager<StoreManager>.Instance.GetProductFromId(StoreProductKey);
		if (CanPurchase())
		{
			base.gameObject.SetActive(value: true);
			_saleProduct = StoreManager.SalesContainer.GetSaleDataForProduct(_bundleProduct);
			// Reads the sale entry without a null check, so the product must be on sale whenever
			// it can be bought.
			campaignTimerText.text = _saleProduct.FlagText;
		}
		else
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void Update()
	{
		// Checked every frame so the button hides as soon as a payout would go over its cap.
		base.gameObject.SetActive(CanPurchase());
	}

	private bool CanPurchase()
	{
		MiderelPlayerModel concretePlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		MiderelStoreManager miderelStoreManager = BaseManager<StoreManager>.Instance as MiderelStoreManager;
		return !miderelStoreManager.IsInventoryMaxedForAnyPayouts(concretePlayerModel, _bundleProduct);
	}
}
