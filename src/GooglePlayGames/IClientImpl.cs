using GooglePlayGames.BasicApi;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames
{
	/// <summary>
	/// Interface representing a concrete <code> GooglePlayGames.PlayGamesClientFactory </code>
	/// </summary>
	internal interface IClientImpl
	{
		/// <param name="clientConfig"> The client configuraiton to build a platform configuration
		/// from </param>
		/// <returns> The platform configuration.
		/// </returns>
		PlatformConfiguration CreatePlatformConfiguration(PlayGamesClientConfiguration clientConfig);

		/// <param name="reset"> Whether or not to reset the current client </param>
		/// <returns> A client for fetching Oauth tokens                                    </returns>
		TokenClient CreateTokenClient(bool reset);

		/// <summary>
		/// Retrieve the players local stats
		/// </summary>
		/// <param name="apiClientPtr"> The Client that is used to provide the service call with the
		/// connection needed to call Google. </param>
		/// <param name="callback"> Callback to be invoke after the get operation completes </param>
		void GetPlayerStats(System.IntPtr apiClientPtr, System.Action<CommonStatusCodes, global::GooglePlayGames.BasicApi.PlayerStats> callback);

		/// <summary>
		/// Sets the gravity for popups in Native Client.
		/// </summary>
		/// <param name="apiClient"> The Client that is used to provide the service call with the
		/// connection needed to call Google. </param>
		void SetGravityForPopups(System.IntPtr apiClient, Gravity gravity);
	}
}
