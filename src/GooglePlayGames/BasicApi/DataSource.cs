namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// The data source from which data should be fetched from.
	/// </summary>
	public enum DataSource
	{
		/// <summary>
		/// Read from cache or network.
		/// </summary>
		ReadCacheOrNetwork,

		/// <summary>
		/// Read from network.
		/// </summary>
		ReadNetworkOnly

	}
}
