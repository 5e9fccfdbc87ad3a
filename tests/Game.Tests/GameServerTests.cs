using System;
using System.IO;
using JSTP;
using JSTP.Types;
using Xunit;

/// <summary>Sign-up and sign-in through the game's own ConnectionController, against the stand-in server the start runs.</summary>
[Collection("Game")]
public class GameServerTests : IDisposable
{
    private static readonly ConnectionController Controller = ConnectionController.Instance;
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N"));
    private readonly GameServer.Server _server;

    public GameServerTests()
    {
        _server = new GameServer.Server(_dir);
        _server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + _server.Port);
        Controller.Init(new[] {"unused.example"}, 1);
        var connected = false;
        Controller.Connect(() => connected = true, error => { });
        Game.Pump(() => connected);
    }

    public void Dispose()
    {
        Game.Stop();
        _server.Stop();
        Directory.Delete(_dir, true);
    }

    private static (JSArray Args, JSTPError Error) Call(Action<Callback> call)
    {
        (JSArray, JSTPError)? reply = null;
        call((args, error) => reply = (args, error));
        Game.Pump(() => reply != null);
        return reply.Value;
    }

    [Fact]
    public void SignUpThenSignInRunsMainWithAContextTheGameParses()
    {
        var runMain = 0;
        Controller.OnRunMainEvent += () => runMain++;
        var registration = new JSObject
        {
            ["name"] = new JSString("Ada"), ["character"] = new JSNumber(3), ["language"] = new JSString("en"), ["inviterId"] = new JSString(""),
            ["categories"] = new JSArray(new JSString("history"), new JSString("art"), new JSString("sport"))
        };
        var objectId = (JSString) Call(cb => Controller.SignUp(registration, cb)).Args[0];
        Game.Pump(() => runMain == 1);
        var signIn = Call(cb => Controller.SignIn(objectId, new JSString("device"), new JSString("model"), null, cb));
        Game.Pump(() => runMain == 2);
        Assert.Null(signIn.Error);

        var context = (JSObject) Call(cb => Controller.GetContext(new JSArray(new JSString("userContext")), cb)).Args[0];
        var player = new CommonPlayerContext();
        player.ParseCommonContext((JSObject) context["userContext"]);
        Assert.Equal("Ada", player.PlayerName);
        Assert.Equal(3, player.GeniusIndex);
        Assert.Equal(new[] {"history", "art", "sport"}, player.Categories);
        Assert.Equal(1, player.Level);
        Assert.Equal(3, player.Attacks.Length);
    }
}
