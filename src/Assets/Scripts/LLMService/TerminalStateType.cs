/// <summary>
/// Defines the distinct finite states the character (NPC) can enter.
/// Terminal states correspond to specific animations.
/// </summary>
public enum TerminalStateType
{
    /// <summary>
    /// None is 0, so a default-initialized state reads as None.
    /// </summary>
    None,
    Calm, // Maps to Idle Animation
    Agitated // Maps to Walk Animation
}
