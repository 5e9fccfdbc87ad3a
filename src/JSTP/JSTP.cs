/*
 * Carries NUL-separated JSON-like packets over TCP, with Packet converting between one message
 * object and its fields. TCPSocket connects to the first reachable configured host. A background
 * receiving thread then collects bytes until Packet.TryParse decodes them and passes them to
 * Connection.Process. A background sending thread drains the queue filled by Send. Both threads
 * loop while Connected is true, share the queue object as their write lock and end through
 * Disconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JSTP;
using JSTP.Rs;
using JSTP.Types;
using UnityEngine;

namespace JSTP
{
	public class Packet
	{
		public enum PacketKind : byte
		{
			Handshake = 0,
			Callback = 1,
			Inspect = 2,
			Stream = 3,
			Health = 4,
			Event = 5,
			State = 6,
			Call = 7,
			Pong = 8,
			Ping = 9,
		}
		
		private static readonly Dictionary<PacketKind, string> KindNames = new Dictionary<PacketKind, string> () {
			{ PacketKind.Handshake,	"handshake"	},
			{ PacketKind.Callback,	"callback"	},
			{ PacketKind.Inspect,	"inspect"	},
			{ PacketKind.Stream,	"stream"	},
			{ PacketKind.Health,	"health"	},
			{ PacketKind.Event,		"event"		},
			{ PacketKind.State,		"state"		},
			{ PacketKind.Call,		"call"		},
			{ PacketKind.Pong,		"pong"		},
			{ PacketKind.Ping,		"ping"		},
		};

		public int Index { get; set; }
		public PacketKind Kind { get; set; }
		public string ResourceIdentifier { get; set; }
		public string PayloadIdentifier { get; set; }
		public JSValue Payload { get; set; }

		public Packet(int index, PacketKind kind, string resourceIdentifier = null, string payloadIdentifier = null, JSValue payload = null)
		{
			Index = index;
			Kind = kind;
			ResourceIdentifier = resourceIdentifier;
			PayloadIdentifier = payloadIdentifier;
			Payload = payload;
		}

		/// <summary>
		/// Decodes a buffer of NUL-separated messages. Each NUL becomes a comma and the text is
		/// wrapped in the chunk prefix and suffix constants, so the whole buffer parses as one
		/// array. A parse or cast failure returns null only while the last message is unfinished.
		/// </summary>
		public static Packet [] TryParse(byte [] data)
		{
			var utf8string = Encoding.UTF8.GetString (data);
			utf8string = Constants.Chunks.KChunksFirst + utf8string + Constants.Chunks.KChunksLast;
			utf8string = utf8string.Replace('\u0000', ',');

			try {
				var parsedObject = (JSArray)JSRS.Parse (utf8string);
				// The final array element is never read as a packet, so the result has one entry
				// fewer than the array.
				var length = parsedObject.Length - 1;
				var packets = new Packet [length];
				for (int i = 0; i < length; i++) {
					// Any failed cast here, such as an item that is not an object or details that
					// are not an array, falls to the catch like a parse error.
					var item = (JSObject)parsedObject [i];
					// The kind must be the first key and the payload key the second:
					// {"call":[3,"auth"],"login":{}} gives Index 3, Kind Call, ResourceIdentifier
					// auth and PayloadIdentifier login.
					var keys = item.GetKeys ().ToArray ();
					var kind = keys [0];
					var packetKind = KindFromString (kind);

					var details = (JSArray)item [kind];
					var index = (int)(JSNumber)details [0];
					string resId = null;
					if (details.Length > 1) {
						resId = (string)(JSString)details [1];
					}

					string payloadId = null;
					JSValue payload = null;
					if (keys.Length > 1) {
						payloadId = keys [1];
						payload = item [payloadId];
					}

					packets [i] = new Packet (index, packetKind, resId, payloadId, payload);
				}

				return packets;
			} catch {
				// Data that ends in NUL holds whole messages only: each is parsed alone and one that
				// fails is dropped, so it does not hold back the rest. Otherwise the last is partial.
				var messages = Encoding.UTF8.GetString (data).Split ('\u0000');
				if (messages.Length < 2 || messages [messages.Length - 1] != "") {
					return null;
				}
				// A lone message that fails to parse gives an empty array, which the receiver
				// accepts and clears, so that message is lost.
				if (messages.Length == 2) {
					return new Packet [0];
				}
				// For a NUL b NUL the split is a, b and an empty last entry; a and b are each
				// reparsed alone with a NUL appended.
				return messages.Take (messages.Length - 1).SelectMany (m => TryParse (Encoding.UTF8.GetBytes (m + "\0"))).ToArray ();
			}
		}

		public string Stringify()
		{
			var root = new JSObject ();
			var details = new JSArray ();
			details.Push (new JSNumber (Index));
			if (ResourceIdentifier != null) {
				details.Push (new JSString (ResourceIdentifier));
			}
			// Produces {kind: [index]} or {kind: [index, resource]}, adding a payload key only
			// when PayloadIdentifier is set and writing a null Payload as JSON null.
			root [KindNames [Kind]] = details;

			if (PayloadIdentifier != null) {
				root [PayloadIdentifier] = Payload ?? JSNull.Null;
			}
			return root.ToString ();
		}

		public override string ToString()
		{
			return string.Format("[Packet: index={0}, kind={1}, resourceIdentifier={2}, payloadIdentifier={3}, payload={4}]", Index, Kind, ResourceIdentifier, PayloadIdentifier, Payload);
		}

		private static PacketKind KindFromString(string name)
		{
			// A name not in the table yields the default pair, whose Key is Handshake (0).
			return KindNames.FirstOrDefault (k => k.Value == name).Key;
		}
	}
	
	public class TCPSocket
	{
		private TcpClient _client;
		private NetworkStream _stream;
		private readonly Configuration _configuration;
		private readonly Connection _connection;
		private Queue _messageQueue; 
		private readonly object _disconnectLock = new object ();

		private Thread _receivingThread;
		private Thread _sendingThread;

		public TCPSocket(Configuration config, Connection connection)
		{
			_configuration = config;
			_connection = connection;
			_client = new TcpClient ();
			_messageQueue = new Queue ();
		}

		public bool Connected { get; private set; }
        
		public void Connect()
		{
			Debug.Log ("TCPSocket: Connect");
			SocketError lastError = SocketError.SocketError;
			bool serverNotStarted = false;
			for (int i = 0; i < _configuration.Hosts.Length; i++) {
				try {
					_client = new TcpClient (_configuration.Hosts [i], _configuration.Port);
					Connected = true;
					_connection.Delegate.ConnectionDidConnect (_connection);
					_stream = _client.GetStream ();

					_client.ReceiveBufferSize = 1024; 
	
					// Doubles from 1024 until at least 64 KB, six steps to 65536, or keeps the
					// last accepted size if the socket rejects a larger one.
					do {
						int lastBufferSize = _client.ReceiveBufferSize;
						try {
							_client.ReceiveBufferSize *= 2;
						} catch (SocketException) {
							_client.ReceiveBufferSize = lastBufferSize;
							break;
						}
					} while(_client.ReceiveBufferSize < 64 * 1024);

					_client.SendBufferSize = 1024; 
					_receivingThread = new Thread(ReceivingMethod) { IsBackground = true };
					_receivingThread.Start ();
					_sendingThread = new Thread (SendingMethod) { IsBackground = true };
					_sendingThread.Start ();
					return;
				} catch (SocketException e) {
					Debug.Log ("Connection error: " + e.Message);
					lastError = e.SocketErrorCode;
					if (lastError == SocketError.ConnectionRefused) {
						serverNotStarted = true;
					}
				}
			}
			// A refusal from any host is reported instead of the last host's error; with no hosts,
			// SocketError.SocketError is reported.
			if (serverNotStarted) {
				_connection.Delegate.ConnectionDidFailWithError (_connection, SocketError.ConnectionRefused);
			} else {
				_connection.Delegate.ConnectionDidFailWithError (_connection, lastError);
			}
		}
        
		/// <summary>
		/// Writes straight to the stream, not through the queue, under the sending thread's lock so
		/// the two writes do not interleave. It returns false only when Write throws.
		/// </summary>
		public bool CheckConnection(){
			try{
				byte[] bytes = Encoding.UTF8.GetBytes ("{}\0");
				lock (_messageQueue) {
					_stream.Write(bytes, 0, bytes.Length);
				}
			}catch{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only enqueues; the sending thread writes the text as given, so any NUL separator must
		/// already be in the message.
		/// </summary>
		public void Send(string message)
		{
			lock (_messageQueue) {
				_messageQueue.Enqueue (message);
			}
		}

		private void SendingMethod()
		{
			// Each pass sends at most one message then sleeps 30 ms, so ten queued messages take
			// roughly 300 ms to go out.
			while (Connected) {
				lock (_messageQueue) {
					if (_messageQueue.Count > 0) {
						var message = (string)_messageQueue.Dequeue ();
						var data = Encoding.UTF8.GetBytes (message);
						try {
							_stream.Write (data, 0, data.Length);
						} catch {
							Disconnect ();
						}
					}
				}
				Thread.Sleep (30);
			}
		}

		private void ReceivingMethod()
		{
			var memoryStream = new MemoryStream ();
			while (Connected) {
				try {
					var buffer = new byte[_client.ReceiveBufferSize];
					// Reads until the socket has no more data waiting, then parses everything
					// collected so far; a zero-length read means the peer closed.
					do {
						int numRead;
						if ((numRead = _stream.Read (buffer, 0, buffer.Length)) > 0) {
							memoryStream.Write (buffer, 0, numRead);
						} else {
							//Disconnected
							Disconnect ();
							return;
						}
					} while (_stream.DataAvailable);

					var packets = Packet.TryParse (memoryStream.ToArray ());
					// On null the bytes stay in memoryStream and later reads are appended until
					// the last message is complete.
					if (packets != null) {
						memoryStream.SetLength (0);
						_connection.Process (packets);
					}
					Thread.Sleep (30);
				} catch { 
					// Any error, including one from Process, disconnects; the loop then ends
					// because Connected is false.
					Disconnect();
				}
			}
		}
        
		/// <summary>
		/// Runs once per connection because of the locked Connected check, also when both worker
		/// threads call it at once. Queued messages are dropped, and both worker loops end once
		/// Connected is false.
		/// </summary>
		public void Disconnect()
		{
			lock (_disconnectLock) {
				if (!Connected) {
					return;
				}
				Connected = false;
			}
			if (_client != null) {
				_client.Close ();
			}
			if (_stream != null) {
				_stream.Close ();
			}
			lock (_messageQueue) {
				_messageQueue = new Queue ();
			}
			_connection.Delegate.ConnectionDidDisconnect (_connection);
		}
	}
}
