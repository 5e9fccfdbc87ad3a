namespace JSTP.Constants
{
	/// <summary>
	/// Packet.TryParse wraps the receive buffer in these, its NULs turned into commas: the suffix adds
	/// the one last element that is never read, and an unfinished packet makes the text fail to parse.
	/// </summary>
	public static class Chunks
	{
		public const string KChunksFirst = "[";
		public const string KChunksLast = "null]";
	}
}

namespace JSTP.Utils { }
namespace JSTP.Infrastructure { }
namespace JSTP.Extensions { }
