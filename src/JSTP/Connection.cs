/*
 * Numbers outgoing calls, matches their replies and sends every outgoing packet through one
 * NUL-terminated path. Call takes the next index under the _callbacks lock and stores the callback
 * there. Process removes and runs the callback for each reply, hands events to EventReceived and
 * answers pings. Send writes at once only after Connect has sent the handshake on a live socket;
 * otherwise it queues in _held, whose lock covers both the queue and _shaken.
 */
using System;
using System.Collections.Generic;
using JSTP.Types;

namespace JSTP
{
	/// <summary>
	/// Talks JSTP to the 'game' interface over a TCPSocket. Callbacks and events arrive on the
	/// socket's receiving thread.
	/// </summary>
	public class Connection
	{
		private const string Interface = "game";
		private readonly TCPSocket _socket;
		private readonly Dictionary<int, Callback> _callbacks = new Dictionary<int, Callback> ();
		private readonly List<string> _held = new List<string> ();
		private bool _shaken;
		private int _lastIndex;

		public Connection(Configuration configuration, IConnectionDelegate connectionDelegate)
		{
			Delegate = connectionDelegate;
			_socket = new TCPSocket (configuration, this);
		}

		public IConnectionDelegate Delegate { get; private set; }
		public Action<string, JSArray> EventReceived { get; set; }
		public bool Connected { get { return _socket.Connected; } }

		/// <summary>
		/// Blocks until a host connects or all failed. Packets sent before the handshake, also from
		/// ConnectionDidConnect, are held and follow it.
		/// </summary>
		public void Connect()
		{
			lock (_held) {
				// Cleared first so Sends made during a reconnect queue up instead of going out
				// ahead of the new handshake.
				_shaken = false;
			}
			_socket.Connect ();
			lock (_held) {
				if (!_socket.Connected) {
					return;
				}
				// The handshake and the flush happen under one lock, so a concurrent Send waits
				// and lands after them.
				_socket.Send (new Packet (0, Packet.PacketKind.Handshake, Interface).Stringify () + "\0");
				foreach (var message in _held) {
					_socket.Send (message);
				}
				_held.Clear ();
				_shaken = true;
			}
		}

		public void Disconnect()
		{
			_socket.Disconnect ();
		}

		public bool CheckConnection()
		{
			return _socket.CheckConnection ();
		}

		public void Call(string method, JSArray args, Callback callback)
		{
			int index;
			lock (_callbacks) {
				// The handshake uses index 0, so calls start at 1; a call with a null callback
				// still uses up an index.
				index = ++_lastIndex;
				if (callback != null) {
					_callbacks [index] = callback;
				}
			}
			Send (new Packet (index, Packet.PacketKind.Call, Interface, method, args));
		}

		public void DropCallbacks()
		{
			lock (_callbacks) {
				_callbacks.Clear ();
			}
		}

		public void Process(Packet[] packets)
		{
			foreach (var packet in packets) {
				switch (packet.Kind) {
				case Packet.PacketKind.Callback:
					Callback callback;
					lock (_callbacks) {
						// A reply whose index has no stored callback is skipped, and removal means
						// each callback runs once at most; this break leaves only the switch, so
						// the loop goes on.
						if (!_callbacks.Remove (packet.Index, out callback)) {
							break;
						}
					}
					if (packet.PayloadIdentifier == "error") {
						var error = (JSArray)packet.Payload;
						// The error payload is [code] or [code, message]; for example [5,'bad']
						// gives code 5 and message bad, and [5] gives a null message.
						callback (null, new JSTPError ((JSNumber)error [0], error.Length > 1 ? (JSString)error [1] : null));
					} else {
						callback (packet.Payload as JSArray, null);
					}
					break;
				case Packet.PacketKind.Event:
					if (EventReceived != null) {
						EventReceived (packet.PayloadIdentifier, packet.Payload as JSArray);
					}
					break;
				case Packet.PacketKind.Ping:
					Send (new Packet (packet.Index, Packet.PacketKind.Pong));
					break;
				}
			}
		}

		private void Send(Packet packet)
		{
			var message = packet.Stringify () + "\0";
			lock (_held) {
				// After a disconnect, messages queue too and go out after the next Connect's
				// handshake.
				if (_shaken && _socket.Connected) {
					_socket.Send (message);
				} else {
					_held.Add (message);
				}
			}
		}
	}
}
