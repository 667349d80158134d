/// <summary>
/// Possible results of a strategy attempt, including none detected and hostile.
/// </summary>
public enum StrategyOutcome
{
    SUCCESS,
    FAILURE,
    NONE_DETECTED,
    HOSTILE
}
