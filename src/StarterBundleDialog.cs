/*
 * Offers the starter bundle for purchase and closes itself once that purchase succeeds. Construct
 * looks up the product and its sale data for the package view. The purchase listener is added on
 * show and removed on close.
 */
using MiderelGameCore;
using Mitosis;
using UnityEngine;

public class StarterBundleDialog : OverlayUIDialog
{
	public StarterBundlePackage PackageView;

	public string StarterPackageId = string.Empty;

	private StoreProductModel _bundleProduct;

	private SaleProductEntryModel _saleProduct;

	public override void Construct()
	{
		_bundleProduct = BaseManager<StoreManager>.Instance.GetProductFromId(StarterPackageId);
		_saleProduct = StoreManager.SalesContainer.GetSaleDataForProduct(_bundleProduct);
		PackageView.Init(_bundleProduct, _saleProduct);
	}

	protected override void InternalShowDialog()
	{
		MiderelStoreManager.OnAnyPurchaseFinalized += OnAnyPurchaseFinalized;
	}

	protected override void InternalCloseDialog()
	{
		PackageView.ClearItems();
		// Removed here because the event is static and would keep calling this dialog after it
		// closes.
		MiderelStoreManager.OnAnyPurchaseFinalized -= OnAnyPurchaseFinalized;
	}

	public void OnPurchaseButtonPressed()
	{
		StoreManager.RequestPurchase(_bundleProduct.ProductId, "starter_bundle_dialog", false);
	}

	public void OnClosePressed()
	{
		UIDialogManager.CloseDialog(DialogKey);
	}

	private void OnAnyPurchaseFinalized(StoreProductModel argProduct, MiderelStoreManager.StorePurchasedFinalizedResult argResult)
	{
		// Compares references, so only the product instance fetched in Construct matches.
		if (argResult == MiderelStoreManager.StorePurchasedFinalizedResult.SUCCESS && (object)argProduct == _bundleProduct)
		{
			UIDialogManager.CloseDialog(DialogKey);
		}
	}
}
