/*
 * Hosts and port handed to the TCPSocket that each Connection creates.
 */
namespace JSTP
{
	public class Configuration
	{
		public string[] Hosts;
		public int Port;
	}
}
