/// <summary>
/// Why the store failed to initialize, as the store bridges report it.
/// </summary>
public enum MitosisIAPStoreInitFailureReason
{
    PurchasingUnavailable,
    NoProductsAvailable,
    AppNotKnown,
    Unkown
}
