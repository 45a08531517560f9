// Test helpers: the scene built through play/Scene.cs as the start does, frames stepped with input, output captured.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The base for all play tests. Console output and GAME_SAVE_DIR are process-wide, which is why
/// parallel runs are switched off above.
/// </summary>
public abstract class Play : IDisposable
{
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;
    /// <summary>
    /// A new folder per instance, so saves never carry over from one test to the next.
    /// </summary>
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected Play()
    {
        Directory.CreateDirectory(saveDir);
        // This is set before Boot, because the scene reads saved bindings at start, as the reboot
        // in KeyConfigTests shows.
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", saveDir);
        // This comes before Boot, so output from the start-up already lands in log.
        Console.SetOut(log);
        Engine.Boot(Scene.Build);
    }

    protected static PlayerManager PM => PlayerManager.Instance;
    protected static EnemyManager EM => EnemyManager.Instance;

    /// <summary>Lets the title intro end (the state becomes startSelecter), as a player waits for the menu.</summary>
    protected static void Menu() { for (int i = 0; i < 600 && PM.gameState.Value == PlayerManager.GameState.title; i++) Engine.Step(); }
    /// <summary>Lets READY play after battleStart: the banner's GameStarter sets battle when it closes, and GameTimerSet
    /// sets gameSpeed 1 at the end of the next frame.</summary>
    protected static void Ready() { for (int i = 0; i < 600 && PM.gameState.Value != PlayerManager.GameState.battle; i++) Engine.Step(); Engine.Step(); }
    /// <summary>Starts a round as the flow does: battleStart (the ship flies in, the boss drops in), then battle after READY.</summary>
    protected static void Battle() { Menu(); PM.gameState.Value = PlayerManager.GameState.battleStart; Ready(); }
    /// <summary>
    /// One step is one frame. 60 steps advance the game clock by 1 s at gameSpeed 1.
    /// </summary>
    protected static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }
    protected static void Press(string path, int frames = 1) { InputSystem.Press(path); Frames(frames); }
    protected static void Release(string path, int frames = 1) { InputSystem.Release(path); Frames(frames); }
    /// <summary>
    /// GameObject.Find sees active objects only. A hidden or missing name gives null, and
    /// GetComponent then throws.
    /// </summary>
    protected static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(stdout);
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", null);
        // A folder still in use is left behind rather than failing the test.
        try { Directory.Delete(saveDir, true); } catch (IOException) { }
    }
}
