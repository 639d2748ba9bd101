/*
 * Defines the match-three inventory item types with their string keys and display names, and the
 * saved player model that holds tasks, board results, seeded inventory and purchase counters. Task
 * progress flows through paired lists: each update records progress in CompletedTasks and queues
 * the task key in a pending sequence list and a pending UI list for later consumers to drain.
 * Inventory helpers take the enum and forward its ToString() name to the base-class string
 * methods, matching the keys the constructor seeds. Board results keep the best stars and score
 * per board GUID, and difficulty drops to Easy only for paying players on a long enough loss
 * streak.
 */
using System;
using System.Linq;
using Mitosis;
using Mitosis.MatchThreeGame;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Item types for the match-three inventory. Each enum value has a string key (Key) and display
/// names. The inventory in MiderelPlayerModel is keyed by the enum's ToString() name instead.
/// </summary>
public class MiderelInventoryConstants
{
	/// <summary>
	/// Values are cast to and from int (InventoryDataModel._type, Key(int)), so reordering or
	/// inserting members changes what stored numbers mean; for example Crystals is 8 and
	/// Piggy_Bank_Coins is 11.
	/// </summary>
	public enum InventoryItemType
	{
		Misc,
		Coins,
		Lives,
		Radial_Boost,
		Linear_Boost,
		Rainbow_Boost,
		Slingshot_Boost,
		Shuffle_Boost,
		Crystals,
		Infinite_Lives_Boost,
		Starter_Bundle,
		Piggy_Bank_Coins
	};
	
	public const string PIGGY_BANK_CAMPAIGN_ID = "Piggy_Bank_Campaign";
	public const string WEEKEND_PROMO_CAMPAIGN_ID = "Weekend_Promo_Campaign";

	/// <summary>
	/// These three keys are the enum names themselves, so they match both Key() and the enum-name
	/// keys the player model uses; other keys differ from their enum names, e.g. LIVES_KEY is
	/// "Hearts" while the member is Lives.
	/// </summary>
	public static readonly string INFINITE_LIVES_KEY = InventoryItemType.Infinite_Lives_Boost.ToString();
	public static readonly string STARTER_BUNDLE_KEY = InventoryItemType.Starter_Bundle.ToString();
	public static readonly string PIGGY_BANK_KEY = InventoryItemType.Piggy_Bank_Coins.ToString();

	public const string COIN_KEY = "Coins";
	public const string LIVES_KEY = "Hearts";
	public const string CRYSTALS_KEY = "Crystals";
	public const string MISC_KEY = "misc";
	
	public const string RADIAL_BOOST_KEY = "radial_boost";
	public const string RAINBOW_BOOST_KEY = "rainbow_boost";
	public const string LINEAR_BOOST_KEY = "linear_boost";
	public const string SLINGSHOT_BOOST_KEY = "slingshot_boost";
	public const string SHUFFLE_BOOST_KEY = "shuffle_boost";

	// strong typed string key
	public static string Key(int typeInt)
	{
		// An int with no matching member still casts without error and falls through to MISC_KEY,
		// e.g. Key(42) returns "misc".
		return Key((InventoryItemType)typeInt);
	}
	
	public static string Key(InventoryItemType type)
	{
		// Starts as MISC_KEY so Misc and any value outside the switch return "misc".
		string retVal = MISC_KEY;
		switch (type)
		{
			case InventoryItemType.Misc:
				break;
			case InventoryItemType.Coins:
				retVal = COIN_KEY;
				break;
			case InventoryItemType.Lives:
				retVal = LIVES_KEY;
				break;
			case InventoryItemType.Radial_Boost:
				retVal = RADIAL_BOOST_KEY;
				break;
			case InventoryItemType.Linear_Boost:
				retVal = LINEAR_BOOST_KEY;
				break;
			case InventoryItemType.Rainbow_Boost:
				retVal = RAINBOW_BOOST_KEY;
				break;
			case InventoryItemType.Slingshot_Boost:
				retVal = SLINGSHOT_BOOST_KEY;
				break;
			case InventoryItemType.Shuffle_Boost:
				retVal = SHUFFLE_BOOST_KEY;
				break;
			case InventoryItemType.Crystals:
				retVal = CRYSTALS_KEY;
				break;
			case InventoryItemType.Infinite_Lives_Boost:
				retVal = InventoryItemType.Infinite_Lives_Boost.ToString();
				break;
			case InventoryItemType.Starter_Bundle:
				retVal = InventoryItemType.Starter_Bundle.ToString();
				break;
			case InventoryItemType.Piggy_Bank_Coins:
				retVal = InventoryItemType.Piggy_Bank_Coins.ToString();
				break;
		}

		return retVal;
	}

	// strong typed string key
	public static InventoryItemType KeyFromString(string strType)
	{
		// Matching is exact and case-sensitive, and null, empty or unknown input yields Misc. All
		// keys are distinct, so at most one check matches and KeyFromString(Key(t)) returns t for
		// every member. "Hearts" maps to Lives, while "Lives" gives Misc.
		InventoryItemType type = InventoryItemType.Misc;
		if (!string.IsNullOrEmpty(strType))
		{
			if (strType.Equals(MiderelInventoryConstants.COIN_KEY))
				type = InventoryItemType.Coins;
			if (strType.Equals(MiderelInventoryConstants.LIVES_KEY))
				type = InventoryItemType.Lives;
			if (strType.Equals(MiderelInventoryConstants.RADIAL_BOOST_KEY))
				type = InventoryItemType.Radial_Boost;
			if (strType.Equals(MiderelInventoryConstants.LINEAR_BOOST_KEY))
				type = InventoryItemType.Linear_Boost;
			if (strType.Equals(MiderelInventoryConstants.RAINBOW_BOOST_KEY))
				type = InventoryItemType.Rainbow_Boost;
			if (strType.Equals(MiderelInventoryConstants.SLINGSHOT_BOOST_KEY))
				type = InventoryItemType.Slingshot_Boost;
			if (strType.Equals(MiderelInventoryConstants.SHUFFLE_BOOST_KEY))
				type = InventoryItemType.Shuffle_Boost;
			if (strType.Equals(MiderelInventoryConstants.CRYSTALS_KEY))
				type = InventoryItemType.Crystals;
			if (strType.Equals(InventoryItemType.Infinite_Lives_Boost.ToString()))
				type = InventoryItemType.Infinite_Lives_Boost;
			if (strType.Equals(InventoryItemType.Starter_Bundle.ToString()))
				type = InventoryItemType.Starter_Bundle;
			if (strType.Equals(InventoryItemType.Piggy_Bank_Coins.ToString()))
				type = InventoryItemType.Piggy_Bank_Coins;
		}

		return type;
	}
	
	public static string GetItemDisplayName(InventoryItemType type)
	{
		// Singular labels exist only for Coins through Crystals; Misc and the last three types
		// return an empty string.
		string retVal = string.Empty;
		switch (type)
		{
			case InventoryItemType.Misc:
				break;
			case InventoryItemType.Coins:
				retVal = "Coin";
				break;
			case InventoryItemType.Lives:
				retVal = "Heart";
				break;
			case InventoryItemType.Radial_Boost:
				retVal = "Radial Bomb";
				break;
			case InventoryItemType.Linear_Boost:
				retVal = "Linear Bomb";
				break;
			case InventoryItemType.Rainbow_Boost:
				retVal = "Rainbow Star Bomb";
				break;
			case InventoryItemType.Slingshot_Boost:
				retVal = "Slingshot";
				break;
			case InventoryItemType.Shuffle_Boost:
				retVal = "Shuffle";
				break;
			case InventoryItemType.Crystals:
				retVal = "Crystal";
				break;
		}

		return retVal;
	}	
	
	public static string GetPluralItemDisplayName(InventoryItemType type)
	{
		// Coins, Lives and Crystals reuse the key constants as plural labels, so Lives shows as
		// "Hearts"; types without a case return an empty string.
		string retVal = string.Empty;
		switch (type)
		{
			case InventoryItemType.Misc:
				break;
			case InventoryItemType.Coins:
				retVal = COIN_KEY;
				break;
			case InventoryItemType.Lives:
				retVal = LIVES_KEY;
				break;
			case InventoryItemType.Radial_Boost:
				retVal = "Radial Bombs";
				break;
			case InventoryItemType.Linear_Boost:
				retVal = "Linear Bombs";
				break;
			case InventoryItemType.Rainbow_Boost:
				retVal = "Rainbow Star Bombs";
				break;
			case InventoryItemType.Slingshot_Boost:
				retVal = "Slingshots";
				break;
			case InventoryItemType.Shuffle_Boost:
				retVal = "Shuffles";
				break;
			case InventoryItemType.Crystals:
				retVal = CRYSTALS_KEY;
				break;
		}

		return retVal;
	}
}

namespace Mitosis
{
	// This is a smart player model only because it is instantiated as a regular class, and NOT an actual MonoBehaviour component
	// This should not retain references to classes that would require a copy of its own
	
	public class MiderelPlayerModel : BasePlayerModel, ITaskDataProvider, IBoardDataProvider
	{
		public const int RATE_US_LEVEL_REQUIREMENT = 10;
		public const int RATE_US_COIN_REQUIREMENT = 100;
		public const int RATE_US_COOLDOWN_MINUTES = 60;

		/// <summary>
		/// Keys of tasks in progress; MarkTaskUnlocked adds entries and MarkTaskCompleted removes
		/// them.
		/// </summary>
		[JsonConverter(typeof(TaskSubtaskConverter))]
		public List<string> CurrentTasks { get; set; }
		
		/// <summary>
		/// Maps a task key to the number of its subtasks done, i.e. the highest completed subtask
		/// index plus one; see AddToCompletedTasks.
		/// </summary>
		[JsonConverter(typeof(TaskCompleteModelConverter))]
		public Dictionary<string, int> CompletedTasks { get; set; }
		
		/// <summary>
		/// Filled by both UpdateTaskProgress and MarkTaskCompleted; GetZoneForPendingOrCurrentTask
		/// reads the zone from its last non-empty entry.
		/// </summary>
		[JsonConverter(typeof(PendingCompletedTaskUIModelConverter))]
		public List<string> PendingCompletedTaskSequences { get; set; }
		
		[JsonConverter(typeof(TaskModelConverter))]
		public List<string> PendingUnlockTaskSequences { get; set; }
		
		[JsonConverter(typeof(PendingCompletedTaskUIModelConverter))]
		public List<string> PendingCompletedTaskUI { get; set; }
		
		[JsonConverter(typeof(TaskModelConverter))]
		public List<string> PendingSubTaskProgressUI { get; set; }
		
		[JsonConverter(typeof(TaskModelConverter))]
		public List<string> PendingUnlockTaskUI { get; set; }
		
		
		public string CurrentActiveQuestGUID { get; set; }
		public string PendingCompletedQuestGUID { get; set; }
		public string LastCompletedTaskCached { get; set; }
		public string LastCompletedSubtaskCached { get; set; }
		public string InitialTask { get; set; }

		
		/// <summary>
		/// Keyed by board GUID; each value holds the best stars and score reached, as kept by
		/// CompleteBoard.
		/// </summary>
		public Dictionary<string, BoardCompleteModel> CompletedBoards { get; private set; }
		
		public string CurrentActiveBoardGUID { get; set; }

		public Match3Constants.GameResults lastGameResults { get; set; }
		
		/// <summary>
		/// Not written to JSON, so it restarts at zero on each load; PersistentLossStreak is the
		/// saved counter and the one GetDifficulty reads.
		/// </summary>
		[JsonIgnore]
		public int LossStreak;

		public bool IsWaitingForLevelResultForHeart;
		
		/// <summary>
		/// Set at construction; a loaded save that carries the field replaces it.
		/// </summary>
		public DateTime RateUsCooldownTimestamp = DateTime.UtcNow;
		
		// Packs and “Other”
		public bool Paid { get; set; } // Indicates if the player has made an in-app purchase.
		public int PersistentLossStreak { get; set; }
		public int DailyBonusStreak { get; set; }
		public string FullLivesETA{ get; set; }
		public float MoneySpent { get; set; }
		public int NumberOfPurchases { get; set; }
		public ulong PaidCoinsObtained { get; set; }
		public ulong FreeCoinsObtained { get; set; }
		public int NumberOfRedemptions { get; set; }
		public ulong CoinsPaid { get; set; }
		public int LevelsCompleted { get; set; }
		public int LevelsAttempted { get; set; }
		public int LevelReplays { get; set; }
		public int StarsCollected { get; set; }
		public int CurrentZone { get; set; }
		public CampaignModel piggybankCampaign;
		public CampaignModel WeekendPromoCampaign;
		public DateTime PromoActiveTimestamp = DateTime.MinValue;

		public bool MigratedToLinear = false;
		public int PromoProgress = 0;
		public int PromoMilestoneProgress = 0;
		
		// these promotion pieces can't use the statuses outline in task system, because they are change to be
		// independent from task priority. and they're not proper to use current task system resource.
		// so don't waste time refactor tasksys promotion part again
		// set default value is to avoid old save don't have this field
		public int PendingPromoLoss = 0;
		public bool PendingPromoWin = false;
		public bool PendingPromoMilestone = false;
	

		/// <summary>
		/// Creates empty task and board collections, then seeds the inventory under enum-name keys:
		/// 5 Lives, 1200 Coins, default entries for Crystals and the five boosts, and entries built
		/// with arguments 1, 1 and 30000 for infinite lives, the starter bundle and the piggy bank.
		/// </summary>
		public MiderelPlayerModel()
		{
			CurrentTasks = new List<string>();
			CompletedTasks = new Dictionary<string, int>();
			PendingCompletedTaskSequences = new List<string>();
			PendingUnlockTaskSequences = new List<string>();

			PendingCompletedTaskUI = new List<string>();
			PendingSubTaskProgressUI = new List<string>();
			PendingUnlockTaskUI = new List<string>();

			CompletedBoards = new Dictionary<string, BoardCompleteModel>();
			CurrentActiveBoardGUID = string.Empty;
			CurrentActiveQuestGUID = string.Empty;
			PendingCompletedQuestGUID = string.Empty;
			lastGameResults = new Match3Constants.GameResults();
			// The same root task that GetCurrentTasksProcedurally starts from.
			InitialTask = "1.0";
			CurrentZone = 0;
			MigratedToLinear = false;
			Paid = false;
			PersistentLossStreak = 0;
				
			// give inventory to player on creation
			InventoryDataModel inventoryData = new InventoryDataModel();
			inventoryData._amount = 5;
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Lives;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Lives.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._amount = 1200; // 1200 so that new players have the new store at full levels
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Coins;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Coins.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Crystals;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Crystals.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Radial_Boost;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Radial_Boost.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Rainbow_Boost;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Rainbow_Boost.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Linear_Boost;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Linear_Boost.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Slingshot_Boost;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost.ToString(), inventoryData);

			inventoryData = new InventoryDataModel();
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Shuffle_Boost;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost.ToString(), inventoryData);

			inventoryData = new InventoryDataModel(1);
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost.ToString(),
				inventoryData);
			
			inventoryData = new InventoryDataModel(1);
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Starter_Bundle;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Starter_Bundle.ToString(),
				inventoryData);

			ulong piggyBankSize = 30000;
			inventoryData = new InventoryDataModel(piggyBankSize);
			inventoryData._type = (int)MiderelInventoryConstants.InventoryItemType.Piggy_Bank_Coins;
			InventoryData.Add(MiderelInventoryConstants.InventoryItemType.Piggy_Bank_Coins.ToString(),inventoryData);

			// Timed entries exist for Lives and infinite lives; both use enum-name keys, since
			// INFINITE_LIVES_KEY equals Infinite_Lives_Boost.ToString().
			TimedInventoryData.EntryMap.Add(MiderelInventoryConstants.InventoryItemType.Lives.ToString(), new TimedInventoryDataEntry(MiderelInventoryConstants.InventoryItemType.Lives.ToString()));
			TimedInventoryData.EntryMap.Add(MiderelInventoryConstants.INFINITE_LIVES_KEY, new TimedInventoryDataEntry(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost.ToString()));
		}
		
		/// <summary>
		/// Rebuilds the active task list from task data instead of the saved CurrentTasks by
		/// walking the unlock graph depth-first from "1.0". A task whose subtasks are all done is
		/// passed through and its unlock tasks are pushed. An unfinished task whose dependencies
		/// are all done is collected once, and an unfinished task with pending dependencies is
		/// dropped.
		/// </summary>
		public List<string> GetCurrentTasksProcedurally()
		{
			Dictionary<string, bool> validTaskFilter = new Dictionary<string, bool>();
			List<string> allValidTasks = new List<string>();
			Stack<string> iterStack = new Stack<string>();

			string initialTaskToStart = "1.0";
			iterStack.Push(initialTaskToStart);

			while (iterStack.Count > 0)
			{
				string currTask = iterStack.Pop();
				var currTaskValue = GlobalGameDataManager.MetaTasksModel.FindTask(currTask);

				// Completed tasks are not recorded in validTaskFilter, so one reachable by several
				// unlock paths is expanded each time it is reached.
				if (currTaskValue.AllSubTasksComplete(this))
				{
					for (int i = 0; i < currTaskValue.UnlockTasks.Count; i++)
					{
						// The stack pops the last pushed unlock first: if "1.0" is complete and
						// unlocks "1.1" then "1.2", "1.2" is examined and, if valid, listed before
						// "1.1".
						iterStack.Push(currTaskValue.UnlockTasks[i].Key);
					}
				}
				else if (currTaskValue.AllDependenciesComplete(this) && !validTaskFilter.ContainsKey(currTask))
				{
					// Find all tasks that we can unlock
                    validTaskFilter.Add(currTask, true);
                    allValidTasks.Add(currTask);
				}
			}
			
			return allValidTasks;
		}
		
		/// <summary>
		/// Picks the zone from the first part of a task key. Pending completed sequences take
		/// priority over current tasks, and with neither the base LastLoadedZone is used. Within a
		/// list the last non-empty key decides, e.g. pending ["2.3", "3.1"] gives "Zone_3", and
		/// "Zone_1" remains only if every examined key is empty.
		/// </summary>
		public string GetZoneForPendingOrCurrentTask()
		{
			string zoneName = "Zone_1";

			//calculate from pending completed tasks
			if (PendingCompletedTaskSequences != null && PendingCompletedTaskSequences.Count > 0)
			{
				foreach (string taskName in PendingCompletedTaskSequences)
				{
					if (!string.IsNullOrEmpty(taskName))
					{
						string[] taskParts = taskName.Split('.');
						if (taskParts.Length > 0)
						{
							zoneName = "Zone_" + taskParts[0];
						}
					}
				}
			}
			//calculate from current tasks
			else if (CurrentTasks != null && CurrentTasks.Count > 0)
			{
				foreach (string taskName in CurrentTasks)
				{
					// The zone comes from the key of the task FindTask returns, not from the
					// stored string.
					var task = GlobalGameDataManager.MetaTasksModel.FindTask(taskName);
					if (!string.IsNullOrEmpty(task.Key))
					{
						string[] taskParts = task.Key.Split('.');
						if (taskParts.Length > 0)
						{
							zoneName = "Zone_" + taskParts[0];
						}
					}
				}
			}
			//calculate from last loaded zone
			else
			{
				zoneName = LastLoadedZone;
			}

			return zoneName;
		}

		/// <summary>
		/// The enum overloads below key the inventory by the enum name (for example "Lives"), not
		/// by MiderelInventoryConstants.Key ("Hearts").
		/// </summary>
		public ulong Amount(MiderelInventoryConstants.InventoryItemType type)
		{
			return Amount(type.ToString());
		}

		public ulong PaidAmount(MiderelInventoryConstants.InventoryItemType type)
		{
			return PaidAmount(type.ToString());
		}
		
		public ulong TotalAmount(MiderelInventoryConstants.InventoryItemType type)
		{
			return TotalAmount(type.ToString());
		}

		public ulong UsedAmount(MiderelInventoryConstants.InventoryItemType type)
		{
			return UsedAmount(type.ToString());
		}

		public ulong UsedPaidAmount(MiderelInventoryConstants.InventoryItemType type)
		{
			return UsedPaidAmount(type.ToString());
		}

		public ulong TotalUsedAmount(MiderelInventoryConstants.InventoryItemType type)
		{
			return TotalUsedAmount(type.ToString());
		}

		public void IncreaseAmount(MiderelInventoryConstants.InventoryItemType type, ulong amount)
		{
			IncreaseAmount(type.ToString(), amount);
		}
		
		public void IncreasePaidAmount(MiderelInventoryConstants.InventoryItemType type, ulong amount)
		{
			IncreasePaidAmount(type.ToString(), amount);
		}

		public void DecreaseAmount(MiderelInventoryConstants.InventoryItemType type, ulong amount)
		{
			DecreaseAmount(type.ToString(), amount);
		}
		
		public bool IsAtMax(MiderelInventoryConstants.InventoryItemType type)
		{
			return IsAtMax(type.ToString());
		}
		
		/// <summary>
		/// Adds the step once; repeated calls leave the list unchanged.
		/// </summary>
		public void CompleteFTUEStep(string stepKey)
		{
			if (!CompletedFTUESteps.Contains(stepKey))
			{
				CompletedFTUESteps.Add(stepKey);
			}
		}

		public bool IsFTUEStepCompleted(string stepKey)
		{
			// A null or empty step key counts as already completed, so a step without a key never
			// blocks.
			if (string.IsNullOrEmpty(stepKey)) return true;
			return CompletedFTUESteps.Contains(stepKey);
		}

		public void SaveGameResults(Match3Constants.GameResults results)
		{
			// Overwrites the previous results; RestartMatch3Task reapplies whatever is stored
			// here.
			lastGameResults = results;
		}

		public void AddToCurrentTasks(string taskKey)
		{
			if (!CurrentTasks.Contains(taskKey))
			{
				CurrentTasks.Add(taskKey);
			}
		}
		
		public void AddToCompletedTasks(string taskKey, int subtaskIndex)
		{
			// Stores the count of subtasks done as index + 1 and never lowers it: with 3 stored,
			// index 1 leaves 3 (3 <= 1 fails), while index 3 raises it to 4.
			if (!CompletedTasks.ContainsKey(taskKey) || CompletedTasks[taskKey] <= subtaskIndex)
			{
				CompletedTasks[taskKey] = subtaskIndex + 1;
			}
		}

		public void MarkUnlockedSequenceComplete(string taskKey)
		{
			// Removes only the first matching entry; an absent key leaves the list unchanged.
			PendingUnlockTaskSequences.Remove(taskKey);
		}
		
		public void AddTaskToPendingUnlockTaskUI(string taskKey)
		{
			PendingUnlockTaskUI.Add(taskKey);
		}

		public void AddTaskToPendingCompletedSequences(string taskKey)
		{
			PendingCompletedTaskSequences.Add(taskKey);
		}
		
		/// <summary>
		/// Records partial progress: the task stays in CurrentTasks and is queued for the
		/// subtask-progress UI, whereas MarkTaskCompleted queues the completed-task UI and drops
		/// the task from CurrentTasks.
		/// </summary>
		public void UpdateTaskProgress(string taskKey, int subTaskIndex)
		{
			AddTaskToPendingCompletedSequences(taskKey);
			AddTaskToPendingSubTaskProgressUI(taskKey);
			AddToCompletedTasks(taskKey, subTaskIndex);
		}
		
		public void MarkTaskCompleted(string taskKey, int subTaskIndex)
		{
			AddTaskToPendingCompletedSequences(taskKey);
			AddTaskToPendingCompletedTaskUI(taskKey);
			AddToCompletedTasks(taskKey, subTaskIndex);
			CurrentTasks.Remove(taskKey);
		}

		public void MarkTaskUnlocked(string taskKey)
		{
			AddTaskToPendingUnlockSequences(taskKey);
			AddTaskToPendingUnlockTaskUI(taskKey);
			// Appends without the duplicate check that AddToCurrentTasks makes.
			CurrentTasks.Add(taskKey);
		}

		/// <summary>
		/// Sums the Cost of each current task's active subtask and compares it with the total
		/// crystal amount; costs of 30 and 45 need at least 75 crystals. With no or null current
		/// tasks the need is 0 and the result is true.
		/// </summary>
		public bool HasEnoughResourcesForAllActiveTasks()
		{
			ulong minCreditsNeeded = 0;
			
			if (CurrentTasks != null)
			{
				foreach (string taskKey in CurrentTasks)
				{
					var task = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);
					minCreditsNeeded += (ulong) task.GetActiveSubTask().Cost;
				}
			}
			
			return TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals) >= minCreditsNeeded;
		}

		public bool HasPendingUITasks()
		{
			// PendingSubTaskProgressUI is not checked, so subtask progress alone does not count as
			// pending UI.
			if (PendingUnlockTaskUI.Count > 0 || PendingCompletedTaskUI.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Keeps the best stars and best score for a board independently; an entry of 2 stars and
		/// 5000 updated with 3 stars and 4000 becomes 3 stars and 5000.
		/// </summary>
		public void CompleteBoard(string boardGUID, int stars, int score)
		{
			if (!CompletedBoards.ContainsKey(boardGUID))
			{
				CompletedBoards.Add(boardGUID, new BoardCompleteModel(stars, score));
			}
			else
			{
				// BoardCompleteModel is a class, so changing this reference updates the stored
				// entry without writing it back.
				BoardCompleteModel currentEntry = CompletedBoards[boardGUID];
				if (currentEntry.Score < score)
					currentEntry.Score = score;

				if (currentEntry.Stars < stars)
					currentEntry.Stars = stars;
			}
		}

		public bool HasCompletedBoard(string boardGUID)
		{
			return CompletedBoards.ContainsKey(boardGUID);
		}
		
		public bool HasCompletedBoardWithFewerThanThreeStars()
		{
			foreach (var entry in CompletedBoards)
			{
				// True as soon as any board has under three stars; false when no boards are
				// completed.
				if (entry.Value.Stars < 3)
				{
					return true;
				}
			}

			return false;
		}

		public void EnableInfiniteLives()
		{
			// Only raises a zero total to 1, so repeated calls never push it past 1; a larger
			// total is left as is.
			if (TotalAmount(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost) < 1)
			{
				IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost, 1);
			}
		}

		public bool IsInfiniteLivesBoostEnabled()
		{
			return TotalAmount(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost) != 0;
		}

		/// <summary>
		/// Easy requires both a saved loss streak of at least MaxLossStreak and Paid. With
		/// MaxLossStreak 3, a streak of 4 gives Easy for a paying player and Normal otherwise;
		/// CreateBoardTask passes the board's max loss streak.
		/// </summary>
		public Match3Constants.Difficulty GetDifficulty(int MaxLossStreak)
        {
	        Match3Constants.Difficulty difficulty = Match3Constants.Difficulty.Normal;
	        if (PersistentLossStreak >= MaxLossStreak && Paid)
		        difficulty = Match3Constants.Difficulty.Easy;
	        return difficulty;
        }

        #region PrivateMethods

		private void AddTaskToPendingUnlockSequences(string taskKey)
		{
			PendingUnlockTaskSequences.Add(taskKey);
		}

		private void AddTaskToPendingCompletedTaskUI(string taskKey)
		{
			PendingCompletedTaskUI.Add(taskKey);
		}
		
		private void AddTaskToPendingSubTaskProgressUI(string taskKey)
		{
			PendingSubTaskProgressUI.Add(taskKey);
        }

        #endregion    

		/// <summary>
		/// Only the number of completed boards and the coin and crystal totals are compared; other
		/// fields may differ and still count as the same. A model that is not a MiderelPlayerModel is
		/// never treated as different.
		/// </summary>
		public override bool IsCriticalDataDifferent(BasePlayerModel otherModel)
		{
			MiderelPlayerModel otherMiderelModel = otherModel as MiderelPlayerModel;

			// A null model also returns false here.
			if (otherModel == null || otherMiderelModel == null)
				return false;


			if (CompletedBoards.Count != otherMiderelModel.CompletedBoards.Count ||
				TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins) !=
				otherMiderelModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins) ||
				TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals) != otherMiderelModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals)
				)
			{
				return true;
			}

			return false;
		}
	}
}
