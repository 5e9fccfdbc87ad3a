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
        // A GameController that a test makes starts loading: until a test names its own server, that dials a closed
        // loopback port rather than the hosts the code names.
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:1");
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

/// <summary>
/// The start as example/ plays it: the stand-in server in-process with the players a test gives it, a new data folder, the
/// scene table and the Start scene. Frames run while a test waits in Until; Dispose stops the game and the server.
/// </summary>
public sealed class Play : IDisposable
{
    public GameServer.Server Server { get; private set; }
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "game-play-" + Guid.NewGuid().ToString("N"));
    private readonly string _data = Application.persistentDataPath;

    /// <summary>Starts the game; with a player, as that returning player (its objectId kept from an earlier run).</summary>
    public Play(GameServer.Player player = null, params GameServer.Player[] others)
    {
        Disconnect();
        Server = new GameServer.Server(Path.Combine(_dir, "server")) {Pace = 0.05};
        foreach (var p in others)
            Server.Players[p.Id] = p;
        if (player != null) Server.Players[player.Id] = player;
        Server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + Server.Port);
        Environment.SetEnvironmentVariable("GAME_ASSETS", Server.AssetsUrl);
        ConnectionController.Instance.Init(new[] {"unused.example"}, 1);
        Data(Directory.CreateDirectory(Path.Combine(_dir, "data")).FullName);
        // As in a new process, no scene was loaded before (a stopped game may have left its last one).
        typeof(SceneLoader).GetField("_lastLoadedScene", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, default(QZScene));
        if (player != null) PlayerPrefs.SetString("objectId", player.ObjectId);
        Type.GetType("Scenes, Example").GetMethod("Register").Invoke(null, null);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Start");
        UnityEngine.Player.Frame();
    }

    /// <summary>The game at the Main Scene as that returning player.</summary>
    public static Play Main(GameServer.Player player, params GameServer.Player[] others)
    {
        var play = new Play(player, others);
        try
        {
            Until(() => Text<MainSceneController>("playerGems") == player.Gems.ToString());
        }
        catch
        {
            play.Dispose();
            throw;
        }
        return play;
    }

    /// <summary>The server goes away and comes back on the same port with the players it saved.</summary>
    public void Restart()
    {
        Server.Stop();
        Server = new GameServer.Server(Path.Combine(_dir, "server"), Server.Port) {Pace = Server.Pace};
        Server.Start();
    }

    /// <summary>A player the server keeps, as a test sets it up.</summary>
    public static GameServer.Player Player(string name)
    {
        return new GameServer.Player {Id = name.ToUpperInvariant().PadRight(8, 'X'), ObjectId = Guid.NewGuid().ToString("N"), Name = name};
    }

    public static string Scene
    {
        get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
    }

    /// <summary>Runs frames (a millisecond apart, so the network keeps up) until done, 20 s at most.</summary>
    public static void Until(Func<bool> done, int seconds = 20)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            UnityEngine.Player.Frame();
            Thread.Sleep(1);
        }
        Assert.True(done());
    }

    /// <summary>The live components of that type, oldest first.</summary>
    public static List<T> All<T>() where T : Component
    {
        var found = new List<T>();
        var all = (List<GameObject>)typeof(GameObject).GetField("all", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        foreach (var game in all.ToArray())
            found.AddRange(Array.FindAll(game.GetComponentsInChildren<T>(true), c => c.gameObject == game));
        return found;
    }

    /// <summary>The live component of that type that was made last, or null.</summary>
    public static T Find<T>() where T : Component
    {
        var all = All<T>();
        return all.Count == 0 ? null : all[all.Count - 1];
    }

    /// <summary>The dialog once it has popped in (a press during its animation is lost in it).</summary>
    public static DialogBox Dialog()
    {
        DialogBox box = null;
        Until(() => (box = Find<DialogBox>()) != null && Field<object>(box, "_objectScaler") != null && box.transform.localScale.x == 1f);
        return box;
    }

    /// <summary>A field of the game's object, as the scene file sets it.</summary>
    public static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    /// <summary>The text that the newest T shows in its field of that name (a Text or TMP text), or null.</summary>
    public static string Text<T>(string field) where T : Component
    {
        var owner = Find<T>();
        var value = owner == null ? null : Field<object>(owner, field);
        return value is TMPro.TMP_Text tmp ? tmp.text : (value as UnityEngine.UI.Text)?.text;
    }

    /// <summary>The game's connection closes, and what a stopped game still has queued (its closing, a connect under way) is
    /// dropped, so that it reaches no later start.</summary>
    private static void Disconnect()
    {
        Field<JSTP.Connection>(ConnectionController.Instance, "_connection")?.Disconnect();
        Thread.Sleep(100);
        var pending = Field<System.Collections.Concurrent.ConcurrentQueue<Action>>(ConnectionController.Instance, "_pending");
        while (pending.TryDequeue(out _))
        {
        }
    }

    public void Dispose()
    {
        Game.Stop();
        Disconnect();
        Server.Stop();
        Environment.SetEnvironmentVariable("GAME_ASSETS", null);
        Data(_data);
        Directory.Delete(_dir, true);
    }

    /// <summary>The data folder, with the PlayerPrefs kept there.</summary>
    private static void Data(string folder)
    {
        Application.persistentDataPath = folder;
        typeof(PlayerPrefs).GetField("values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }
}

/// <summary>Another player's device: signed in over the game's own JSTP connection, it keeps the names of the events it gets.</summary>
public sealed class Device : JSTP.IConnectionDelegate, IDisposable
{
    private readonly JSTP.Connection _connection;
    public readonly System.Collections.Concurrent.ConcurrentQueue<string> Events = new System.Collections.Concurrent.ConcurrentQueue<string>();

    public Device(GameServer.Server server, GameServer.Player player)
    {
        _connection = new JSTP.Connection(new JSTP.Configuration {Hosts = new[] {"127.0.0.1"}, Port = server.Port}, this)
        {
            EventReceived = (name, args) => Events.Enqueue(name)
        };
        _connection.Connect();
        Call("signIn", new JSTP.Types.JSString(player.ObjectId), new JSTP.Types.JSString("other device"), new JSTP.Types.JSString("PC"), null);
    }

    /// <summary>A call and its reply, which must be no error.</summary>
    public JSTP.Types.JSArray Call(string method, params JSTP.Types.JSValue[] args)
    {
        var replied = new ManualResetEventSlim();
        JSTP.Types.JSArray reply = null;
        JSTP.JSTPError error = null;
        _connection.Call(method, new JSTP.Types.JSArray(args), (a, e) =>
        {
            reply = a;
            error = e;
            replied.Set();
        });
        Assert.True(replied.Wait(5000));
        Assert.Null(error);
        return reply;
    }

    public void Dispose()
    {
        _connection.Disconnect();
    }

    public void ConnectionDidConnect(JSTP.Connection connection)
    {
    }

    public void ConnectionDidFailWithError(JSTP.Connection connection, SocketError error)
    {
    }

    public void ConnectionDidDisconnect(JSTP.Connection connection)
    {
    }
}
