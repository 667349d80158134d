namespace CharacterAnimation
{
    /// <summary>
    /// Represents if the response is to Attack or to Retreat
    /// </summary>
    public enum StanceState
    {
        /// <summary>
        /// Defensive is 0, so a default-initialized value reads as Defensive.
        /// </summary>
        Defensive,
        Vulnerable
    }
}
