/*
 * Store tile that fills its texts, icon and images from a layout's product and any active sale,
 * and sends buy clicks to StoreManager. Populate must run first: it sets Layout, Product and Sale
 * and caches the button's up sprite, which sale art may replace. Every frame, Update checks the
 * layout's disable criteria against the player's inventory. It swaps the button between the cached
 * up sprite and the pressed sprite. _onBuyClicked runs the same check and either requests the
 * purchase or shows an error dialog.
 */
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreProductView : MonoBehaviour
{
	public TextMeshProUGUI PreSaleCost;
	public TextMeshProUGUI SaleCost;
	public TextMeshProUGUI SaleFlagText;
	public TextMeshProUGUI Cost;
	public TextMeshProUGUI Purchase;
	public TextMeshProUGUI PreSalePayout;
	public TextMeshProUGUI SalePayout;
	public Image SalePayoutStrikethroughImage;

	public Image Icon;
	public Image FlagImg;
	public Button ProductButton;
	public Image ButtonFrame;
	public Image BackingImage;
	public Image SaleStrikethroughImage;

	/// <summary>
	/// Only used to supply the purchase reference name; when it is null, purchases use an empty
	/// string.
	/// </summary>
	private StoreContextModel context;

    private Sprite regularButtonSpriteCached;

	public StoreProductLayoutModel Layout { get; private set; }

	public StoreProductModel Product { get; private set; }

	public SaleProductEntryModel Sale { get; private set; }

	public void Populate(StoreProductLayoutModel layout, StoreContextModel argContext)
	{

		context = argContext;
		Layout = layout;
		Product = StoreManager.Products[Layout.ProductId];
		Purchase.SetText(Product.DisplayName);
		Cost.SetText(Product.GetBaseCostString());
		Icon.sprite = StoreManager.GetProductIcon(layout);
        // Cached before any sale art is applied; sale button-up art replaces it, so Update restores
        // the tile's current up sprite when the tile becomes enabled again.
        regularButtonSpriteCached = ProductButton.targetGraphic.GetComponent<Image>().sprite;
		// overlay
		if (!string.IsNullOrEmpty(layout.OverlayPrefabName))
		{
			// The overlay is created as a child of this tile. Its position and scale are reset
			// only when it has a CustomProductViewOverlay; a missing asset or component just means
			// no overlay.
			var overlayAsset = AssetManager.LoadAsset<GameObject>("store", layout.OverlayPrefabName);
			if (overlayAsset != null)
			{
				var overlayInstance = Instantiate(overlayAsset, transform);
				var overlayView = overlayInstance.GetComponent<CustomProductViewOverlay>();
				if (overlayView != null)
				{
					overlayView.Initialize(layout.OverlayData);
					overlayView.transform.localPosition = Vector3.zero;
					overlayView.transform.localScale = Vector3.one;
				}
			}
		}
		//Set up sales container

		Sale = StoreManager.SalesContainer.GetSaleDataForProduct(Product);
		if (Sale != null)
		{
			// The sale bundle is loaded before the setup helpers below check for and load sale art
			// from it.
			AssetManager.LoadBundle(Sale.BundleIdSaleAssetBundle);

			// SALE COST
			var hasCostReducingSale = Sale.PercentDiscount > 0 ||
				!string.IsNullOrEmpty(Sale.ReplacementProductId);

			// A sale lowers the cost when it has a percent discount or a replacement product. The
			// sale price is then shown with the base price struck through, and the regular Cost
			// label is hidden.
			if (hasCostReducingSale == true)
			{
				if (SaleCost != null)
				{
					SaleCost.SetText(Sale.GetSaleDisplayCost(Product, false));
				}
				if (PreSaleCost != null)
				{
					PreSaleCost.SetText(Product.GetBaseCostString());
				}
				SafeSetActive(new MonoBehaviour[] { SaleCost, SaleStrikethroughImage, PreSaleCost }, true);
				SafeSetActive(Cost, false);
			}
			else
			{
				SafeSetActive(new MonoBehaviour[] { SaleCost, SaleStrikethroughImage, PreSaleCost }, false);
			}

			// Payout increase amount
			if (Sale.PayoutIncreasePercent > 0.0f && Product.Items.Length > 0)
			{
				// Assumes the running store manager is a MiderelStoreManager; with any other type mgr
				// is null and the SalePayout line throws.
				var mgr = StoreManager.Instance as MiderelStoreManager;
				// Only the first item's amount is shown, both before and after the payout
				// increase.
				if (PreSalePayout != null)
					PreSalePayout.SetText(Product.Items[0].Amount.ToString());
				if (SalePayout != null)
					SalePayout.SetText(mgr.GetPayoutAmountIncludingSale(Product.Items[0], Product).ToString());

				// The Purchase label is hidden so the before/after payout pair takes its place.
				SafeSetActive(Purchase, false);
				SafeSetActive(new MonoBehaviour[] { PreSalePayout, SalePayout, SalePayoutStrikethroughImage }, true);
			}
			else
			{
				SafeSetActive(new MonoBehaviour[] { PreSalePayout, SalePayout, SalePayoutStrikethroughImage }, false);
			}

			// FLAGTEXT //
			// FALLBACK: if no flag text specified for this sale, the primary state modifier is what should be displayed

			if (SaleFlagText != null)
			{
				if (!string.IsNullOrEmpty(Sale.FlagText))
				{
					SaleFlagText.SetText(Sale.FlagText);
				}
				else
				{
					// Without flag text, the flag shows whichever of the discount and the payout
					// increase is larger. With a cost of 200 and a final cost of 150, the discount
					// is 50/200 = 0.25. A PayoutIncreasePercent of 0.5 beats it and shows
					// "50%\nMore"; otherwise the flag shows "25%\nOFF!". With a base cost of 0 the
					// float division gives NaN instead of throwing.
					int baseCost = Product.Cost;
					int discountedCost = (int)StoreManager.Instance.GetFinalCostIncludingSale(Product);
					int costDifference = baseCost - discountedCost;
					float percentDiscount = ((float)costDifference/(float)baseCost);

					float highestValuePercent = percentDiscount;
					string modifier = "OFF!";

					if (Sale.PayoutIncreasePercent > percentDiscount)
					{
						highestValuePercent = Sale.PayoutIncreasePercent;
						modifier = "More";
					}
					SaleFlagText.SetText((highestValuePercent * 100).ToString("N0") + "%\n" + modifier);
				}
			}

			// Each helper looks for its asset in the sale bundle. A missing flag or frame asset
			// hides that element, while a missing button or backing asset leaves the current art
			// in place.
			SetupSaleFlagImage(Sale);
			SetupSaleButtonImage(Sale);
			SetupSaleBackingImage(Sale);
			SetupButtonFrameImage(Sale);
		}
		else
		{
			// Without a sale, every sale-only element is hidden; the Purchase and Cost texts set
			// earlier stay visible.
			SafeSetActive(new MonoBehaviour[] { SaleCost, SaleFlagText, FlagImg, ButtonFrame, PreSaleCost, SaleStrikethroughImage, PreSalePayout, SalePayout, SalePayoutStrikethroughImage }, false);

			// setup backing image for HIGHLIGHTED stuff.
			if (layout.Highlighted)
			{
				// Highlighted backing is applied only to tiles without a sale; sale tiles take
				// their backing from the sale bundle instead.
				var backingSprite = AssetManager.LoadAsset<Sprite>("store", "highlighted_backing");
				if (BackingImage != null)
				{
					BackingImage.sprite = backingSprite;
				}
			}
		}
	}

    /// <summary>
    /// Runs every frame, so the button look follows inventory changes without calling Populate
    /// again. It needs Layout, so it depends on Populate having run.
    /// </summary>
    void Update()
    {
        if (GetDisableCriteriaForItem(Layout) != null)
        {
            SetButtonVisualToEnabledState(false);
        }
        else
        {
            SetButtonVisualToEnabledState(true);
        }
    }

    /// <summary>
    /// The disabled look reuses the button's pressed sprite as a static image, and the enabled look
    /// restores the cached up sprite.
    /// </summary>
    void SetButtonVisualToEnabledState(bool isEnabled)
    {
        var buttonImage = ProductButton.targetGraphic.GetComponent<Image>();
        if (isEnabled == false)
        {
            var spriteToUse = ProductButton.spriteState.pressedSprite;
            buttonImage.sprite = spriteToUse;
        }
        else
        {
            buttonImage.sprite = regularButtonSpriteCached;
        }
    }

    /// <summary>
    /// A criteria entry matches when the player owns more than zero of any item it lists, and
    /// Crystals entries never count. The break exits only the inner loop, so the last matching
    /// entry in list order is returned. It returns null when nothing matches or the list is empty.
    /// </summary>
    ProductDisableCriteriaData GetDisableCriteriaForItem(StoreProductLayoutModel layout)
    {
        ProductDisableCriteriaData foundData = null;
        for (int i = 0; i < layout.DisableCriteriaList.Count; i++)
        {
            var disableCriteria = layout.DisableCriteriaList[i];
            for (int j = 0; j < disableCriteria.ItemsToOwnToMeetDisableCriteria.Count; j++)
            {
                var itemName = disableCriteria.ItemsToOwnToMeetDisableCriteria[j];
                var invType = MiderelInventoryConstants.KeyFromString(itemName);
                if (invType != MiderelInventoryConstants.InventoryItemType.Crystals &&
                    PlayerDataManager.BasePlayerModel.TotalAmount(invType.ToString()) > 0)
                {
                    foundData = disableCriteria;
                    break;
                }
            }
        }
        return foundData;
    }

	/// <summary>
	/// Null entries are skipped, so unassigned optional fields on the tile are ignored.
	/// </summary>
	private void SafeSetActive(MonoBehaviour[] behaviours, bool flag)
	{
		for (int i = 0; i < behaviours.Length; i++)
		{
			SafeSetActive(behaviours[i], flag);
		}
	}

	private void SafeSetActive(MonoBehaviour behaviour, bool flag)
	{
		if (behaviour != null)
		{
			behaviour.gameObject.SetActive(flag);
		}
	}

	void SetupSaleFlagImage(SaleProductEntryModel argSaleModel)
	{
		// The flag asset id is AssetIdSaleFlag followed by Layout.Size as a string, so each tile
		// size needs its own flag art. If FlagImg is unassigned, nothing changes.
		if (AssetManager.DoesBundleContainAsset(argSaleModel.BundleIdSaleAssetBundle, (argSaleModel.AssetIdSaleFlag + Layout.Size.ToString())))
		{
			if (FlagImg != null)
			{
				var sale_Sprite = AssetManager.LoadAsset<Sprite>(argSaleModel.BundleIdSaleAssetBundle, (argSaleModel.AssetIdSaleFlag + Layout.Size.ToString()));
				FlagImg.sprite = sale_Sprite;
				FlagImg.gameObject.SetActive(true);
			}
		}
		else
		{
			SafeSetActive(FlagImg, false);
		}
	}

	void SetupSaleButtonImage(SaleProductEntryModel argSaleModel)
	{
		// Both the up and down sprites must exist; otherwise the button keeps its current sprites.
		if (AssetManager.DoesBundleContainAsset(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonUp) &&
			AssetManager.DoesBundleContainAsset(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonDown))
		{
			var buttonUpSprite = AssetManager.LoadAsset<Sprite>(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonUp);
			var buttonDownSprite = AssetManager.LoadAsset<Sprite>(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonDown);

			if (ProductButton != null)
			{
				ProductButton.image.sprite = buttonUpSprite;
				// Updating the cache keeps Update from putting the pre-sale sprite back on the
				// next frame.
				regularButtonSpriteCached = buttonUpSprite;
				var spriteState = ProductButton.spriteState;
				spriteState.pressedSprite = buttonDownSprite;
				ProductButton.spriteState = spriteState;
			}
		}
	}

	private void SetupPayoutIncreaseImages()
	{
	}

	private void SetupSaleBackingImage(SaleProductEntryModel argSaleModel)
	{
		if (AssetManager.DoesBundleContainAsset(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleBaking))
		{
			var bakingSprite = AssetManager.LoadAsset<Sprite>(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleBaking);
			if (BackingImage != null)
			{
				BackingImage.sprite = bakingSprite;
			}
		}
	}

	private void SetupButtonFrameImage(SaleProductEntryModel argSaleModel)
	{
		if (AssetManager.DoesBundleContainAsset(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonFrame))
		{
			var frameSprite = AssetManager.LoadAsset<Sprite>(argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonFrame);
			if (ButtonFrame != null)
			{
				ButtonFrame.sprite = frameSprite;
				ButtonFrame.gameObject.SetActive(true);
			}
		}
		else
		{
			SafeSetActive(ButtonFrame, false);
		}
	}

	/// <summary>
	/// The click sound plays even when the product is disabled.
	/// </summary>
	public void _onBuyClicked()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        var disableCriteria = GetDisableCriteriaForItem(Layout);
        if (disableCriteria == null)
        {
    		var refToUseForPurchase = string.Empty;
    		if (context != null)
    		{
    			refToUseForPurchase = context.ContextName;
    		}
    		StoreManager.RequestPurchase(Layout.ProductId, refToUseForPurchase, false);
        }
        else
        {
            // A criteria entry without its own dialog falls back to the generic purchase error
            // dialog, which receives the ownership-failure result.
            if (string.IsNullOrEmpty(disableCriteria.DialogOverrideForDisabledState))
            {
                UIDialogManager.ShowDialog("PurchaseErrorDialog", new object[] 
                { 
                    MiderelStoreManager
                    .StorePurchasedFinalizedResult
                    .FAIL_PRODUCT_DISABLED_BY_ITEM_OWNERSHIP
                });
            }
            else
            {
                UIDialogManager.ShowDialog(disableCriteria.DialogOverrideForDisabledState);
            }
        }
	}
}
