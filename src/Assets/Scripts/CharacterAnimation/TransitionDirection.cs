namespace CharacterAnimation
{
    /// <summary>
    /// Represents the direction of an emotional state transition.
    /// </summary>
    public enum TransitionDirection
    {
        /// <summary>
        /// FalseToTrue is 0, so a default-initialized value reads as FalseToTrue.
        /// </summary>
        FalseToTrue,  // e.g., Calm -> Agitated
        TrueToFalse   // e.g., Agitated -> Calm
    }
}
