/*
 * Lets the owner of a Connection hear of connects, failures with a SocketError, and disconnects.
 */
using System.Net.Sockets;

namespace JSTP
{
	public interface IConnectionDelegate
	{
		void ConnectionDidConnect(Connection connection);
		void ConnectionDidFailWithError(Connection connection, SocketError error);
		void ConnectionDidDisconnect(Connection connection);
	}
}
