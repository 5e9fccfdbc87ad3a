using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JSTP;
using JSTP.Rs;
using JSTP.Types;
using Xunit;

public class JstpTests
{
	[Fact]
	public void ParseAndSerializeRoundTrip()
	{
		var text = " { a : [1, -2.5, 3e2, .5], 'b c': \"x\\\"y\\n\\u0041\", d: 'it\\'s', e: true, f: false, g: null, h: undefined, i: [,1,], j: {} } ";
		var obj = (JSObject)JSRS.Parse (text);
		Assert.Equal (new[] { "a", "b c", "d", "e", "f", "g", "h", "i", "j" }, obj.GetKeys ());
		var a = (JSArray)obj ["a"];
		Assert.Equal (-2.5f, (float)(JSNumber)a [1]);
		Assert.Equal (300, (int)(JSNumber)a [2]);
		Assert.Equal (0.5f, (float)(JSNumber)a [3]);
		Assert.Equal ("x\"y\nA", (string)(JSString)obj ["b c"]);
		Assert.True ((JSBool)obj ["e"]);
		Assert.Null (obj ["g"]);
		Assert.Null (obj ["missing"]);
		Assert.Equal (2, ((JSArray)obj ["i"]).Length);
		var wire = "{a:[1,-2.5,300,0.5],'b c':'x\"y\\nA',d:'it\\'s',e:true,f:false,g:null,h:null,i:[null,1],j:{}}";
		Assert.Equal (wire, obj.ToString ());
		Assert.Equal (wire, JSRS.Parse (wire).ToString ());
	}

	[Theory]
	[InlineData ("{a:1")]
	[InlineData ("[1 2]")]
	[InlineData ("'abc")]
	[InlineData ("{a:nope}")]
	[InlineData ("[1]]")]
	public void ParseRejectsBrokenText(string text)
	{
		Assert.Throws<FormatException> (() => JSRS.Parse (text));
	}

	[Fact]
	public void TryParseKeepsAPartialPacket()
	{
		var whole = "{callback:[1],ok:[1]}\0{event:[-1,'game'],runMain:[]}\0";
		Assert.Null (Packet.TryParse (Encoding.UTF8.GetBytes (whole + "{ping:[")));
		var packets = Packet.TryParse (Encoding.UTF8.GetBytes (whole + "{ping:[7]}\0"));
		Assert.Equal (3, packets.Length);
		Assert.Equal (Packet.PacketKind.Event, packets [1].Kind);
		Assert.Equal ("runMain", packets [1].PayloadIdentifier);
		Assert.Equal (Packet.PacketKind.Ping, packets [2].Kind);
		Assert.Equal (7, packets [2].Index);
	}

	private class Listener : IConnectionDelegate
	{
		public void ConnectionDidConnect(Connection connection) { }
		public void ConnectionDidFailWithError(Connection connection, SocketError error) { }
		public void ConnectionDidDisconnect(Connection connection) { }
	}

	private static string Read(Stream stream)
	{
		var bytes = new MemoryStream ();
		int b;
		while ((b = stream.ReadByte ()) > 0) {
			bytes.WriteByte ((byte)b);
		}
		return Encoding.UTF8.GetString (bytes.ToArray ());
	}

	[Fact]
	public void ConnectionCallsAndReceives()
	{
		var server = new TcpListener (IPAddress.Loopback, 0);
		server.Start ();
		var connection = new Connection (new Configuration { Hosts = new[] { "127.0.0.1" }, Port = ((IPEndPoint)server.LocalEndpoint).Port }, new Listener ());
		var results = new BlockingCollection<string> ();
		connection.EventReceived = (name, args) => results.Add (name + args);
		Func<string> next = () => { string s; results.TryTake (out s, 5000); return s; };
		connection.Connect ();
		using (var client = server.AcceptTcpClient ()) {
			client.ReceiveTimeout = 5000;
			var stream = client.GetStream ();
			Assert.Equal ("{handshake:[0,'game']}", Read (stream));
			connection.Call ("buyItem", new JSArray (new JSString ("hat")), (args, error) => results.Add ("ok" + args));
			Assert.Equal ("{call:[1,'game'],buyItem:['hat']}", Read (stream));
			connection.Call ("buySkill", new JSArray (), (args, error) => results.Add (error.Code + error.Message));
			Assert.Equal ("{call:[2,'game'],buySkill:[]}", Read (stream));
			var replies = "{callback:[2],error:[1,'notEnoughGems']}\0{callback:[1],ok:[5]}\0{event:[-1,'game'],runMain:[{a:1}]}\0{ping:[3]}\0";
			stream.Write (Encoding.UTF8.GetBytes (replies));
			Assert.Equal ("{pong:[3]}", Read (stream));
			Assert.Equal ("1notEnoughGems", next ());
			Assert.Equal ("ok[5]", next ());
			Assert.Equal ("runMain[{a:1}]", next ());
		}
		connection.Disconnect ();
		server.Stop ();
	}
}
