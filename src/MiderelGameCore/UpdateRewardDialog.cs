/*
 * Dialog that offers a coin payout passed in through Construct and pays it from either of its two
 * buttons. Button listeners are added on show and removed on close, so each showing holds one
 * listener per button.
 */
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiderelGameCore
{
    public class UpdateRewardDialog : OverlayUIDialog
    {
        public Button ClaimCoinsButton;
        public Button CloseButton;
        public TextMeshProUGUI CoinText;

        private ulong _coinPayout = 0;

        public override void Construct(params object[] data)
        {
            // data[0] must convert to an unsigned 64-bit integer; the label shows it followed by "
            // Coins".
            _coinPayout = System.Convert.ToUInt64(data[0]);
            CoinText.text = _coinPayout.ToString() +  " Coins";
        }

        protected override void InternalShowDialog()
        {
            if(ClaimCoinsButton)
            {
                ClaimCoinsButton.onClick.AddListener(OnButtonPressed);
            }

            if(CloseButton)
            {
                CloseButton.onClick.AddListener(OnButtonPressed);
            }
        }

        protected override void InternalCloseDialog()
        {
            if (ClaimCoinsButton)
            {
                ClaimCoinsButton.onClick.RemoveListener(OnButtonPressed);
            }

            if (CloseButton)
            {
                CloseButton.onClick.RemoveListener(OnButtonPressed);
            }
        }

        /// <summary>
        /// Both the claim and the close button pay out. The player's OnUpdateCoinReward is set to
        /// zero, the payout is added to coins, and the data is saved before the dialog closes.
        /// </summary>
        private void OnButtonPressed()
        {
            // always set the reward to zero to prevent double things
            var pdm = Mitosis.BaseManager<Mitosis.PlayerDataManager>.Instance;
            MiderelPlayerModel player = pdm.GetConcretePlayerModelInstance<MiderelPlayerModel>();

            player.OnUpdateCoinReward = 0;
            player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Coins, _coinPayout);
            pdm.SaveData(true);

            // close it, ya jeeeeerke
            UIDialogManager.CloseDialog(DialogKey);
        }
    }
}
