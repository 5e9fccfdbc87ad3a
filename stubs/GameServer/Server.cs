// A plain stand-in for the game's server: JSTP over TCP on 127.0.0.1, the asset zips over HTTP on the same port, timers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using JSTP;
using JSTP.Types;
using static GameServer.Js;

namespace GameServer
{
    /// <summary>One connected client; P is the signed-in player, Fight the fight it plays or watches.</summary>
    public class Session
    {
        public TcpClient Client;
        public Player P;
        public Fight Fight;
        public Fight Watching;
        public string AppVersion;
        public int Turn;
    }

    /// <summary>A refused call: the client gets error:[Code, Message].</summary>
    public class Refusal : Exception
    {
        public int Code;
        public Refusal(int code, string message) : base(message) { Code = code; }
    }

    public partial class Server
    {
        public readonly object Gate = new object();
        public readonly Data Data;
        public readonly Random Rnd = new Random();
        public int Port { get; private set; }
        public string AssetsUrl { get { return "http://127.0.0.1:" + Port; } }

        readonly string _playersFile;
        readonly List<Session> _sessions = new List<Session>();
        readonly List<(long At, Action Do)> _timers = new List<(long, Action)>();
        readonly Dictionary<string, byte[]> _zips = new Dictionary<string, byte[]>();
        TcpListener _listener;
        Thread _timerThread;
        volatile bool _running;
        bool _dirty;

        public Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Players are kept in dataDir/players.json; the game data comes from the data folder beside the server.</summary>
        public Server(string dataDir, int port = 0)
        {
            Directory.CreateDirectory(dataDir);
            _playersFile = Path.Combine(dataDir, "players.json");
            Data = new Data(Path.Combine(AppContext.BaseDirectory, "data"));
            var list = JsonSerializer.Deserialize<List<Player>>(File.ReadAllText(File.Exists(_playersFile) ? _playersFile : Data.Path("others.json")), JsonOptions);
            foreach (var p in list)
                Players[p.Id] = p;
            Port = port;
            InitHandlers();
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _running = true;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            _timerThread = new Thread(TimerLoop) { IsBackground = true };
            _timerThread.Start();
        }

        public void Stop()
        {
            _running = false;
            _listener.Stop();
            _timerThread.Join();
            lock (Gate)
            {
                foreach (var s in _sessions.ToArray())
                    s.Client.Close();
                Save();
            }
        }

        /// <summary>Scales the waits of fights and searches (1 = real time; tests make it short).</summary>
        public double Pace = 1;

        public long In(int ms)
        {
            return Now + (long)(ms * Pace);
        }

        public void At(long time, Action action)
        {
            _timers.Add((time, action));
        }

        public IEnumerable<Session> Online { get { return _sessions.Where(s => s.P != null); } }

        public Session SessionOf(Player p)
        {
            return _sessions.FirstOrDefault(s => s.P == p);
        }

        public void Changed()
        {
            _dirty = true;
        }

        void Save()
        {
            File.WriteAllText(_playersFile, JsonSerializer.Serialize(Players.Values.ToList(), JsonOptions));
            _dirty = false;
        }

        void TimerLoop()
        {
            long nextTick = 0;
            while (_running)
            {
                Thread.Sleep(50);
                lock (Gate)
                {
                    var due = _timers.Where(t => t.At <= Now).ToList();
                    _timers.RemoveAll(t => t.At <= Now);
                    _dirty |= due.Count > 0;
                    foreach (var t in due)
                        try
                        {
                            t.Do();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("GameServer: " + e);
                        }
                    if (Now >= nextTick)
                    {
                        nextTick = Now + 1000;
                        Tick();
                    }
                    if (_dirty)
                        Save();
                }
            }
        }

        void AcceptLoop()
        {
            while (_running)
            {
                try
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>Reads NUL-terminated JSTP packets; a connection that starts with "GET " is an HTTP request for an asset zip.</summary>
        void Serve(TcpClient client)
        {
            var session = new Session { Client = client };
            var stream = client.GetStream();
            var buffer = new List<byte>();
            var chunk = new byte[8192];
            lock (Gate)
                _sessions.Add(session);
            try
            {
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(read));
                    if (buffer.Count >= 4 && Encoding.ASCII.GetString(buffer.ToArray(), 0, 4) == "GET ")
                    {
                        if (Encoding.ASCII.GetString(buffer.ToArray()).Contains("\r\n\r\n"))
                        {
                            ServeHttp(stream, Encoding.ASCII.GetString(buffer.ToArray()).Split(' ')[1]);
                            break;
                        }
                        continue;
                    }
                    int end;
                    while ((end = buffer.IndexOf(0)) >= 0)
                    {
                        var packets = Packet.TryParse(buffer.Take(end + 1).ToArray());
                        buffer.RemoveRange(0, end + 1);
                        if (packets != null)
                            foreach (var packet in packets)
                                lock (Gate)
                                    Handle(session, packet);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (Gate)
            {
                _sessions.Remove(session);
                Leave(session);
            }
            client.Close();
        }

        void Handle(Session s, Packet packet)
        {
            if (packet.Kind == Packet.PacketKind.Handshake)
            {
                Send(s, new Packet(0, Packet.PacketKind.Handshake, null, "ok", new JSString(Guid.NewGuid().ToString("N"))));
                return;
            }
            if (packet.Kind != Packet.PacketKind.Call || packet.PayloadIdentifier == null)
                return;
            var args = packet.Payload as JSArray ?? new JSArray();
            Func<Session, JSArray, JSArray> handler;
            var after = new List<Action>();
            try
            {
                if (!_handlers.TryGetValue(packet.PayloadIdentifier, out handler))
                    throw new Refusal(404, "unknownMethod");
                if (s.P == null && !_open.Contains(packet.PayloadIdentifier))
                    throw new Refusal(401, "notSignedIn");
                _after = after;
                var player = s.P;
                var stars = player?.Stars.Sum();
                var result = handler(s, args);
                if (player != null && player.Stars.Sum() != stars)
                    after.Add(() => PushContext(player));
                if (result != null)
                    Send(s, new Packet(packet.Index, Packet.PacketKind.Callback, null, "ok", result));
            }
            catch (Exception e)
            {
                var r = e as Refusal ?? new Refusal(500, e.GetType().Name);
                Send(s, new Packet(packet.Index, Packet.PacketKind.Callback, null, "error", A(N(r.Code), S(r.Message))));
            }
            _after = null;
            foreach (var action in after)
                action();
            Changed();
        }

        List<Action> _after;

        /// <summary>Runs after the reply of the call being handled has gone out (events that follow a reply).</summary>
        public void Then(Action action)
        {
            if (_after != null)
                _after.Add(action);
            else
                action();
        }

        void Send(Session s, Packet packet)
        {
            var bytes = Encoding.UTF8.GetBytes(packet.Stringify() + "\0");
            try
            {
                s.Client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        public void Emit(Session s, string name, params JSValue[] args)
        {
            if (s != null)
                Send(s, new Packet(0, Packet.PacketKind.Event, "game", name, new JSArray(args)));
        }

        public void Emit(Player p, string name, params JSValue[] args)
        {
            Emit(SessionOf(p), name, args);
        }

        void ServeHttp(NetworkStream stream, string path)
        {
            var name = path.EndsWith("CharAssetBundles.zip") ? "CharAssetBundles" : path.EndsWith("MapAssetBundle.zip") ? "MapAssetBundle" : null;
            byte[] body;
            lock (Gate)
                body = name == null ? new byte[0] : Zip(name);
            var head = (name == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Type: application/zip\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
            stream.Write(body);
        }

        /// <summary>A 1x1 transparent PNG: the blank placeholder for every sprite in the bundles.</summary>
        static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>CharAssetBundles/char{N}/{asset}.png for every asset name the game loads, MapAssetBundle/map/{left,right}.png (a bundle is a folder, an asset its name + .png).</summary>
        byte[] Zip(string name)
        {
            if (_zips.TryGetValue(name, out var zip))
                return zip;
            var names = new List<string>();
            if (name == "MapAssetBundle")
                names.AddRange(new[] { "MapAssetBundle/map/left.png", "MapAssetBundle/map/right.png" });
            else
                foreach (var c in Enumerable.Range(0, 15).Append(30))
                {
                    var assets = new List<string> { "eyes-eyes_closed", "eyes-eyes_half-closed", "eyes-eyes_open", "eyes-eyes_turned" };
                    assets.AddRange(new[] { 0, 1, 2, 3, 5 }.Select(b => "skill8-item" + b + "level0"));
                    if (c < 10)
                        assets.AddRange("0asyz".Select(l => "mouth-lips_" + l));
                    foreach (var item in Data.Items.Values.Where(i => !i.Default || i.Character == c))
                    {
                        var asset = "skill" + (item.Default ? 8 : item.Skill) + "-item" + item.BodyPart + "level" + item.Level;
                        assets.Add(asset);
                        if (item.HasMirror)
                            assets.Add(asset + (item.Skill == 5 && item.BodyPart == 3 && item.Level == 5 ? "-copy" : "-mirror"));
                    }
                    names.AddRange(assets.Distinct().Select(a => "CharAssetBundles/char" + c + "/" + a + ".png"));
                }
            var memory = new MemoryStream();
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                foreach (var entry in names)
                    using (var file = archive.CreateEntry(entry, CompressionLevel.Fastest).Open())
                        file.Write(Blank);
            return _zips[name] = memory.ToArray();
        }
    }
}
