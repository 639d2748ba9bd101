/*
 * Builds the taskComplete event by adding zone, task, subtask, lives, progress counters, remaining
 * currency and board id to the base payload's dictionary.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class TaskEndEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "taskComplete";
		}

		public TaskEndEventPayload()
        {
			
        }
		
		public override Dictionary<string, object> GetEventData()
		{
			// Keys must not clash with those from base.GetEventData, because Add throws on
			// duplicates.
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("zone", zone);
			eventData.Add("task", task);
			eventData.Add("subTask", subTask);
			eventData.Add("lives", lives);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("completedTasks", completedTasks);
			eventData.Add("currencyRemaining", currencyRemaining);
			eventData.Add("board_guid", board_guid);

			return eventData;
		}

		public int zone;
        public int task;
        public int subTask;
        public int lives;
        public int completedLevels;
        public int completedTasks;
        public int currencyRemaining;
        public string appVersion;
		public string board_guid;
	}
}
