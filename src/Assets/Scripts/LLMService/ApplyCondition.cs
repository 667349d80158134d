/// <summary>
/// Defines the conditions under which an emotional modifier should be applied.
/// </summary>
public enum ApplyCondition
{
    /// <summary>
    /// Always is 0, so an unset condition reads as Always.
    /// </summary>
    Always,
    IfEmotionHigh,
    IfEmotionLow,
    IfControlSlipping,
    IfAuthorityChallenged,
    IfThreatened,
    IfConflicted
}
