/*
 * Each test gets a freshly reset and started engine and its own temporary save folder, which the
 * game is pointed to through an environment variable. Console output is captured for the Log
 * checks until Dispose restores it and deletes the folder.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of the tests: a fresh engine stand-in and save folder, the example's scenes, and the game's log.
public abstract class GameTest : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;
    protected readonly string saves = Directory.CreateTempSubdirectory("game-test").FullName;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saves);
        // Console output and environment variables are shared by the whole process, which is why
        // the assembly turns off parallel test runs.
        Console.SetOut(log);
        Host.Reset();
        Commands.Start();
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands) Commands.Run(command);
    }

    protected static void NewGame() => Run("call GameManager New", "wait 0.2");
    protected string Log => log.ToString();
    protected static PlayerData Data => GameManager.control.playerData;
    protected static T Get<T>(string name) => Host.Find(name).GetComponent<T>();

    public void Dispose()
    {
        Console.SetOut(stdout);
        Directory.Delete(saves, true);
    }
}
