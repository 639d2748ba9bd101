/*
 * Builds the event for opening the task dialog by adding the active and completed task counts,
 * completed levels and remaining currency to the base payload's dictionary for the taskDialogOpen
 * table.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class TaskDialogOpenEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "taskDialogOpen";
		}

		public TaskDialogOpenEventPayload()
        {
			
        }
		
		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> eventData = base.GetEventData();
			eventData.Add("activeTasks", activeTasks);
			eventData.Add("completedLevels", completedLevels);
			eventData.Add("completedTasks", completedTasks);
			eventData.Add("currencyRemaining", currencyRemaining);

			return eventData;
		}

		public int activeTasks;
        public int completedLevels;
        public int completedTasks;
		public int currencyRemaining;
	}
}
