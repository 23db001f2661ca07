using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's stand-in keeps one scene, one clock and one keyboard for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays a level given in the test through the example's scene builder; what the audio plays is read from the console.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly StringWriter output = new();
    protected readonly TextWriter console = Console.Out;

    protected SceneTest()
    {
        // The audio stub prints to the console, so capturing it lets Printed count sounds.
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    protected static PlayerMovement Player => LevelScene.Player;

    protected static void Load(params string[] rows) => LevelScene.Load("Test", rows);

    protected static void Press(params KeyCode[] keys) => LevelScene.Play(keys);

    protected static void RunFrames(int count, params KeyCode[] keys)
    {
        Input.SetHeldKeys(keys);
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
        // Releasing the keys here keeps later frames and presses from seeing them held.
        Input.SetHeldKeys(Array.Empty<KeyCode>());
    }

    /// <summary>
    /// Only whole lines that match exactly are counted.
    /// </summary>
    protected int Printed(string line) => Array.FindAll(output.ToString().Split(Environment.NewLine), printed => printed == line).Length;
}
