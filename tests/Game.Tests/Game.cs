using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tests share the ConnectionController singleton, the engine's objects, PlayerPrefs and GAME_SERVER: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test class that runs the engine or the connection. PlayerPrefs and saved files go to a new folder for the run;
/// a class that starts a game stops it after each test (Stop), so later tests meet none of it.
/// </summary>
[CollectionDefinition("Game")]
public class Game : ICollectionFixture<Game>, IDisposable
{
    private readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public Game()
    {
        Application.persistentDataPath = _data;
    }

    public void Dispose()
    {
        if (Directory.Exists(_data)) Directory.Delete(_data, true);
    }

    /// <summary>The ConnectionController's handlers and queued replies go, and every object but its pump is destroyed.</summary>
    public static void Stop()
    {
        var controller = ConnectionController.Instance;
        foreach (var field in typeof(ConnectionController).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                field.SetValue(controller, null);
        controller.DispatchPending();
        var all = (List<GameObject>)typeof(GameObject).GetField("all", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        foreach (var game in all.ToArray())
            if (game.name != "ConnectionController")
            {
                game.SetActive(false);
                UnityEngine.Object.Destroy(game);
            }
        Player.Frame();
    }
}
