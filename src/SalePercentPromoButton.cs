using Mitosis;
using UnityEngine;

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
		base.gameObject.SetActive(value: true);
		_saleProduct = StoreManager.SalesContainer.GetSaleDataForProduct(_bundleProduct);
		// With no active sale for the product (or no server time yet) the flag text stays as it is.
		if (_saleProduct != null)
		{
			campaignTimerText.text = _saleProduct.FlagText;
		}
		Update();
	}

	private void Update()
	{
		// Checked every frame so the button's content hides as soon as a payout would go over its
		// cap and shows again once it is back under. The object itself stays active, so this keeps
		// running.
		bool canPurchase = CanPurchase();
		foreach (Transform child in base.transform)
		{
			child.gameObject.SetActive(canPurchase);
		}
	}

	private bool CanPurchase()
	{
		MiderelPlayerModel concretePlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		MiderelStoreManager miderelStoreManager = BaseManager<StoreManager>.Instance as MiderelStoreManager;
		return !miderelStoreManager.IsInventoryMaxedForAnyPayouts(concretePlayerModel, _bundleProduct);
	}
}
