/*
 * End-of-board banner that records whether the board is hard, closes itself TimeOnScreen seconds
 * after it is shown, and raises the static FinishedEvent on close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis
{
    public class M3OutroBanner : OverlayUIDialog
    {
        public GameObject         HardLevelObject;
        public Image[]            HardLevelSpriteSwaps;
        public float              TimeOnScreen = 0.5f;

        private bool _isHardLevel;

        public static event Action FinishedEvent;

        public override void Construct( object[] data )
        {
            // Expects the HudState as data[0]; only its board GUID is used.
            MatchThreeGame.HudState         hudState = data[0] as MatchThreeGame.HudState;
            MatchThreeGame.BoardModel       boardModel = hudState.Model;
            _isHardLevel = GlobalGameDataManager.M3GlobalData.IsHardBoard(boardModel.GUID);
        }

        protected override void InternalShowDialog()
        {
            Updater.ExecuteDelayed( Dismiss, TimeOnScreen );
        }

        protected override void InternalCloseDialog()
        {
            if( FinishedEvent != null ) { FinishedEvent(); }
        }

        protected void Dismiss()
        {
            UIDialogManager.CloseDialog( "M3OutroBanner" );
        }

        /// <summary>
        /// Reports the hard-board flag from Construct.
        /// </summary>
        public bool Condition_IsHardLevel()
        {
            return _isHardLevel;
        }
    }
}
