namespace GooglePlayGames.BasicApi.Nearby
{
	/// <summary>
	/// Used by the callback of the TryInitialize method to indicate status.
	/// </summary>
	public enum InitializationStatus
	{
		/// <summary>
		/// We have successfully connected to the Nearby Connection API.
		/// </summary>
		Success = 0,

		/// <summary>
		/// A critical update of Google Play services is required in order
		/// to use the Nearby Connection API; we ask the user to accept
		/// the update.
		/// </summary>
		VersionUpdateRequired = 1,

		/// <summary>
		/// A critical internal error has occurred - the Nearby Connection API
		/// is unavailable.
		/// </summary>
		InternalError = 2
	}
}
