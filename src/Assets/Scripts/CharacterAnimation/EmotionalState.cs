namespace CharacterAnimation
{
    /// <summary>
    /// Represents the emotional state of the character (e.g., Agitated vs Calm).
    /// </summary>
    public enum EmotionalState
    {
        /// <summary>
        /// Agitated is 0, so a default-initialized value is Agitated, not Calm.
        /// </summary>
        Agitated,
        Calm
    }
}
