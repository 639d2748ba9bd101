/*
 * Holds the migration lookup tables: subtask counts, task-to-board mapping, linear task order and
 * deleted-task replacements.
 */
using System.Collections.Generic;

namespace Mitosis
{
public class MigrationDataModel
{
	public Dictionary<string, int> TaskSubtaskCount;
	public Dictionary<string, string> TaskToBoardMapping;
	public List<string> LinearizedTasks;
	public Dictionary<string, string> DeletedTasks;

	public MigrationDataModel()
	{
	}
}
}
