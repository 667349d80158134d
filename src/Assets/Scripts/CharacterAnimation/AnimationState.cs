namespace CharacterAnimation
{
    /// <summary>
    /// Represents the high-level animation state (Locomotion).
    /// </summary>
    public enum AnimationState
    {
        /// <summary>
        /// Idle is 0, so an unset field of this type reads as Idle.
        /// </summary>
        Idle,
        Receive,
        Response,
        Walk,
        Special // For performing actions like 'getting shot'
    }
}
