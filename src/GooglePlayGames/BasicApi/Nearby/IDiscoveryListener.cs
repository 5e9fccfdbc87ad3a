namespace GooglePlayGames.BasicApi.Nearby
{
	/// <summary>
	/// Interface to receive events from discovering endpoints.
	/// </summary>
	public interface IDiscoveryListener
	{
		/// <summary>
		/// Method called when a remote endpoint has been discovered and advertising.
		/// </summary>
		/// <param name="discoveredEndpoint">Discovered endpoint.</param>
		void OnEndpointFound(GooglePlayGames.BasicApi.Nearby.EndpointDetails discoveredEndpoint);

		/// <summary>
		/// Method called when an endpoint has stopped advertising.
		/// </summary>
		/// <param name="lostEndpointId">Lost endpoint.</param>
		void OnEndpointLost(string lostEndpointId);
	}
}
