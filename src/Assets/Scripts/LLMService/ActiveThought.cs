/// <summary>
/// Trait is 0, so a default-initialized category reads as Trait.
/// </summary>
public enum ThoughtCategory
{
    Trait,
    PositiveBelief,
    NegativeBelief,
    Stance
}

/// <summary>
/// A pairing of the logical category bucket and the specific pre-written text block.
/// </summary>
public struct ActiveThought
{
    /// <summary>
    /// A default instance has category Trait, null text and zero intensity.
    /// </summary>
    public ThoughtCategory category;
    public MentalFragment fragment;
}
