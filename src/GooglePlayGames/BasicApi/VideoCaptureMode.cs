using GooglePlayGames;
using GooglePlayGames.Native;

namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Represents the video capture mode currently being used, if video capture is active.
	/// </summary>
	public enum VideoCaptureMode
	{
		/// <summary>
		/// An unknown video capture mode, could mean we have not yet been able to
		/// fetch it from the video capture overlay.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// Video capture is in File mode
		/// </summary>
		File = 0,

		/// <summary>
		/// Video capture is in Stream mode
		/// </summary>
		Stream = 1

	}
}
