namespace GooglePlayGames.BasicApi.Nearby
{
	/// <summary>
	/// Interface to receive events from connected remote endpoints.
	/// </summary>
	public interface IMessageListener
	{
		/// <summary>
		/// Method called when a message is received.
		/// </summary>
		/// <param name="remoteEndpointId">Remote endpoint identifier.</param>
		/// <param name="data">Message payload.</param>
		/// <param name="isReliableMessage">If set to <c>true</c> reliable message.</param>
		void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);

		/// <summary>
		/// Method called when an endpoint has disconnected from this one.
		/// </summary>
		/// <param name="remoteEndpointId">Remote endpoint identifier.</param>
		void OnRemoteEndpointDisconnected(string remoteEndpointId);
	}
}
