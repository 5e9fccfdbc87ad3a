using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
	/// <summary>
	/// <para>An API for accessing a player\'s play statistics as collected by Google Play games.</para><para>For more information, see the <thirdparty-link doc="">Viewing Game Statistics</thirdparty-link> developer\'s guide. </para>
	/// </summary>
	/// <java-name>
	/// com/google/android/gms/games/stats/Stats
	/// </java-name>
	public interface Stats
	{
		/// <summary>
		/// <para>Loads the play statistics of the current player. </para>
		/// </summary>
		/// <returns>
		/// <para>the pending result of the request </para>
		/// </returns>
		/// <java-name>
		/// loadPlayerStats
		/// </java-name>
		PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
	}

	/// <summary>
	/// <para>This is the object passed to the callback of the method #loadPlayerStats(GoogleApiClient, boolean).</para>
	/// </summary>
	/// <java-name>
	/// com/google/android/gms/games/stats/Stats$LoadPlayerStatsResult
	/// </java-name>
	public interface Stats_LoadPlayerStatsResult : global::Com.Google.Android.Gms.Common.Api.Result
	{
		/// <summary>
		/// <para>Returns the player stats for this request.</para>
		/// </summary>
		/// <returns>
		/// <para>the player stats. </para>
		/// </returns>
		/// <java-name>
		/// getPlayerStats
		/// </java-name>
		PlayerStats getPlayerStats();
	}
}
