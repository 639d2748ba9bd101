/*
 * Builds a task-completion record for the engagement table. A fresh dictionary gets the timestamp,
 * uid and platform from the base data, then zone and task as numbered int value/name pairs and the
 * subtask as char_value_1. Further task counters, the app version and board id follow, tagged with
 * action_type task_complete, and the app id is added last.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class SFTaskEndEventPayload : LogEventPayload
	{
		public override string GetEventTableName()
		{
			return "engagement";
		}

		public SFTaskEndEventPayload ()
		{
			
		}

		public override Dictionary<string, object> GetEventData ()
		{
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			Dictionary<string, object> data = base.GetEventData ();
			SFAnalyticEventUtils.AddEventTimestampToEvent (ref eventData);
			eventData.Add("uid", data["uid"]);
			eventData.Add("platform", data["platform"]);
			eventData.Add("initial_balance", lives);
			eventData.Add("int_value_1", zone);
			eventData.Add("int_name_1","zone");
			eventData.Add("int_value_2", task);
			eventData.Add("int_name_2","task");
			eventData.Add("char_value_1", subTask);
			eventData.Add("char_name_1",  "subtask");
			eventData.Add("quantity", currencyRemaining);
			eventData.Add("app_version", appVersion);
			eventData.Add("balance_free", completedLevels);
			eventData.Add("balance_paid", completedTasks);
			// action_type separates these rows from redeem rows, which share the engagement table.
			eventData.Add("action_type", "task_complete");
			eventData.Add("board_guid", board_guid);
			SFAnalyticEventUtils.AddAppIdToEvent (ref eventData);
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
		public int quantity;
		public string board_guid;
	}
}
