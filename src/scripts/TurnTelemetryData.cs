/*
 * Plain data for one turn, serialized to JSON by TelemetryManager.SendTurnData, which overwrites
 * TurnNumber and Timestamp; the caller fills in the other properties.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TurnTelemetryData
{
    public string SessionId { get; set; }
    public string Timestamp { get; set; }
    public int TurnNumber { get; set; }
    public string PlayerTranscript { get; set; }
    public Dictionary<string, bool> StrategyOutcomes { get; set; }
    public Dictionary<string, bool> CoreBeliefs { get; set; }
    public float EmotionalState { get; set; }
    public string Stance { get; set; }
    public string ReactionTrigger { get; set; }
    public string ReactionJustification { get; set; }
    public string ChosenResponse { get; set; }
}
