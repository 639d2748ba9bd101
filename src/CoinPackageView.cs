/*
 * Displays a coin package's amount and dollar price, and on a button click requests a purchase of
 * its package ID with the "coins" argument.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mitosis;

public class CoinPackageView : MonoBehaviour
{
    public TextMeshProUGUI _coinText;
    public TextMeshProUGUI _priceText;
    public Image _image;
    public Button _packageButton;
    string _packageID = string.Empty;

    public void Setup(int coin, float price, string packageID)
    {
        _coinText.SetText(coin.ToString());
        // 1.99f shows as "$1.99" but 2f shows as "$2", because float.ToString drops trailing
        // zeros.
        _priceText.SetText("$" + price.ToString());
        _packageID = packageID;
        _packageButton.onClick.AddListener(OnPackageClicked);
    }

    public void OnPackageClicked()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        StoreManager.RequestPurchase(_packageID, "coins", false);
    }
}
