namespace GooglePlayGames.BasicApi.Multiplayer
{
	/// <summary>
	/// A delegate used for multiplayer.
	/// </summary>
	public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);

}
