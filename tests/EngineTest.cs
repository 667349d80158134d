using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the engine stand-in from nothing, as a fresh run of the game would.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        // Engine and game statics outlive each test, so they are cleared here. For the same
        // reason, parallel runs are disabled.
        Engine.Reset();
        Transcriber.SessionID = null;
        typeof(UGSInitializer).GetProperty(nameof(UGSInitializer.ServicesInitialized)).SetValue(null, false);
    }

    public virtual void Dispose() => Engine.Reset();
}
