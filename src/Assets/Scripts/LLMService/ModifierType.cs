/// <summary>
/// Defines how a trait or belief should be modified.
/// </summary>
public enum ModifierType
{
    /// <summary>
    /// SetTrue is 0, so an unset modifier reads as SetTrue.
    /// </summary>
    SetTrue,
    SetFalse,
    BiasTowardsTrue,
    BiasTowardsFalse
}
