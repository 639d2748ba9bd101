/// <summary>
/// Why a store purchase failed, as the store bridges report it (MitosisStoreEnumFactory maps the
/// Unity IAP reasons onto it).
/// </summary>
public enum MitosisIAPPurchaseFailureReason
{
    PurchasingUnavailable,
    ExistingPurchasePending,
    ProductUnavailable,
    SignatureInvalid,
    UserCancelled,
    PaymentDeclined,
    DuplicateTransaction,
    Unknown
}
