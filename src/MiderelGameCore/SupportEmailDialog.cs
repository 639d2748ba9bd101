/*
 * Support dialog that fills its title, body and button labels from Construct data, falls back to
 * built-in default text, and closes itself from either button.
 */
using TMPro;
using UnityEngine;

namespace MiderelGameCore
{
    public class SupportEmailDialog : OverlayUIDialog
    {
        // Visual References
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI BodyText;
        public TextMeshProUGUI ButtonText;

        private string DefaultTitleText = "Support";
        private string DefaultBodyText = "Having issues?  Send an email describing your problem to: \n support @gamestudio.example";
        private string DefaultButtonText = "OKAY";

        /// <summary>
        /// A null data array leaves the labels as they are. Otherwise data needs at least three
        /// entries, in the order title, body, button, and a null entry takes its default. Each
        /// label is optional and is skipped when unassigned.
        /// </summary>
        public override void Construct(params object[] data)
        {
            if (null != data)
            {
                string titleText = data[0] == null ? DefaultTitleText : System.Convert.ToString(data[0]);
                string bodyText = data[1] == null ? DefaultBodyText : System.Convert.ToString(data[1]);
                string buttonText = data[2] == null ? DefaultButtonText : System.Convert.ToString(data[2]);

                if (TitleText != null)
                {
                    TitleText.text = titleText;
                }
                if (BodyText != null)
                {
                    BodyText.text = bodyText;
                }
                if (ButtonText != null)
                {
                    ButtonText.text = buttonText;
                }
            }
        }

        protected override void InternalShowDialog()
        {
            base.InternalShowDialog();
        }

        /// <summary>
        /// The close and OK buttons do the same thing: they close this dialog by its key.
        /// </summary>
        public void OnClosePressed()
        {
            UIDialogManager.CloseDialog(DialogKey);
        }

        public void OnOkPressed()
        {
            UIDialogManager.CloseDialog(DialogKey);
        }
    }
}
