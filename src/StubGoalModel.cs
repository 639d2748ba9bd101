/*
 * Goal model with a fixed name and amount. Type is never assigned, so GetGoalType returns
 * CollectGems, the enum's zero value.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class StubGoalModel : IGoalModel
{
    Match3Constants.GoalType Type;
    string Name = "Red";
    int Amount = 10;

    public StubGoalModel()
    {
    }

    public Match3Constants.GoalType GetGoalType()
    {
        return Type;
    }

    public string GetGoalName()
    {
        return Name;
    }

    public int GetGoalAmount()
    {
        return Amount;
    }
}
