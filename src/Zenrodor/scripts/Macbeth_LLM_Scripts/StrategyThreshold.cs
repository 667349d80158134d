/*
 * Inspector rows binding a strategy name to a threshold or dialogue lines.
 */
using System;

[Serializable]
public class StrategyThreshold
{
    public string strategyName;
    public float threshold;
}

[Serializable]
public class StrategyDialogues
{
    public string strategyName;
    public System.Collections.Generic.List<string> dialogues;
}
