/// <summary>
/// Three values for an objective: incomplete, complete or failed.
/// </summary>
public enum ObjectiveState
{
    Incomplete,
    Complete,
    Failed,
}
