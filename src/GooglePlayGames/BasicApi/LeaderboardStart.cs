namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Describes how the leaderboard should be started.
	/// </summary>
	public enum LeaderboardStart
	{
		/// <summary>
		/// For an unfiltered view of the top leaderboard scores.
		/// </summary>
		TopScores = 1,

		/// <summary>
		/// For a view centered on the player's own score.
		/// </summary>
		PlayerCentered = 2,
	}
}
