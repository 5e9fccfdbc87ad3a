using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The tests share the ConnectionController singleton, the engine's objects, PlayerPrefs and GAME_SERVER: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test class that runs the engine or the connection. PlayerPrefs and saved files go to a new folder for the run;
/// each class stops the game it started after each test (Stop), so later tests meet none of it.
/// </summary>
[CollectionDefinition("Game")]
public class Game : ICollectionFixture<Game>, IDisposable
{
    private readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public Game()
    {
        Application.persistentDataPath = Directory.CreateDirectory(_data).FullName;
    }

    public void Dispose()
    {
        if (Directory.Exists(_data)) Directory.Delete(_data, true);
    }

    /// <summary>GAME_SERVER points at a new peer on the loopback and the ConnectionController connects to it: the peer's end.</summary>
    public static Stream Connect(Action connected = null)
    {
        var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port);
        ConnectionController.Instance.Init(new[] {"unused.example"}, 1);
        ConnectionController.Instance.Connect(connected ?? (() => { }), error => { });
        var client = peer.AcceptTcpClient();
        peer.Stop();
        client.ReceiveTimeout = 5000;
        return client.GetStream();
    }

    /// <summary>The next packet the game sent to the peer.</summary>
    public static string Read(Stream peer)
    {
        var bytes = new MemoryStream();
        int b;
        while ((b = peer.ReadByte()) > 0) bytes.WriteByte((byte)b);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    /// <summary>Runs the ConnectionController's queued replies and events until done, 5 s at most unless told.</summary>
    public static void Pump(Func<bool> done, int seconds = 5)
    {
        for (var i = 0; i < seconds * 100 && !done(); i++)
        {
            ConnectionController.Instance.DispatchPending();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    /// <summary>The ConnectionController's handlers and queued replies go, it handles events again, every object but
    /// its pump is destroyed, and the store connection that all Purchasers share goes with its listener.</summary>
    public static void Stop()
    {
        var controller = ConnectionController.Instance;
        controller.HandleIncomeEvents = true;
        foreach (var field in typeof(ConnectionController).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                field.SetValue(controller, null);
        controller.DispatchPending();
        typeof(Purchaser).GetField("_storeController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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
