/*
 * Holds the result of one test run, including per-strategy use counts and summed emotional impact,
 * and turns it into a one-line summary. BatchTestReport holds totals across many runs and formats
 * them as a multi-line text report.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;

[System.Serializable]
public class TestResult
{
    public string ProfileName;
    public TerminalStateType FinalOutcome;
    public float FinalEmotionalState;
    public int TurnsTaken;
    public List<string> LogMessages = new List<string>();
    
    // Strategy Analytics
    public Dictionary<string, (int count, float totalImpact)> StrategyStats = new Dictionary<string, (int, float)>();

    /// <summary>
    /// Ignores null, empty and "none_detected" names. Otherwise it adds one to the count and adds
    /// the impact to the running total. For example, tracking "x" with 0.2 and then with -0.5
    /// stores (2, -0.3).
    /// </summary>
    public void TrackStrategy(string strategyName, float emotionalImpact)
    {
        if (string.IsNullOrEmpty(strategyName) || strategyName == "none_detected") return;

        if (StrategyStats.ContainsKey(strategyName))
        {
            var current = StrategyStats[strategyName];
            StrategyStats[strategyName] = (current.count + 1, current.totalImpact + emotionalImpact);
        }
        else
        {
            StrategyStats[strategyName] = (1, emotionalImpact);
        }
    }

    public string GetMostImpactfulStrategy()
    {
        if (StrategyStats.Count == 0) return "None";
        // Return strategy with highest absolute magnitude of impact
        var best = StrategyStats.OrderByDescending(x => System.Math.Abs(x.Value.totalImpact)).First();
        return $"{best.Key} (Impact: {best.Value.totalImpact:F2})";
    }

    public override string ToString()
    {
        return $"Result: {FinalOutcome} in {TurnsTaken} turns. Emotion: {FinalEmotionalState:F2}. MVP Strategy: {GetMostImpactfulStrategy()}";
    }
}

public class BatchTestReport
{
    public int TotalRuns;
    public int SuccessCalm;
    public int SuccessAgitated;
    public int Timeouts;
    public float AverageTurns;
    public List<string> StrategySummaries = new List<string>();

    /// <summary>
    /// AverageTurns and the counts are only read here. They must be filled in before this method is
    /// called.
    /// </summary>
    public string FormatReport()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"=== BATCH TEST REPORT ===");
        sb.AppendLine($"Total Runs: {TotalRuns}");
        // Example: 3 calm endings out of 4 runs prints 75.0%. If TotalRuns is 0, the float
        // division gives NaN instead of throwing, and NaN is what gets printed.
        sb.AppendLine($"Calm Endings: {SuccessCalm} ({(float)SuccessCalm / TotalRuns * 100:F1}%)");
        sb.AppendLine($"Agitated Endings: {SuccessAgitated} ({(float)SuccessAgitated / TotalRuns * 100:F1}%)");
        sb.AppendLine($"Timeouts: {Timeouts}");
        sb.AppendLine($"Avg Turns: {AverageTurns:F1}");
        sb.AppendLine($"--- Strategies ---");
        foreach (var s in StrategySummaries) sb.AppendLine(s);
        return sb.ToString();
    }
}
