/*
 * Drives the ConnectionController singleton against a loopback peer that writes raw packets, each
 * ended by a NUL, and reads back what the controller sends. Each connect starts with a handshake
 * and a getServerTime call, which Connect answers with a time 60 s ahead. Replies and events wait
 * in the controller until Game.Pump calls DispatchPending, so a test can check that a callback has
 * not run yet. Pings are answered without pumping.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JSTP.Types;
using Xunit;

[Collection("Game")]
public class ConnectionControllerTests : IDisposable
{
    /// <summary>
    /// This is the one instance every test uses; Game.Stop clears its handlers between tests.
    /// </summary>
    private static readonly ConnectionController Controller = ConnectionController.Instance;

    public void Dispose() => Game.Stop();

    private static void Write(Stream stream, string packets)
    {
        // The caller writes the NUL that ends each packet, and several packets may share one
        // write.
        stream.Write(Encoding.UTF8.GetBytes(packets));
    }

    /// <summary>Connects to a peer and answers the server-time call that each connect makes.</summary>
    private static Stream Connect()
    {
        var connected = false;
        var stream = Game.Connect(() => connected = true);
        Assert.Equal("{handshake:[0,'game']}", Game.Read(stream));
        Assert.Equal("{call:[1,'game'],getServerTime:[]}", Game.Read(stream));
        // The reply uses callback id 1 to match call id 1, and its time is 60,000 ms past the
        // local clock.
        Write(stream, "{callback:[1],ok:[" + (TimeGetter.SystemTime + 60000) + "]}\0");
        // A Timediff within 5,000 ms of 60,000 allows for the delay between writing the reply and
        // pumping it.
        Game.Pump(() => connected && Math.Abs(Controller.Timediff - 60000) < 5000);
        return stream;
    }

    [Fact]
    public void CallSendsItsWireFormAndRunsItsCallbackOnThePump()
    {
        using var stream = Connect();
        string reply = null, refused = null;
        // Call ids go on from 2, since getServerTime took 1.
        Controller.UnequipItemTo(new JSString("hat"), new JSNumber(3), (args, error) => reply = args + " " + error);
        Assert.Equal("{call:[2,'game'],unequipItemTo:['hat',3]}", Game.Read(stream));
        Controller.BuyEnergy((args, error) => refused = args + " " + error.Code + error.Message);
        Assert.Equal("{call:[3,'game'],buyEnergy:[]}", Game.Read(stream));
        // The reply to call 3 comes before the reply to call 2; each callback is matched by its
        // id, not by order.
        Write(stream, "{callback:[3],error:[1,'notEnoughGems']}\0{callback:[2],ok:[{gems:5}]}\0{ping:[7]}\0");
        // The pong can be read before any pump, while the reply callback has not run yet.
        Assert.Equal("{pong:[7]}", Game.Read(stream));
        Assert.Null(reply);
        Game.Pump(() => reply != null && refused != null);
        // The error is null, so the text ends in a space. For the refused call the arguments are
        // null, so it starts with one, followed by code 1 and the message.
        Assert.Equal("[{gems:5}] ", reply);
        Assert.Equal(" 1notEnoughGems", refused);

        // A message of a shape that fails the parse is dropped: the one sent with it and a later reply still arrive.
        Write(stream, "{callback:['x'],ok:[]}\0{ping:[8]}\0");
        Assert.Equal("{pong:[8]}", Game.Read(stream));
        // This call gets id 4, because ids 2 and 3 were already used; the next read only takes its
        // wire form off the stream.
        Controller.BuyEnergy((args, error) => reply = "later");
        Game.Read(stream);
        Write(stream, "{callback:[4],ok:[]}\0");
        Game.Pump(() => reply == "later");
    }

    [Fact]
    public void EventsReachTheirEventOnlyWhileHandled()
    {
        using var stream = Connect();
        string raised = null;
        Controller.OnFightContextEvent += (args, startWatching) => raised = args + " " + startWatching;
        // While this is false, an incoming event is not passed to its handler.
        Controller.HandleIncomeEvents = false;
        var answered = false;
        Controller.Capitulate((args, error) => answered = true);
        Game.Read(stream);
        // The event is written ahead of the reply, so pumping until the reply has run also gives
        // the event its turn.
        Write(stream, "{event:[-1,'game'],fightContext:[1]}\0{callback:[2],ok:[]}\0");
        Game.Pump(() => answered);
        Assert.Null(raised);
        Controller.HandleIncomeEvents = true;
        Write(stream, "{event:[-2,'game'],fightContext:[2]}\0");
        Game.Pump(() => raised != null);
        // The event's arguments are followed by startWatching, which is False here.
        Assert.Equal("[2] False", raised);
    }

    [Fact]
    public void RefusedConnectionReportsConnectionRefused()
    {
        // A free port is picked and then closed, so connecting to it is refused.
        var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        var port = ((IPEndPoint)peer.LocalEndpoint).Port;
        peer.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + port);
        // The connection goes to GAME_SERVER, not to the host named here.
        Controller.Init(new[] {"unused.example"}, 1);
        SocketError? failed = null;
        Controller.Connect(() => { }, error => failed = error);
        Game.Pump(() => failed != null);
        Assert.Equal(SocketError.ConnectionRefused, failed);
    }
}
