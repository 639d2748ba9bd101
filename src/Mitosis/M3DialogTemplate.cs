/*
 * Fades in the dialog's Scrim image when the dialog is shown; construction and closing do nothing
 * here.
 */
using UnityEngine.UI;

namespace Mitosis
{
    public class M3DialogTemplate : OverlayUIDialog
    {
        /// <SUMMARY>
        /// Members
        /// </SUMMARY>
        public Image Scrim;

        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public M3DialogTemplate()
            : base()
        {
        }

        /// <SUMMARY>
        /// Public methods
        /// </SUMMARY>
        public override void Construct(object[] data)
        {
        }

        /// <SUMMARY>
        /// Protected methods
        /// </SUMMARY>
        protected override void InternalShowDialog()
        {
            // Tweens alpha from 0 to 0.5 over one second with an ease-out cubic curve, building a
            // new black color on each update so only the opacity changes.
            LeanTween.value(0.0f, 0.5f, 1.0f).setOnUpdate((float value) => Scrim.color = new UnityEngine.Color(0.0f, 0.0f, 0.0f, value)).setEase(LeanTweenType.easeOutCubic);
        }

        protected override void InternalCloseDialog()
        {
        }
    }
}
