/// <summary>
/// A parameterless callback that returns a bool when a condition is checked.
/// </summary>
internal delegate bool ConditionMethodDelegate();
