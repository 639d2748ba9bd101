/// <summary>
/// Contract for a goal that exposes its type, name and amount.
/// </summary>
public interface IGoalModel
{
    Match3Constants.GoalType GetGoalType();
    string GetGoalName();
    int GetGoalAmount();
}
