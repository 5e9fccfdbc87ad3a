namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Starts at 1, so the default 0 matches neither collection.
	/// </summary>
	public enum LeaderboardCollection
	{
		// For a leaderboard collection of all players.
		Public = 1, 
        
		// For a leaderboard collection of all connected players.
		Social = 2
		

	}
}
