namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Starts at 1, so the default 0 is no time span.
	/// </summary>
	public enum LeaderboardTimeSpan
	{
		/// <summary>
		/// For scores within the current daily period.
		/// </summary>
		Daily = 1,

		/// <summary>
		/// For scores within the current weekly period.
		/// </summary>
		Weekly = 2,

		/// <summary>
		/// For all time scores.
		/// </summary>
		AllTime = 3,
	}
}
