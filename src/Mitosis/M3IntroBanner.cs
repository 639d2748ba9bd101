/*
 * Shows a short banner with up to two goals at the start of a match-three board, then closes
 * itself TimeOnScreen seconds after it appears. Construct reads the board from the HudState passed
 * as data[0] and records whether it is a hard board; closing raises the static FinishedEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis
{
    public class M3IntroBanner : OverlayUIDialog
    {
        public LevelEntryGoalView Goal1;
        public LevelEntryGoalView Goal2;
        public float              TimeOnScreen = 0.5f;

        public Image[]            HardLevelSpriteSwaps;

        private bool _isHardLevel;

        /// <summary>
        /// Static, so handlers attached here outlive any one banner and must be removed by whoever
        /// added them.
        /// </summary>
        public  static event Action FinishedEvent;

        public override void Construct( object[] data )
        {
            // Only two goal slots exist; a board with more than two goals shows its first two.
            LevelEntryGoalView[]            Goals   = new LevelEntryGoalView[] { Goal1, Goal2 };
            MatchThreeGame.HudState         hudState = data[0] as MatchThreeGame.HudState;
            MatchThreeGame.BoardModel       boardModel = hudState.Model;
            _isHardLevel = GlobalGameDataManager.M3GlobalData.IsHardBoard(boardModel.GUID);
            // initialize goals
            int i;
            for( i = 0; i < boardModel.Goals.Count && i < Goals.Length; i++ )
            {
                Goals[i].gameObject.SetActive( true );
                Goals[i].Initialize( boardModel.Goals[i] );
            }
            // disable unused goals
            for( ; i < Goals.Length; i++ )
            {
                Goals[i].gameObject.SetActive( false );
            }
        }

        protected override void InternalShowDialog()
        {
            // Closing is scheduled on show, so the display time counts from InternalShowDialog.
            Updater.ExecuteDelayed( Dismiss, TimeOnScreen );
        }

        protected override void InternalCloseDialog()
        {
            if( FinishedEvent != null ) { FinishedEvent(); }
        }

        protected void Dismiss()
        {
            UIDialogManager.CloseDialog( "M3IntroBanner" );
        }

        public bool Condition_IsHardLevel()
        {
            return _isHardLevel;
        }
    }
}
