namespace SpeechBubble
{
    /// <summary>
    /// Visual shapes for different types of thought/speech.
    /// </summary>
    public enum SpeechBubbleType
    {
        /// <summary>
        /// Square is 0, so a default-initialized bubble type is Square.
        /// </summary>
        Square,
        Octagon,
        Note,
        Stress,
        Yell,
        Think,
        Whisper
    }
}
