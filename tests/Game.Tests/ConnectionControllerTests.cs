using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JSTP.Types;
using Xunit;

[Collection("Game")]
public class ConnectionControllerTests
{
    private static readonly ConnectionController Controller = ConnectionController.Instance;

    private static void PumpUntil(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
        {
            Controller.DispatchPending();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    private static string Read(Stream stream)
    {
        var bytes = new MemoryStream();
        int b;
        while ((b = stream.ReadByte()) > 0) bytes.WriteByte((byte)b);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    private static void Write(Stream stream, string packets)
    {
        stream.Write(Encoding.UTF8.GetBytes(packets));
    }

    /// <summary>Connects through the GAME_SERVER setting to a peer and answers the server-time call.</summary>
    private static NetworkStream Connect(TcpListener peer, out TcpClient client)
    {
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port);
        Controller.Init(new[] {"unused.example"}, 1);
        var connected = false;
        Controller.Connect(() => connected = true, error => { });
        client = peer.AcceptTcpClient();
        client.ReceiveTimeout = 5000;
        var stream = client.GetStream();
        Assert.Equal("{handshake:[0,'game']}", Read(stream));
        Assert.Equal("{call:[1,'game'],getServerTime:[]}", Read(stream));
        Write(stream, "{callback:[1],ok:[" + (TimeGetter.SystemTime + 60000) + "]}\0");
        PumpUntil(() => connected && Math.Abs(Controller.Timediff - 60000) < 5000);
        return stream;
    }

    [Fact]
    public void CallSendsItsWireFormAndRunsItsCallbackOnThePump()
    {
        var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        TcpClient client;
        var stream = Connect(peer, out client);
        string reply = null, refused = null;
        Controller.UnequipItemTo(new JSString("hat"), new JSNumber(3), (args, error) => reply = args + " " + error);
        Assert.Equal("{call:[2,'game'],unequipItemTo:['hat',3]}", Read(stream));
        Controller.BuyEnergy((args, error) => refused = args + " " + error.Code + error.Message);
        Assert.Equal("{call:[3,'game'],buyEnergy:[]}", Read(stream));
        Write(stream, "{callback:[3],error:[1,'notEnoughGems']}\0{callback:[2],ok:[{gems:5}]}\0{ping:[7]}\0");
        Assert.Equal("{pong:[7]}", Read(stream));
        Assert.Null(reply);
        PumpUntil(() => reply != null && refused != null);
        Assert.Equal("[{gems:5}] ", reply);
        Assert.Equal(" 1notEnoughGems", refused);
        client.Close();
        peer.Stop();
    }

    [Fact]
    public void EventsReachTheirEventOnlyWhileHandled()
    {
        var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        TcpClient client;
        var stream = Connect(peer, out client);
        string raised = null;
        Action<JSArray, bool> handler = (args, startWatching) => raised = args + " " + startWatching;
        Controller.OnFightContextEvent += handler;
        try
        {
            Controller.HandleIncomeEvents = false;
            var answered = false;
            Controller.Capitulate((args, error) => answered = true);
            Read(stream);
            Write(stream, "{event:[-1,'game'],fightContext:[1]}\0{callback:[2],ok:[]}\0");
            PumpUntil(() => answered);
            Assert.Null(raised);
            Controller.HandleIncomeEvents = true;
            Write(stream, "{event:[-2,'game'],fightContext:[2]}\0");
            PumpUntil(() => raised != null);
            Assert.Equal("[2] False", raised);
        }
        finally
        {
            Controller.HandleIncomeEvents = true;
            Controller.OnFightContextEvent -= handler;
            client.Close();
            peer.Stop();
        }
    }

    [Fact]
    public void RefusedConnectionReportsConnectionRefused()
    {
        var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        var port = ((IPEndPoint)peer.LocalEndpoint).Port;
        peer.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + port);
        Controller.Init(new[] {"unused.example"}, 1);
        SocketError? failed = null;
        Controller.Connect(() => { }, error => failed = error);
        PumpUntil(() => failed != null);
        Assert.Equal(SocketError.ConnectionRefused, failed);
    }
}
