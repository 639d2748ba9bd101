/*
 * Runs the level-complete screen of a match-three board. Construct takes the Match3State and
 * HudState, works out how many stars were earned and how many to animate from the bronze, silver
 * and gold scores and any earlier result, then fills the stars one after another on timers. It
 * also opens the M3FinaleMiderel dialog with the results and, during a weekend promo on an
 * unbeaten board, schedules the promo dialog and disables buttons. Replay and Next each act once
 * per showing, end the game and route to the level entry dialog, a rate-us dialog or the game
 * player's exit event.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using Purchasing = UnityEngine.Purchasing;

namespace Mitosis.MatchThreeGame
{
    public class M3WinDialog : OverlayUIDialog
    {
        [Header( "Audio" )]
        public AudioClip 		  winLevelAudio;
        public AudioClip[]        audioForStar;

        [Header( "Info" )]
        public TextMeshProUGUI        PlayerScore;
        public TextMeshProUGUI        PrizeAmount;
        public TextMeshProUGUI        CrystalAmount;
        public TextMeshProUGUI        LevelNumber;
        public GameObject         PrizeContainer;
        public GameObject         ExplanationText;
        public GameObject         CompletedExplanationText;

        [Header( "Stars" )]
        public M3WinStar          Star1;
        public M3WinStar          Star2;
        public M3WinStar          Star3;
        public float              StartStarFillDelay;

        [Header( "Background Animation" )]
        public Animator           BackgroundAnimator;
        public string             BackgroundStarsTrigger;
        public string             BackgroundOutroTrigger;

        [Header( "Weekend Promo" )]
        public float OneStarDelay;
        public float TwoStarDelay;
        public float ThreeStarDelay;

        private M3WinStar[]       _stars;
        private int               _starsToFill;
        private int               _starsEarned;
        private int               _currentStar;
        private int               _levelIndex = -1;
        private bool              _replay;
        private bool              _earnedNewStars;
        private int               _coinsFromStars;
        private bool              _hardLevel;

        public override void Construct( object[] data )
        {
            // Star views in threshold order; index 0 is bronze.
            _stars = new M3WinStar[] { Star1, Star2, Star3 };
            // Expects data[0] to be the Match3State and data[1] the HudState.
            Match3State         match3State = data[0] as Match3State;
            HudState            hudState    = data[1] as HudState;

            PlayerScore.text = hudState.Score.Value.ToString();
            if (CrystalAmount != null)
                this.CrystalAmount.text = "1";

            // Must run before ToggleNoImprovementText and the dialog opened below, which read the
            // _starsEarned and _earnedNewStars values set here.
            CalculateStarFill( hudState );
            ToggleNoImprovementText( match3State.CoinsFromStars, match3State.CoinsFromBombs );

            SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio( winLevelAudio, false );
            _currentStar = 0;
            Updater.ExecuteDelayed( StartFillStar, StartStarFillDelay );

            _levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(hudState.Model.GUID);
            LevelNumber.text = (_levelIndex + 1).ToString();
            _coinsFromStars = match3State.CoinsFromStars;
            _hardLevel = GlobalGameDataManager.M3GlobalData.IsHardBoard(match3State.Model.GUID);

            // Receives win = true, the earned star count and whether any star is new.
            UIDialogManager.ShowDialog("M3FinaleMiderel", new object[] { true, _starsEarned, _earnedNewStars });
            if (BaseManager<WeekendPromoManager>.Instance != null &&
                BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !match3State.PreviouslyBeaten)
            {
                // The promo delay depends on the stars earned; with zero stars no promo dialog is
                // scheduled, while the buttons are still disabled below.
                switch (_starsEarned)  
                {
                    case 1:
                        Updater.ExecuteDelayed(ShowWeekendPromoDialog, OneStarDelay);  
                    break;

                    case 2:
                        Updater.ExecuteDelayed(ShowWeekendPromoDialog, TwoStarDelay);
                    break;

                    case 3:
                        Updater.ExecuteDelayed(ShowWeekendPromoDialog, ThreeStarDelay);
                    break;                     
                }

                DisableButtons();
            }
        }

        protected override void InternalShowDialog()
        {
            // Resetting both guards lets each showing accept one Replay and one Next press.
            _hasHandledNextPress = _hasHandledReplayPress = false;

            if( _earnedNewStars && BackgroundAnimator != null )
            {
                // BackgroundStarsTrigger names an integer parameter, set to the stars earned only
                // when some star is new.
                BackgroundAnimator.SetInteger( BackgroundStarsTrigger, _starsEarned );
            }
        }

        protected override void InternalCloseDialog()
        {
        }

        public void StartFillStar()
        {
            // Each call fills one star, plays its clip if one exists, and schedules the next after
            // that star's NextStarDelay while fewer than _starsToFill have started; with
            // _starsToFill 2, star 0 fills, then star 1, and the chain stops.
            if( _currentStar > -1 && _currentStar < _stars.Length )
            {
                M3WinStar currStar = _stars[_currentStar];
                currStar.StartFill();
                if( _currentStar < audioForStar.Length ) { SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio( audioForStar[_currentStar], false ); }
                ++_currentStar;
                if( _currentStar < _starsToFill ) { Updater.ExecuteDelayed( StartFillStar, currStar.NextStarDelay ); }
            }
        }

        private bool _hasHandledReplayPress;
        public void OnReplayPressed()
        {
            if( !_hasHandledReplayPress )
            {
                _hasHandledReplayPress = true;
                // Tells DialogClosed not to fire the exit event, since the level entry dialog
                // takes over.
                _replay = true;
                // Stops each star's timed fill so no fill callback runs after the screen goes.
                foreach( M3WinStar star in _stars )
                {
                    star.StopUpdater();
                }

                var miderel = UIDialogManager.GetLoadedDialog("M3FinaleMiderel") as M3FinaleMiderel;
                if(miderel != null)
                {
                    miderel.TextBubbleOff();
                }

                TriggerBackgroundOutro();

                UIDialogManager.CloseDialog( DialogKey );
                OnDialogClosed += DialogClosed;
                // Same level index, so this board can be started again.
                UIDialogManager.ShowDialog( "LevelEntryDialog", new object[] { _levelIndex, LevelEntryDialogView.Context.Match3 } );

                MatchThreeGame.Match3Player.Instance.OnGameOver();

                if(BaseManager<WeekendPromoManager>.Instance != null && BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive())
                    UIDialogManager.CloseDialog("WeekendPromoCakeDialog");
            }
        }

        private bool _hasHandledNextPress;
        public void OnNextPressed()
        {
            if( !_hasHandledNextPress )
            {
                _hasHandledNextPress = true;
                _replay = false;

				foreach( M3WinStar star in _stars )
				{
					star.StopUpdater();
				}

                TriggerBackgroundOutro();

				if( MatchThreeGame.Match3Player.Instance != null )
				{
					MatchThreeGame.Match3Player.Instance.OnGameOver();
				}

                if( !_replay )
                {
                    // Without a player data manager the rate-us check is skipped: the dialog
                    // closes, the game player exits and the M3FinaleMiderel dialog plays its
                    // outro.
                    if ( BaseManager<PlayerDataManager>.Instance == null)
                    {
                        Debug.Log("in M3WinDialog.OnNextPressed(): PlayerDataManager.Instance is null");

                        UIDialogManager.CloseDialog(DialogKey);
                        MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent();

                        var miderel = UIDialogManager.GetLoadedDialog("M3FinaleMiderel") as M3FinaleMiderel;
                        if(miderel != null)
                        {
                            miderel.PlayOutro();
                        }
                    }
                    else if ( MiderelPlayerDataManager.GetOverrideInstance().CanShowRateUsDialog(_levelIndex+1, _starsEarned, _coinsFromStars) )
                    {
                        // The rate-us check received the 1-based level number, the stars earned
                        // and the star coins; showing it resets its cooldown.
                        MiderelPlayerDataManager.GetOverrideInstance().ResetRateUsCooldown();
                        UIDialogManager.CloseDialog( DialogKey );
                        UIDialogManager.ShowDialog( "RateUsDialog" );
                        RateUsDialog rateDialog = UIDialogManager.GetLoadedDialog( "RateUsDialog" ) as RateUsDialog;
                        if( rateDialog != null )
                        {
                            // The exit event waits until the rate-us dialog closes.
                            rateDialog.OnDialogClosed += DialogClosedRateUs;
                        }
                    }
                    else
                    {
                        // The exit fires with this dialog not closed here.
                        MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent();
                    }
                }
            }
        }

        private void DialogClosed()
        {
            // Removes itself so it runs once; with _replay set it does nothing more.
            OnDialogClosed -= DialogClosed;
            if( !_replay )
            {
                MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent();
            }
        }

        private void DialogClosedRateUs()
        {
            // Looks the rate-us dialog up again by name to detach this handler.
            RateUsDialog rateDialog = UIDialogManager.GetLoadedDialog( "RateUsDialog" ) as RateUsDialog;
            if( rateDialog != null )
            {
                rateDialog.OnDialogClosed -= DialogClosedRateUs;
            }
            if( !_replay )
            {
                MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent();
            }
        }

        private void TriggerBackgroundOutro()
        {
            if( BackgroundAnimator != null )
            {
                BackgroundAnimator.SetTrigger( BackgroundOutroTrigger );
            }
        }

        private void CalculateStarFill( HudState hud )
        {
            int                 currScore = hud.Score.Value;
            int                 prevScore = 0;
            bool                hasPreviousScore = false;
            int                 prevStars = 0;

            // An earlier completion of this board supplies the previous score and stars; without
            // one both stay 0 and every star counts as new.
            var                 boardDataProvider  = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
            if( boardDataProvider != null && boardDataProvider.CompletedBoards.ContainsKey( hud.Model.GUID ) )
            {
                prevScore       = boardDataProvider.CompletedBoards[ hud.Model.GUID ].Score;
                prevStars       = boardDataProvider.CompletedBoards[ hud.Model.GUID ].Stars;
                hasPreviousScore= true;
            }

            // Counts start at three stars and are lowered by the first threshold the score misses.
            int[]               boardScores       = new int[3] { hud.Model.BronzeScore, hud.Model.SilverScore, hud.Model.GoldScore };
            _starsToFill      = 3;
            _starsEarned      = 3;
            _earnedNewStars   = false;
            float targetLevelScore = 0f;
            for (int star = 0; star < 3; ++star)
            {
                float               scorePerStar;
                float               scorePerStarPrev;

                // Each fill is the score's share of the gap from the previous threshold to this
                // one, clamped to 0..1: with thresholds 1000, 2000, 3000 and score 1500, star 0
                // gets 1, star 1 gets (1500-1000)/(2000-1000) = 0.5 and star 2 gets 0.
                scorePerStar     = Mathf.Clamp01( (currScore - targetLevelScore)/(boardScores[star] - targetLevelScore) );
                scorePerStarPrev = Mathf.Clamp01( (prevScore - targetLevelScore)/(boardScores[star] - targetLevelScore) );
                // A score under this threshold sets the counts at this star; later stars that
                // also fail leave them as they are, so the lowest failed star wins.
                if( currScore < boardScores[star] && _starsEarned == 3 )
                {
                    // In that 1500 example star 1 misses first, so two stars animate, the second
                    // only half filled, and one star is earned.
                    _starsToFill = star + 1;
                    _starsEarned = star;
                }
                _stars[star].Init();
                _stars[star].SetScorePercent( scorePerStar );
                _stars[star].SetPrevScorePercent( scorePerStarPrev );
                // With an earlier result a star is new when the score beats its threshold and its
                // index is at or past the old star count, so an old 1 star and score 2500 against
                // silver 2000 make star 1 new. The views are marked only on a repeat clear, while
                // a first clear still sets _earnedNewStars.
                bool    isImprovement    = !hasPreviousScore || 
                ( currScore > boardScores[star] && !( star < prevStars ) );
                _stars[star].SetIsImprovement( hasPreviousScore && isImprovement );
                targetLevelScore = boardScores[star];
                _earnedNewStars  = _earnedNewStars || isImprovement;
            }
        }

        private void ToggleNoImprovementText( int coinsFromStars, int finaleCoins )
        {
            // Coins from stars and from bombs are summed; the prize area shows only when the sum
            // is above zero.
            int                 coins = coinsFromStars + finaleCoins;

            if( PrizeContainer != null )     { PrizeContainer.SetActive( coins > 0 ); }
            if( PrizeAmount != null )        { PrizeAmount.text = coins.ToString(); }
            // With no coins, a board already at three stars with nothing new shows the completed
            // text, and every other case the general explanation.
            if( coins == 0 )
            {
                if( _starsEarned == 3 && !_earnedNewStars )
                {
                    if( CompletedExplanationText != null ) { CompletedExplanationText.SetActive( true ); }
                }
                else
                if( ExplanationText != null )      { ExplanationText.SetActive( true ); }
            }
        }

        private void ShowWeekendPromoDialog()
        {
            UIDialogManager.ShowDialog("WeekendPromoCakeDialog", new object[] { false });
        }

        /// <summary>
        /// Only buttons this dialog switched off, so ReenableButtons leaves those that were already
        /// off alone.
        /// </summary>
        List<Button> _buttonsToReEnable = new List<Button>();
        public void DisableButtons()
        {
            _buttonsToReEnable.Clear();
            Button[] buttonsInDialog =
                GetComponentsInChildren<Button>() ;
            foreach( var button in buttonsInDialog )
            {
                if( button.enabled )
                {
                    button.enabled = false;
                    _buttonsToReEnable.Add( button );
                }
            }
        }

        public void ReenableButtons()
        {
            foreach( var button in _buttonsToReEnable )
            {
                button.enabled = true;
            }
            // Cleared so a second call changes nothing.
            _buttonsToReEnable.Clear();
        }

        public bool Condition_IsHardLevel()
        {
            return _hardLevel;
        }
    }
}
