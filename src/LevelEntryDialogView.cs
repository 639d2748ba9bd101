/*
 * Pre-level dialog that shows a board's goals, lets the player pick boosters and starts the board.
 * Construct resolves the board from data[0], reads a Meta or Match3 context from data[1], loads
 * the board model and sets up the goal and booster views. InternalShowDialog then enables Play
 * only when that model exists. Play either loads the board (Meta) or closes the dialog and
 * restarts the board once the close event fires (Match3). InternalCloseDialog undoes the listeners
 * Construct adds.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Mitosis;
using Mitosis.DecoratorMetaGame;
using Mitosis.MatchThreeGame;

public class LevelEntryDialogView : OverlayUIDialog
{
	public enum Context
	{
	    Meta, //Meta game
		Match3, // for match 3
	}

	private Context _context;

    public Button CloseButton;
	public Button PlayButton;
    public Button WatchAdButton;

	public LevelEntryGoalView Goal1a;
	public LevelEntryGoalView Goal2a;
	public LevelEntryGoalView Goal2b;
	public LevelEntryGoalView Goal3a;
	public LevelEntryGoalView Goal3b;
	public LevelEntryGoalView Goal3c;

    public LevelEntryPowerupView rainbowPowerup;
    public LevelEntryPowerupView radialPowerup;
    public LevelEntryPowerupView linearPowerup;
    /// <summary>
    /// Optional shop view, initialised with the Bundles context and no item type, so it never
    /// counts as owned and a click always opens the store.
    /// </summary>
    public LevelEntryPowerupView storePowerup;

	public TextMeshProUGUI LevelNumber;

	public GameObject MoveContainer;
	public float ContainerXOffset;
	public Vector3 ContainerScale;
	private Vector2 DefaultOffset;

	public float PreSelectPowerupDelay;
	public AudioClip PlayButtonSound;

	private DecoratorMetaTaskModel _taskModel;
	private DecoratorMetaSubTaskModel _subtaskModel;

	private IBoardModel _boardModel;
	private bool _levelCompleted;
	private const string TasksFTUEStep = "Tasks";
	private string _boardKey = String.Empty;

    /// <summary>
    /// Holds only the buttons DisableAllButtons actually switched off, so ReenableButtons leaves
    /// already-disabled ones alone.
    /// </summary>
    private List< Button > _buttonsToReEnable = new List< Button >();
    
    public LevelEntryDialogView()
	{

	}

    private void OnPlayButtonClicked()
    {
		IBoardDataProvider boardProvider = PlayerDataManager.GetPlayerDataProvider< IBoardDataProvider >();
		MiderelPlayerModel player = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
		//check lives
		bool hasEnoughLives = player.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives.ToString()) > 0 || player.IsInfiniteLivesBoostEnabled();

		// Play needs one life or an active infinite-lives boost; otherwise only the out-of-lives
		// dialog is shown and no booster is consumed.
		if(hasEnoughLives)
		{
			// Disabled at once in both contexts so a second click cannot consume boosters or load
			// the board twice.
			PlayButton.interactable = false;

			if(_context == Context.Meta)
			{

				GlobalGameDataManager.PlayNextStepFTUEDialog( TasksFTUEStep , null );

				FunnelAnalyticsManager.FireFunnelEvent( "02200_pregame_play_click" );

				//play play button sound effect
				AudioController.Instance.PlayOneShotOnGlobalAudio(PlayButtonSound);

				var puStartList = ConsumeSelectedPowerupsAndReturnGameplayList(player);

				BoardCompleteModel boardCompleteModel;
				int localBestStars = 0;
				// Best stars stay 0 for a board never completed; otherwise the stored result for
				// this GUID is passed on.
				if(boardProvider.CompletedBoards.TryGetValue(_boardModel.GetGUID(),out boardCompleteModel))
				{
					localBestStars = boardCompleteModel.Stars;
				}

				GlobalGameDataManager.LoadBoard(_boardModel, puStartList, _levelCompleted, localBestStars);
			}
			else if(_context == Context.Match3)
			{	
				var finale = UIDialogManager.GetLoadedDialog<M3FinaleMiderel>("M3FinaleMiderel");
				if (finale != null)
				{
					finale.PlayOutro();
				}

				AudioController.Instance.PlayOneShotOnGlobalAudio(PlayButtonSound);

				// The restart is deferred until the dialog has closed, by hooking OnRestartMatch3
				// to OnDialogClosed.
				UIDialogManager.CloseDialog(DialogKey);

				//once the dialog has closed, reload the board
				OnDialogClosed += OnRestartMatch3;
			}
		}
		else
		{
			BaseManager<UIDialogManager>.Instance.LoadDialog( "OutOfLivesDialog" );
			UIDialogManager.ShowDialog( "OutOfLivesDialog" );
		}
    }

	/// <summary>
	/// Consumes the selected boosters only now, restarts the same board model, then unhooks itself
	/// so a later close does not restart again.
	/// </summary>
	private void OnRestartMatch3()
	{
		var playerModel = PlayerDataManager.BasePlayerModel;
		var miderelPlayerDataManager = MiderelPlayerDataManager.GetOverrideInstance();

		GlobalGameDataManager.RestartBoard( ConsumeSelectedPowerupsAndReturnGameplayList( playerModel) , _boardModel );

		OnDialogClosed -= OnRestartMatch3;

	}

	/// <summary>
	/// Deducts one of each selected booster and returns the starting bombs: one RainbowBomb, two
	/// RadialBomb and three linear bombs. All three selected gives six entries; none selected gives
	/// an empty list and no deduction. Null views are skipped.
	/// </summary>
	private List< Match3Constants.Color > ConsumeSelectedPowerupsAndReturnGameplayList( BasePlayerModel argPlayer )
	{
		List< Match3Constants.Color > returnList = new List<Match3Constants.Color>();

        if( rainbowPowerup != null && rainbowPowerup.IsPowerupSelected())
		{
			argPlayer.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Rainbow_Boost.ToString(), 1);
			returnList.Add(Match3Constants.Color.RainbowBomb);

		}
        if( radialPowerup != null && radialPowerup.IsPowerupSelected())
		{
			argPlayer.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Radial_Boost.ToString(), 1);
			returnList.Add(Match3Constants.Color.RadialBomb);
			returnList.Add(Match3Constants.Color.RadialBomb);

		}
        if( linearPowerup != null && linearPowerup.IsPowerupSelected() )
		{
			argPlayer.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Linear_Boost.ToString(), 1);

			// Each linear bomb draws its own orientation, 0 for HorzBomb and 1 for VertBomb, so
			// one board can start with, say, two horizontal and one vertical.
			for( int i = 0; i < 3 ; i++ )
			{
				int linearTypeIndex = RandomService.Inst.Master.Next( 2 ); //only need a random value for the orientation, since startingBomb is always a linear type
				switch( linearTypeIndex )
				{
					case 0:
					{
						returnList.Add(Match3Constants.Color.HorzBomb);
						break;
					}
					case 1:
					{
						returnList.Add(Match3Constants.Color.VertBomb);
						break;
					}
				}				
			}
		}

		return returnList;
	}

    public override void Construct(object[] data)
    {
        BasePlayerModel playerModel = PlayerDataManager.BasePlayerModel;
		IBoardDataProvider boardProvider = PlayerDataManager.GetPlayerDataProvider< IBoardDataProvider>();

		// data[0] is the zero-based board index (index 0 is shown as level 1) and data[1] the
		// Context.
		int globalIndex = (int)data[0];
		string boardGuid = GlobalGameDataManager.M3GlobalData.FindPlayableBoardGuid(globalIndex);
		BoardInfo boardInfo = GlobalGameDataManager.M3GlobalData.FindBoardInfo(boardGuid);

		if(boardInfo == null)
		{
			// With no board info or an empty name, the key falls back to the demo name.
			_boardKey = "Demo_Amber";
		}
		else if(boardInfo.Name == string.Empty)
		{
			_boardKey = "Demo_Amber";
		}
		else{
			_boardKey = boardInfo.Name;
		}

		_levelCompleted = boardProvider.CompletedBoards.ContainsKey(boardGuid);

		_context = (Context)data[1];

		// The bundle and board model are loaded only when the board info was found; otherwise no
		// board is kept and InternalShowDialog leaves Play off.
		_boardModel = null;
		if(boardInfo != null)
		{
			AssetManager.LoadBundle(boardInfo.Bundle);

			_boardModel = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel(boardInfo.Bundle, boardInfo.Name);
		}


        CloseButton.onClick.AddListener(OnCloseButtonClicked);
		PlayButton.onClick.AddListener(OnPlayButtonClicked);

		TextMeshProUGUI buttonPlayText = PlayButton.GetComponentInChildren<TextMeshProUGUI>();
		if(_context == Context.Meta)
		{
			MoveContainer.transform.localScale = Vector3.one;

			RectTransform rt = MoveContainer.GetComponent<RectTransform>();
			if(rt != null)
			{
				rt.anchoredPosition = Vector2.zero;
			}
			// The weekend promo is offered only in Meta, for an uncompleted level, while the promo
			// is active.
			if(!_levelCompleted)
			{
				if(BaseManager<WeekendPromoManager>.Instance.IsWeekendPromoActive())
				{
					UIDialogManager.ShowDialog("WeekendPromoCakeDialog",(object)false);
				}
			}
		}
		else if(_context == Context.Match3)
		{
			MoveContainer.transform.localScale = ContainerScale;

			RectTransform rt = MoveContainer.GetComponent<RectTransform>();
			if(rt != null)
			{
				rt.anchoredPosition = new Vector2(ContainerXOffset,0);
			}
		}
		
		// All six slots are hidden first, then only the set for the board's goal count (1a, 2a–2b
		// or 3a–3c) is filled; zero or more than three goals show none.
		Goal1a.gameObject.SetActive(false);
		Goal2a.gameObject.SetActive(false);
		Goal2b.gameObject.SetActive(false);
		Goal3a.gameObject.SetActive(false);
		Goal3b.gameObject.SetActive(false);
		Goal3c.gameObject.SetActive(false);


		if(_boardModel != null)
        {
			if(_boardModel.GetGoals().Count == 1)
			{
				Goal1a.gameObject.SetActive(true);
				Goal1a.Initialize(_boardModel.GetGoals()[0]);


			}

			if(_boardModel.GetGoals().Count == 2)
			{
				Goal2a.gameObject.SetActive(true);
				Goal2b.gameObject.SetActive(true);

				Goal2a.Initialize(_boardModel.GetGoals()[0]);
				Goal2b.Initialize(_boardModel.GetGoals()[1]);
			}

			if(_boardModel.GetGoals().Count == 3)
			{
				Goal3a.gameObject.SetActive(true);
				Goal3b.gameObject.SetActive(true);
				Goal3c.gameObject.SetActive(true);

				Goal3a.Initialize(_boardModel.GetGoals()[0]);
				Goal3b.Initialize(_boardModel.GetGoals()[1]);
				Goal3c.Initialize(_boardModel.GetGoals()[2]);
			}
        }

		// These are parallel arrays: index 0 ties the rainbow view to Rainbow_Boost and the
		// Rainbows store context, 1 does the same for radial and 2 for linear, so reorder all
		// three together. These views must be assigned, as they are used without a null check.
		MiderelInventoryConstants.InventoryItemType[] itemTypes = {
				MiderelInventoryConstants.InventoryItemType.Rainbow_Boost,
				MiderelInventoryConstants.InventoryItemType.Radial_Boost,
				MiderelInventoryConstants.InventoryItemType.Linear_Boost
			};

		MiderelStoreManager.Context[] contexts = {
			MiderelStoreManager.Context.Rainbows,
			MiderelStoreManager.Context.Radials,
			MiderelStoreManager.Context.Linears
		};

		LevelEntryPowerupView[] powerups = {
			rainbowPowerup,
			radialPowerup,
			linearPowerup
		};

		for(int i = 0; i < powerups.Length; i++)
		{
			powerups[i].Initialize(playerModel, contexts[i], itemTypes[i]);
		}

		if(storePowerup != null)
		{
			storePowerup.Initialize(playerModel, MiderelStoreManager.Context.Bundles);
		}

        if (LevelNumber != null)
        {
            LevelNumber.text = (globalIndex + 1).ToString();
        }


		GlobalGameDataManager.PlayNextStepFTUEDialog(TasksFTUEStep, null);
    }

    /// <summary>
    /// Shutting down the views drops their static purchase subscription, and removing the button
    /// listeners keeps a later Construct from stacking duplicates.
    /// </summary>
    protected override void InternalCloseDialog()
    {
		LevelEntryPowerupView[] powerups = {
			rainbowPowerup,
			radialPowerup,
			linearPowerup
		};

		for(int i = 0; i < powerups.Length; i++)
		{
			powerups[i].Shutdown();
		}
		if(storePowerup != null)
		{
			storePowerup.Shutdown();
		}


        CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
		PlayButton.onClick.RemoveListener(OnPlayButtonClicked);

		if(UIDialogManager.IsDialogShowing("WeekendPromoCakeDialog"))
		{
			UIDialogManager.CloseDialog("WeekendPromoCakeDialog");
		}
    }

    protected override void InternalShowDialog()
    {
		// Off when Construct found no board info, so Play can rely on _boardModel.
		PlayButton.interactable = _boardModel != null;
		TryShowAdFloater();
    }

	private void OnCloseButtonClicked()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		// In Match3, closing leaves the board: the finale plays its outro and DialogClosed fires
		// the game's exit event once the dialog has closed.
		if(_context == Context.Match3)
		{
			var finale = UIDialogManager.GetLoadedDialog<M3FinaleMiderel>("M3FinaleMiderel");
			if (finale != null)
			{
				finale.PlayOutro();
			}
			OnDialogClosed += DialogClosed;
		}
		
		UIDialogManager.CloseDialog(DialogKey);

		// The ad floater opened by TryShowAdFloater closes with this dialog.
		UIDialogManager.CloseDialog("Watch2EarnFloaterDialog");
    }

	private void DialogClosed()
	{
		if(_context == Context.Match3)
		{
			OnDialogClosed -= DialogClosed;
			MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent();
		}
	}

	private void TryShowAdFloater()
	{
		//If the level entry panel is opened from the meta game / pressing task map instead of completing a match 3
		//see if the ad manager will let us show...
		if(_context == Context.Meta && BaseManager<AdsManager>.Instance.CanShowInlineAd("level_entry_dialog_open"))
		{
			// After a reward, OnAdRewardCollected refreshes the booster counts and calls back
			// here, so the floater reappears while the ads manager allows it.
			System.Action callback = OnAdRewardCollected;
			UIDialogManager.ShowDialog("Watch2EarnFloaterDialog",callback,"level_entry_dialog_open");
		}
	}

	private void OnAdRewardCollected()
	{
		LevelEntryPowerupView[] powerups = {
			rainbowPowerup,
			radialPowerup,
			linearPowerup
		};

		for(int i = 0; i < powerups.Length; i++)
		{
			powerups[i].UpdatePowerupButton();
		}
		TryShowAdFloater();
	}

	/// <summary>
	/// Locks the booster buttons until the chosen view's preselect animation is triggered after
	/// PreSelectPowerupDelay, so the player cannot toggle meanwhile. Other item types only lock and
	/// unlock the buttons.
	/// </summary>
	public void PreSelectPowerup(MiderelInventoryConstants.InventoryItemType itemType)
	{
		switch(itemType)
		{
			case MiderelInventoryConstants.InventoryItemType.Linear_Boost:
				Updater.ExecuteDelayed(linearPowerup.PreSelect, PreSelectPowerupDelay);
				break;
			case MiderelInventoryConstants.InventoryItemType.Radial_Boost:
				Updater.ExecuteDelayed(radialPowerup.PreSelect, PreSelectPowerupDelay);
				break;
			case MiderelInventoryConstants.InventoryItemType.Rainbow_Boost:
				Updater.ExecuteDelayed(rainbowPowerup.PreSelect, PreSelectPowerupDelay);
				break;
			default:
				break;
		}
		DiablePowerupButtons();
		Updater.ExecuteDelayed(EnablePowerupButtons, PreSelectPowerupDelay);
	}

	public void DiablePowerupButtons()
	{
		SetPowerupButtonsEnabled(false);
	}

	public void EnablePowerupButtons()
	{
		SetPowerupButtonsEnabled(true);
	}

	/// <summary>
	/// Switches off the Button component, not interactable, on each enabled button of active
	/// children. The list is cleared first, so call ReenableButtons before calling this again.
	/// </summary>
	public void DisableAllButtons()
	{
		_buttonsToReEnable.Clear();

		Button[] buttons = GetComponentsInChildren<Button>();

		foreach(var button in buttons)
		{
			//only get buttons enabled
			if(button.enabled)
			{
				button.enabled = false;
				_buttonsToReEnable.Add(button);
			}
		}
	}

	public void ReenableButtons()
	{
		foreach(var button in _buttonsToReEnable)
		{
			button.enabled = true;
		}
		_buttonsToReEnable.Clear();
	}

	private void SetPowerupButtonsEnabled(bool enabled)
	{
		linearPowerup.powerupButton.enabled = enabled;
		radialPowerup.powerupButton.enabled = enabled;
		rainbowPowerup.powerupButton.enabled = enabled;
		if(storePowerup != null)
		{
			storePowerup.powerupButton.enabled = enabled;
		}
	}
	
	/// <summary>
	/// Needs a loaded board model, so it holds only after Construct found board info.
	/// </summary>
	public bool Condition_IsHardLevel()
	{
		return GlobalGameDataManager.M3GlobalData.IsHardBoard(_boardModel.GetGUID());
	}
}
