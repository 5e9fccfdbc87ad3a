using GooglePlayGames;
using GooglePlayGames.Native;

namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Represents all possible video capture overlay states
	/// </summary>
	public enum VideoCaptureOverlayState
	{
		/// <summary>
		/// The video capture overlay is in an unknown state, could mean the state
		/// hasn't been fetch from the video capture overlay yet.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// The video capture overlay has been shown
		/// </summary>
		Shown = 1,

		/// <summary>
		/// The video capture overlay has been started
		/// </summary>
		Started = 2,

		/// <summary>
		/// The video capture overlay has been stopped
		/// </summary>
		Stopped = 3,

		/// <summary>
		/// The video capture overlay has been dismissed
		/// </summary>
		Dismissed = 4
	}
}
