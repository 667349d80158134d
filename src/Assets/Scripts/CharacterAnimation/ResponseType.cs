namespace CharacterAnimation
{
    /// <summary>
    /// Represents the valence of the response (e.g., Agreement vs Disagreement).
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// Positive is 0, so a default-initialized value reads as Positive.
        /// </summary>
        Positive,
        Negative
    }
}
