/*
 * Runs the out-of-moves or out-of-time screen of a match-three level. Construct fills the goal
 * slots and the continue offer from the hud state and product id it receives, then opens the
 * M3FinaleMiderel dialog beside it. Buying the continue product goes through PurchaseProduct and
 * comes back through OnAnyPurchaseFinalized, which is subscribed only while the dialog is shown;
 * success closes the dialog and grants moves once it reports closed. Closing instead ends the game
 * and either offers a powerup after a loss streak or returns to the level entry dialog after a
 * delay, with _showingSuggestion tracking which of the two is on screen.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using Mitosis;
using Mitosis.MatchThreeGame;
using System.Linq;
using Purchasing = UnityEngine.Purchasing;

public class M3LoseDialog : OverlayUIDialog
{
	public AudioClip      loseAudio;
	public TextMeshProUGUI    OutOfText;
	public TextMeshProUGUI    AddMovesText;
	public TextMeshProUGUI    CoinsText;
	public LoseGoalView    Goal1;
	public LoseGoalView    Goal2;
	public LoseGoalView    Goal3;

	public GameObject      Watch2EarnChunk;

	public float LevelEntryDelayDefault;
	public float LevelEntryDelaySuggestion;

	private Animator                 _dialogAnimator;
	private LoseGoalView[]           _goals;
	/// <summary>
	/// Product offered for extra moves; null when the id passed to Construct matches no product, in
	/// which case its texts keep their scene values and _onPurchaseContinue does nothing.
	/// </summary>
	private Mitosis.StoreProductModel _continueProduct;
	/// <summary>
	/// Move count carried from ContinueGame to OnResumeMatch3.
	/// </summary>
	private int                      _moveAmount;
    /// <summary>
    /// Board position in the global list, set in Construct and compared with the playable board
    /// count to decide whether a level entry dialog can follow.
    /// </summary>
    private int                      _levelIndex = -1;
	private BoardModel               _boardModel;

	// powerup suggestion stuff
	public string		  BombSuggestionTrigger = string.Empty;
	public Image          PowerupImage;
	public TextMeshProUGUI    ProductQuantityText;
	public TextMeshProUGUI    ProductCostText;
	public TextMeshProUGUI    DescriptionText;
	public string         BombNameReplacementKey;

	private StoreProductModel                 _powerupProduct;
	/// <summary>
	/// Original description holding BombNameReplacementKey, captured on the first suggestion so
	/// each later replacement starts from the template rather than from an already substituted
	/// string.
	/// </summary>
	private string                            _descriptionString = string.Empty;
	private MiderelInventoryConstants.InventoryItemType _suggestedPowerupType;
	/// <summary>
	/// True while the powerup offer is on screen; routes the close button to ClosePowerupSuggestion
	/// and skips a second OnGameOver call.
	/// </summary>
	private bool                              _showingSuggestion = false;

	public override void Construct( object[] data )
	{
		_dialogAnimator = GetComponent<Animator>();
		_goals = new LoseGoalView[] { Goal1, Goal2, Goal3 };
		// Expects data[0] to be the HudState and data[1] the store product id for the continue
		// offer.
		Mitosis.MatchThreeGame.HudState       hudState = data[0] as Mitosis.MatchThreeGame.HudState;
		_boardModel = hudState.Model;
		string                URL = data[1] as string;

		// initialize goals
		int i;
		// Assumes at most three goals, one per slot; GoalAmounts[i] is the count still left for
		// goal i.
		for( i = 0; i < _boardModel.Goals.Count; i++ )
		{
			_goals[i].gameObject.SetActive( true );
			_goals[i].Initialize( _boardModel.Goals[i], (int)hudState.GoalAmounts[i] );
		}
		// disable unused goals
		for( ; i < _goals.Length; i++ )
		{
			_goals[i].gameObject.SetActive( false );
		}

		OutOfText.text = _boardModel.UsesTimer ? "Out of Time" : "Out of Moves";
        _continueProduct = BaseManager<Mitosis.StoreManager>.Instance.GetProductFromId( URL );
		if (_continueProduct != null)
		{
			CoinsText.text   = _continueProduct.Cost.ToString();
			// Only the product's first item is read, as the number of moves added.
			AddMovesText.text = "+" + _continueProduct.Items[0].Amount.ToString();
		}

        _levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(_boardModel.GUID);

        SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio( loseAudio, false );

        if (Watch2EarnChunk != null && BaseManager<AdsManager>.Instance != null)
        {
			// The watch-to-earn area is set only when an ads manager exists, and is shown only if
			// it allows an inline ad for this placement.
			Watch2EarnChunk.SetActive(BaseManager<AdsManager>.Instance.CanShowInlineAd("m3_lose_dialog"));
        }

        // Opened with no arguments; the methods below look it up by name to drive its animations.
        UIDialogManager.ShowDialog( "M3FinaleMiderel" );
	}

	protected override void InternalShowDialog()
	{
		// Paired with the removal in InternalCloseDialog so purchases finished after closing no
		// longer reach this dialog.
		Mitosis.MiderelStoreManager.OnAnyPurchaseFinalized += OnAnyPurchaseFinalized;

		// During an active weekend promo on a board not yet beaten, the promo dialog opens on top
		// with true as its argument.
		if (BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !Mitosis.MatchThreeGame.Match3Player.Instance.State.PreviouslyBeaten)
			UIDialogManager.ShowDialog("WeekendPromoCakeDialog", new object[] { true });
	}

	protected override void InternalCloseDialog()
	{
		Mitosis.MiderelStoreManager.OnAnyPurchaseFinalized -= OnAnyPurchaseFinalized;
	}

	public void _onCloseClicked()
	{
		// Ends the run on the first close; when the suggestion is showing, that already happened
		// on the click that led to it.
		if( !_showingSuggestion ) 		{ Mitosis.MatchThreeGame.Match3Player.Instance.OnGameOver(); }

        // An index at or past the playable board count leaves no level entry to return to, so both
        // dialogs close and the game player exits instead.
        if ( _levelIndex < GlobalGameDataManager.M3GlobalData.GetPlayableBoards().Count )
        {
		  if( _showingSuggestion ) { ClosePowerupSuggestion(false); }
            else
            {
                if (BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !Mitosis.MatchThreeGame.Match3Player.Instance.State.PreviouslyBeaten)
                {
                    WeekendPromoCakeDialog loadedDialog = UIDialogManager.GetLoadedDialog("WeekendPromoCakeDialog") as WeekendPromoCakeDialog;
                    // The promo dialog asks for the loss to be confirmed and calls ConfirmClose
                    // only then; buttons here are disabled meanwhile so close cannot be pressed
                    // again.
                    loadedDialog.ConfirmLoss(ConfirmClose);
                    DisableButtons();
                }
                else
                    ConfirmClose();
            }
        }
        else
        {
            UIDialogManager.CloseDialog(DialogKey);
            UIDialogManager.CloseDialog("M3FinaleMiderel");
            Mitosis.MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent();
        }
    }

	private void ConfirmClose()
	{
		MiderelPlayerModel           miderelPlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		// The loss streak decides between the powerup offer and the plain return to level entry.
		if( Mitosis.MatchThreeGame.Match3Data.Global.ShouldSuggestPowerup( miderelPlayerModel.LossStreak ) )
		{
			ShowPowerupSuggestion();
		}
		else
		{
			UIDialogManager.CloseDialog( DialogKey );
			// Level entry opens LevelEntryDelayDefault seconds after this close.
			Updater.ExecuteDelayed( () => {ShowLevelEntryDialog();}, LevelEntryDelayDefault );

			Mitosis.MatchThreeGame.M3FinaleMiderel miderel = UIDialogManager.GetLoadedDialog("M3FinaleMiderel") as Mitosis.MatchThreeGame.M3FinaleMiderel;
			if(miderel != null)
			{
				miderel.LifeLost();
				miderel.Idle();
				// The scrim is turned on here; the suggestion path turns it off instead.
				miderel.scrim.gameObject.SetActive(true);
			}
		}
	}

	public void _onPurchaseContinue()
	{
		if( _continueProduct != null ) { PurchaseProduct( _continueProduct ); }
	}

	public void _onPowerupButtonPressed()
	{
		// A null product means the player already owns the suggested item, so the press skips
		// buying and goes to level entry with it preselected.
		if( _powerupProduct != null )
		{
			PurchaseProduct( _powerupProduct );
		}
		else
		{
			ClosePowerupSuggestion( true );
		}
	}

	public void _onWatchAdClicked()
	{
		BaseManager<Mitosis.AdsManager>.Instance.ShowAd((Mitosis.AdsManager.WatchResult result) =>
		{
			switch (result)
			{
				case Mitosis.AdsManager.WatchResult.Watched:
					// Grants the continue product's move count, or 5 when no continue product was
					// found.
					Mitosis.MatchThreeGame.Match3Player.Instance.OnExtraMovesPurchased((_continueProduct != null ? (int)_continueProduct.Items[0].Amount : 5));
					Mitosis.BaseManager<Mitosis.AdsManager>.Instance.OnRewardCollected();
					break;
				case Mitosis.AdsManager.WatchResult.Skipped:
					break;
				case Mitosis.AdsManager.WatchResult.Failed:
					break;
			}
		});

		// Closes and plays the play-on animation right after asking for the ad, whatever the
		// result; skipped or failed ads grant nothing.
		UIDialogManager.CloseDialog(DialogKey);
		OutroMiderel();
	}

	private void OnAnyPurchaseFinalized( StoreProductModel argProduct, MiderelStoreManager.StorePurchasedFinalizedResult argResult )
	{
		if( argResult == MiderelStoreManager.StorePurchasedFinalizedResult.SUCCESS )
		{
			// Products are matched by reference against the two this dialog offered; any other
			// purchase is ignored.
			if( argProduct == _continueProduct )
			{
				ContinueGame( argProduct );
			}
			else if( argProduct == _powerupProduct )
			{
				ClosePowerupSuggestion( true );
			}
		}
	}

	private void OutroMiderel()
	{
		Mitosis.MatchThreeGame.M3FinaleMiderel miderel = UIDialogManager.GetLoadedDialog("M3FinaleMiderel") as Mitosis.MatchThreeGame.M3FinaleMiderel;
		if(miderel != null)
		{
			miderel.ExtraMovesPurchased();
		}
	}

	private void OnResumeMatch3()
	{
		// Removes itself first so the moves are granted once per ContinueGame.
		OnDialogClosed -= OnResumeMatch3;
		Mitosis.MatchThreeGame.Match3Player.Instance.OnExtraMovesPurchased( _moveAmount );
	}

	private void ContinueGame( Mitosis.StoreProductModel argProduct )
	{
        if (BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive() && !Mitosis.MatchThreeGame.Match3Player.Instance.State.PreviouslyBeaten)
        { 
            // A bought continue declines the promo loss and closes the promo dialog.
            BaseManager<WeekendPromoManager>.Instance.DeclineLoss();
            UIDialogManager.CloseDialog("WeekendPromoCakeDialog");
        }

        UIDialogManager.CloseDialog( DialogKey );
		OutroMiderel();

        _moveAmount = (int)argProduct.Items[0].Amount;
		// Moves are granted only when this dialog raises OnDialogClosed, through OnResumeMatch3.
		OnDialogClosed += OnResumeMatch3;
	}

	private void ShowPowerupSuggestion()
	{
		PowerupSuggestionModel powerupSuggestion = Mitosis.MatchThreeGame.Match3Data.Global.GetSuggestedPowerup();
		if( string.IsNullOrEmpty( _descriptionString ) )
		{
			_descriptionString = DescriptionText.text;
		}
		_suggestedPowerupType = MiderelInventoryConstants.KeyFromString( powerupSuggestion.ItemKey );
		string itemName = MiderelInventoryConstants.GetItemDisplayName( _suggestedPowerupType );
		DescriptionText.text = _descriptionString.Replace( BombNameReplacementKey, itemName );

		PowerupImage.sprite  = CommonDialogUtils.GetInventoryItemSprite( _suggestedPowerupType );

		// If the player holds any of the item, no product is priced and the button just preselects
		// it; otherwise the store product is looked up and its first item's amount shown as an
		// x-count.
		if( Mitosis.PlayerDataManager.BasePlayerModel.TotalAmount( _suggestedPowerupType.ToString() ) > 0 )
		{
			_powerupProduct      = null;
		}
		else
		{
			_powerupProduct      = BaseManager<Mitosis.StoreManager>.Instance.GetProductFromId( powerupSuggestion.StoreProductKey );
			ProductQuantityText.text = string.Format( "x{0}", _powerupProduct.Items[0].Amount );
			ProductCostText.text     = _powerupProduct.Cost.ToString();
		}
		_dialogAnimator.SetTrigger( BombSuggestionTrigger );

		Mitosis.MatchThreeGame.M3FinaleMiderel miderel = UIDialogManager.GetLoadedDialog("M3FinaleMiderel") as Mitosis.MatchThreeGame.M3FinaleMiderel;
		MiderelPlayerModel           miderelPlayerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		if(miderel != null)
		{
			miderel.LifeLost();
			miderel.BombSuggestion();
			miderel.scrim.gameObject.SetActive(false);
		}
		// Resets the loss streak and saves at once, so the offer needs a new streak before it
		// appears again.
		miderelPlayerModel.LossStreak = 0;
		BaseManager<PlayerDataManager>.Instance.SaveData(true);

		_showingSuggestion = true;
	}

	private LevelEntryDialogView ShowLevelEntryDialog()
	{
		return UIDialogManager.ShowDialog<LevelEntryDialogView>( "LevelEntryDialog", new object[] { _levelIndex, LevelEntryDialogView.Context.Match3 } );
	}

	private void ClosePowerupSuggestion( bool preselectPowerup )
	{
		UIDialogManager.CloseDialog( DialogKey );
		// Level entry opens after LevelEntryDelaySuggestion seconds and, with preselectPowerup
		// set, is handed the suggested item type.
		Updater.ExecuteDelayed( () =>
			{
				LevelEntryDialogView lvlEntryDialogView = ShowLevelEntryDialog();
				if( preselectPowerup && lvlEntryDialogView != null )
				{
					lvlEntryDialogView.PreSelectPowerup( _suggestedPowerupType );
				}
			}, LevelEntryDelaySuggestion );
			
			Mitosis.MatchThreeGame.M3FinaleMiderel miderel = UIDialogManager.GetLoadedDialog("M3FinaleMiderel") as Mitosis.MatchThreeGame.M3FinaleMiderel;
			if(miderel != null)
			{
				miderel.Idle();
			}
		_showingSuggestion = false;
	}

	private void PurchaseProduct( Mitosis.StoreProductModel product )
	{
		if( product != null && PlayerDataManager.BasePlayerModel != null )
		{
			// Too few coins opens the coin store instead; otherwise the purchase request is sent
			// and its result returns through OnAnyPurchaseFinalized.
			var currCoins = PlayerDataManager.BasePlayerModel.TotalAmount( MiderelInventoryConstants.InventoryItemType.Coins.ToString() );
			if( currCoins < ( ulong )product.Cost )
			{
				MiderelStoreManager.Show( MiderelStoreManager.Context.Coins, "lose_dialog" );
			}
			else
			{
				Mitosis.StoreManager.RequestPurchase( product.ProductId, "lose_dialog", true );
			}
		}
	}

	public void DisableButtons()
    {
        // Disables every enabled button under this dialog; nothing here turns them back on.
        Button[] buttonsInDialog = GetComponentsInChildren<Button>();
        foreach (var button in buttonsInDialog)
        {
            if (button.enabled)
                button.enabled = false;
        }
    }

	public bool Condition_HasSuggestedPowerup()
	{
		// True when no powerup product is set, as after suggesting an item the player already owns
		// or before any suggestion.
		return _powerupProduct == null;
	}
}
