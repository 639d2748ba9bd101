/*
 * Builds the taskStart event by adding zone, task, subtask, lives, progress counters and remaining
 * currency to the base payload's dictionary.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class TaskStartEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "taskStart";
		}

		public TaskStartEventPayload()
        {
			
        }
		
		public override Dictionary<string, object> GetEventData()
		{
			// Every key here must be absent from the base dictionary, or Dictionary.Add throws.
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("zone", zone);
			eventData.Add("task", task);
			eventData.Add("subTask", subTask);
			eventData.Add("lives", lives);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("completedTasks", completedTasks);
			eventData.Add("currencyRemaining", currencyRemaining);

			return eventData;
		}

		public int zone;
        public int task;
        public int subTask;
        public int lives;
        public int completedLevels;
        public int completedTasks;
		public int currencyRemaining;
	}
}
