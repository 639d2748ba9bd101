using System.Collections.Generic;
using Mitosis.DecoratorMetaGame;

namespace Mitosis
{
public class MiderelSaveDataMigrationManager : BaseManager<MiderelSaveDataMigrationManager>
{
	/// <summary>
	/// Pairs a save version string with the step that upgrades a save of exactly that version.
	/// </summary>
	public class MigrateFunc
	{
		public string Version;
		public System.Action<MiderelPlayerModel> Migrate;

		public MigrateFunc(string version, System.Action<MiderelPlayerModel> func)
		{
			Version = version;
			Migrate = func;
		}
	}

    public MigrationDataModel MigrationData = new MigrationDataModel();
    public TaskToBoardConversion TaskToBoard = new TaskToBoardConversion();

	private List<MigrateFunc> MigrationFunctions = new List<MigrateFunc>();

	public MiderelSaveDataMigrationManager()
	{
	}

	public static void Initialize()
	{
		Instance.CustomInitialize();
	}

	/// <summary>
	/// Order matters: each step sets the save version to the next one, so the loop can run 0.4,
	/// 0.5, 0.6 in turn on one save in a single pass. 0.6 and 0.7 share one step that jumps
	/// straight to 0.8.
	/// </summary>
	protected void CustomInitialize()
    {
		MigrationFunctions.Add(new MigrateFunc("0.4", MigrateFromV04));
		MigrationFunctions.Add(new MigrateFunc("0.5", MigrateFromV05));
		MigrationFunctions.Add(new MigrateFunc("0.6", MigrateFromV06and07));
		MigrationFunctions.Add(new MigrateFunc("0.7", MigrateFromV06and07));
    }

    protected override void CustomDispose()
    {
    }

    public void MigratePlayerData(ref MiderelPlayerModel player)
    {
        // Mapping data is reloaded on every call, replacing whatever was held before.
        MigrationData = AssetManager.LoadJson<MigrationDataModel>("commondata", "SaveMigrationData");

		foreach (MigrateFunc func in MigrationFunctions)
		{
			// Only an exact match runs; a version with no entry is left untouched and simply
			// stamped with the app version below.
			if(func.Version.Equals(player.ClientSaveDataVersion))
			{
				func.Migrate(player);
			}
		}

		// If the active board is already complete, move to the first playable board not yet
		// completed; if every board is done, the active board stays as it was.
		if (player.CompletedBoards.ContainsKey(player.CurrentActiveBoardGUID))
		{
			string nextBoardGuid = string.Empty;
			IGameGlobalModel M3Globals = GlobalGameDataManager.M3GlobalData;
			for (int i = 0; i < M3Globals.GetPlayableBoards().Count; i++)
			{
				if (!player.CompletedBoards.ContainsKey(M3Globals.GetPlayableBoards()[i]))
				{
					nextBoardGuid = M3Globals.GetPlayableBoards()[i];
					break;
				}
			}

			if(!string.IsNullOrEmpty(nextBoardGuid))
			{
				player.CurrentActiveBoardGUID = nextBoardGuid;
			}
		}

		// Some people have no tasks (usually due to error from missing migration data) but HAVE completed tasks. In that case, just
		// adjust current tasks accordingly.
		if(player.CurrentTasks.Count == 0 && player.CompletedTasks.Count > 0)
		{
			player.CurrentTasks = player.GetCurrentTasksProcedurally();
		}

		// Stamped last so a save runs each step at most once.
		player.ClientSaveDataVersion = UnityEngine.Application.version;
    }

	/// <summary>
	/// Turns the old tree of tasks into one linear order, marking everything before the player's
	/// furthest point as done.
	/// </summary>
	private void MigrateFromV04(MiderelPlayerModel player)
	{
		if(!player.MigratedToLinear)
		{
			// Sort the task keys so they are in (index)(subIndex) order.
			player.CurrentTasks.Sort(SortTaskValueAscending);

			// Identify the "completion threshold" for the task tree up to which tasks should be completed.
			int completedSublevel = 0;
			foreach (KeyValuePair<string, int> task in player.CompletedTasks)
			{
				string taskKey = task.Key;
				int subTaskIndex = task.Value;

				for (int i = 0; i < GlobalGameDataManager.MetaTasksModel.ZoneTasks.Count; i++) 
				{
					DecoratorMetaTaskModel taskData = GlobalGameDataManager.MetaTasksModel.ZoneTasks[i];
					if (taskData != null && taskData.TaskID.Key.Equals(taskKey) ) 
					{
						// Completed values count subtasks, so the last one done has index value
						// minus 1; a value of 3 gives key "taskKey.2".
						string linearIndex = taskData.Key + "." + (subTaskIndex - 1);
						// IndexOf gives -1 when the key is missing, so the +1 makes that 0 and it
						// never raises the threshold.
						int location = MigrationData.LinearizedTasks.IndexOf(linearIndex) + 1;
						if(location > completedSublevel)
						{
							completedSublevel = location;
						}
						break;
					} 
				}
			}

			// For each known task, calculate if it is prior to the task tree threshold. If it is, all subtasks need to be
			// marked as completed since the old model only contained the highest subtask index completed. Note that we don't
			// know how many stars or points the player earned on each subtask, so we just assume they'll get 100 and won't
			// fail out of any new missions.
			foreach (DecoratorMetaTaskModel task in GlobalGameDataManager.MetaTasksModel.ZoneTasks) 
			{
				if (task != null && MigrationData.TaskSubtaskCount.ContainsKey(task.Key))
				{
					bool alreadyCompleted = player.CompletedTasks.ContainsKey(task.Key);
					for (int i = 0; i < MigrationData.TaskSubtaskCount[task.Key]; i++)
					{
						string taskSubtaskKey = task.Key + "." + i;
						int taskPosition = MigrationData.LinearizedTasks.IndexOf(taskSubtaskKey) + 1;
						// A task already in the completed list is skipped, so its recorded
						// progress is never overwritten.
						if(taskPosition > 0 && taskPosition <= completedSublevel && !alreadyCompleted)
						{
							player.AddToCompletedTasks(task.Key, i);
							MigrateScore(taskSubtaskKey, 3, 100);
						}
					}
				}
			}

			// Process the remaining current tasks already in progress so they align with the linearized version. Any tasks
			// that came before their current task index need to flagged as complete, if they previously never knew they
			// existed. Note that we don't know how many stars or points the player earned on each subtask, so we just
			// assume they'll get 100 and won't fail out of any new missions.
			int currentTaskIndex = 0;
			if(player.CurrentTasks.Count > 0)
			{
				// Taken before the loops, so the single task kept afterwards is the first after
				// sorting.
				var migrationTaskKey = player.CurrentTasks[0];

				foreach(string taskKey in player.CurrentTasks)
				{
					string subtaskKey = "";
					// A current task with no subtask count in the migration data is skipped.
					if (!MigrationData.TaskSubtaskCount.ContainsKey(taskKey))
					{
						continue;
					}
					for (int i = 0; i < MigrationData.TaskSubtaskCount[taskKey]; i++)
					{
						subtaskKey = taskKey + "." + i;
						if (!player.CompletedTasks.ContainsKey(taskKey) || player.CompletedTasks[taskKey] < i)
						{
							break;
						}
					}

					int location = MigrationData.LinearizedTasks.IndexOf(subtaskKey);
					if (location > currentTaskIndex)
					{
						currentTaskIndex = location;
					}
				}

				foreach(string taskKey in player.CurrentTasks)
				{
					if (!MigrationData.TaskSubtaskCount.ContainsKey(taskKey))
					{
						continue;
					}
					for (int i = 0; i < MigrationData.TaskSubtaskCount[taskKey]; i++)
					{
						string taskSubtaskKey = taskKey + "." + i;
						int taskPosition = MigrationData.LinearizedTasks.IndexOf(taskSubtaskKey) + 1;
						// Strictly below, so the subtask at the player's current point stays open.
						if(taskPosition > 0 && taskPosition < currentTaskIndex)
						{
							player.AddToCompletedTasks(taskKey, i);
							MigrateScore(taskSubtaskKey, 3, 100);
						}
					}
				}

				// Now, clear out all current tasks and migrate to the linearized version.
				player.CurrentTasks.Clear();
				player.CurrentTasks.Add(migrationTaskKey);
			}

			player.MigratedToLinear = true;
			player.ClientSaveDataVersion = "0.5";
		}
	}

	/// <summary>
	/// Orders "task.subtask" keys numerically, so "2.10" comes after "2.9". The order is
	/// ascending. Both parts must parse as integers or Convert throws.
	/// </summary>
	private int SortTaskValueAscending(string v1, string v2)
	{
		string[] task1Split = v1.Split('.');
		string[] task2Split = v2.Split('.');

		int v1Task = System.Convert.ToInt32(task1Split[0]);
		int v1SubTask = System.Convert.ToInt32(task1Split[1]);
		int v2Task = System.Convert.ToInt32(task2Split[0]);
		int v2SubTask = System.Convert.ToInt32(task2Split[1]);

		if(v1Task < v2Task)
		{
			return -1;
		}
		else if(v1Task == v2Task && v1SubTask < v2SubTask)
		{
			return -1;
		}
		else if(v1Task == v2Task && v1SubTask == v2SubTask)
		{
			return 0;
		}

		return 1;
	}

	private void MigrateFromV05(MiderelPlayerModel player)
	{
		string lastPlayedBoardGuid = string.Empty;

		// Always complete the first board, to give the player an easier tutorial pass in case they get stuck.
		player.CompleteBoard(GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[0], 3, 100);

        // Scores gathered by the earlier step and the JSON converters are replayed onto the mapped
        // boards, then cleared so they are applied once.
        foreach(KeyValuePair<string, BoardCompleteModel> pair in TaskToBoard.CompletedTasks)
        {
            string mappedBoardGuid = string.Empty;
            if(MigrationData.TaskToBoardMapping.TryGetValue(pair.Key, out mappedBoardGuid))
            {
                player.CompleteBoard(mappedBoardGuid, pair.Value.Stars, pair.Value.Score);
                lastPlayedBoardGuid = mappedBoardGuid;
            }
        }
		TaskToBoard.CompletedTasks.Clear();
        // The next board follows the last mapped one in dictionary order, not necessarily the
        // furthest board.
        player.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.FindNextPlayableBoardGuid(lastPlayedBoardGuid);

		// In Version 5, we had a fun little experience where the board sequence was completely messed up due to incorrect
		// migration settings. In Version 6, it has been fixed, but we want to make sure those people who played past
		// the mark where we'd know to give them gold are rewarded properly. We collect all the gold here, and then subtract
		// it out from the buggy tasks.
		List<string> completedKeys = new List<string>(player.CompletedTasks.Keys);
		int accumulatedGold = 0;
		foreach(string taskKey in completedKeys)
		{
			int subtaskCount = 0;
			// Here the stored value is read as total gold spent on the task, not a subtask count.
			int subtaskSum = player.CompletedTasks[taskKey];
			var taskModel = GlobalGameDataManager.MetaTasksModel.FindTask(taskKey);
			if (taskModel != null)
			{
				foreach (DecoratorMetaSubTaskModel subtaskModel in taskModel.SubTasks)
				{
					// Subtask costs are paid in order. Example: costs 10, 20, 30 with 35 spent
					// pays 10 and 20, leaving 5; the first subtask that cannot be paid adds the
					// leftover and stops, so 5 is added once here.
					if(subtaskModel.Cost <= subtaskSum)
					{
						subtaskSum -= subtaskModel.Cost;
						++subtaskCount;
					}
					else
					{
						accumulatedGold += subtaskSum;
						break;
					}
				}
			}
			// Replaces the gold total with the number of subtasks paid for.
			player.CompletedTasks[taskKey] = subtaskCount;
		}
		player.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, (ulong)accumulatedGold);

		// Next, calculate which quest we belong to and set it as active.
		foreach(QuestModel questModel in GlobalGameDataManager.MetaQuestsModel.Quests)
		{
			foreach(string taskKey in player.CurrentTasks)
			{
				if(questModel.TaskKeys.Contains(taskKey))
				{
					player.CurrentActiveQuestGUID = questModel.GUID;
					break;
				}
			}
			// Stops at the first quest that owns any current task, and relies on the quest GUID
			// starting empty.
			if(player.CurrentActiveQuestGUID != string.Empty)
			{
				break;
			}
		}

		player.ClientSaveDataVersion = "0.6";
	}

	private void MigrateFromV06and07(MiderelPlayerModel player)
	{
		ClearDeletedTaskIDs(player);
		player.ClientSaveDataVersion = "0.8";
	}

	private void ClearDeletedTaskIDs(MiderelPlayerModel player)
	{
		// Deleted tasks in progress are swapped for their replacements; pending UI and sequence
		// entries are only dropped.
		foreach(KeyValuePair<string, string> pair in MigrationData.DeletedTasks)
		{
			if(player.CurrentTasks.Contains(pair.Key))
			{
				player.CurrentTasks.Remove(pair.Key);
				player.CurrentTasks.Add(pair.Value);
			}
			player.PendingCompletedTaskSequences.Remove(pair.Key);
			player.PendingUnlockTaskSequences.Remove(pair.Key);
			player.PendingCompletedTaskUI.Remove(pair.Key);
			player.PendingSubTaskProgressUI.Remove(pair.Key);
			player.PendingUnlockTaskUI.Remove(pair.Key);
		}
	}

    public void MigrateScore(string taskKey, int stars, int score)
    {
        TaskToBoard.StoreTaskComplete(taskKey, stars, score);
    }
}
}
