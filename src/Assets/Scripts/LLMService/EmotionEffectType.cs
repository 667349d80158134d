/// <summary>
/// Defines how an emotion value should be modified.
/// </summary>
public enum EmotionEffectType
{
    /// <summary>
    /// AddAmount is 0, so an unset effect type reads as AddAmount.
    /// </summary>
    AddAmount,
    MultiplyScalar,
    SetValue
}
