using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Starts the game as the player does and types its commands.</summary>
public abstract class GameTest : EngineTest
{
    protected readonly List<string> log = new List<string>();

    protected GameTest()
    {
        // The event is static, so the handler is removed in Dispose; otherwise old tests would
        // keep filling their lists.
        Application.logMessageReceived += Record;
    }

    private void Record(string condition, string stackTrace, LogType type) => log.Add(condition);

    protected static void Start(string scene)
    {
        Scenes.Register();
        Scenes.Boot();
        SceneManager.LoadScene(scene);
        Engine.Step(1f / 60f);
    }

    /// <summary>Runs the player's commands, letting a frame pass after each one and the game time a `wait` asks for.</summary>
    protected static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            // A frame always runs after each command. Only a returned time later than now runs the
            // game further.
            float until = Program.Run(command);
            Engine.Step(1f / 60f);
            if (until > Time.time) Engine.Run(until - Time.time);
        }
    }

    /// <summary>Steps frames in real time until the condition holds (the server answers on its own threads).</summary>
    protected static void RunUntil(System.Func<bool> condition, float realSeconds = 10f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // The wall-clock limit bounds the loop, and the 2 ms sleep gives the server threads time
        // to answer.
        while (!condition() && clock.Elapsed.TotalSeconds < realSeconds)
        {
            Engine.Step(1f / 60f);
            System.Threading.Thread.Sleep(2);
        }
        Xunit.Assert.True(condition(), "timed out; the screen shows:\n" + ScreenText.Describe());
    }

    /// <summary>
    /// A missing object gives null instead of throwing.
    /// </summary>
    protected static T Find<T>(string name) where T : Component => GameObject.Find(name)?.GetComponent<T>();

    public override void Dispose()
    {
        Application.logMessageReceived -= Record;
        base.Dispose();
    }
}
