using GooglePlayGames;
using GooglePlayGames.Native;

namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Represents the video quality level currently being used, if video capture is active.
	/// If no video capture is active, this can be used to set the desired video quality level.
	/// </summary>
	public enum VideoQualityLevel
	{
		/// <summary>
		/// Represents an unknown video quality level, generally
		/// means we haven't been able to fetch it from the video
		/// capture overlay.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// Standard Defintion
		/// </summary>
		SD = 0,

		/// <summary>
		/// High Definition
		/// </summary>
		HD = 1,

		/// <summary>
		/// Ultra High Definition
		/// </summary>
		XHD = 2,

		/// <summary>
		/// Full High Definition
		/// </summary>
		FullHD = 3

	}
}
