namespace GooglePlayGames.BasicApi.Events
{
	/// <summary>
	/// The visibility of an event.
	/// </summary>
	public enum EventVisibility
	{
		/// <summary>
		/// Indicates that this event is hidden.
		/// </summary>
		Hidden = 1,

		/// <summary>
		/// Indicates that this event is revealed
		/// </summary>
		Revealed = 2
	}
}
