using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
	/// <summary>
	/// The main class for Event Google Play games services.  Use this interface to access events.  You can
	/// get an instance of the Events client using PlayGamesPlatform.GetEventsClient() or
	/// PlayGamesPlatform.Events
	/// </summary>
	public interface IEventsClient
	{
		/// <summary>
		/// Loads all the event definitions.
		/// </summary>
		/// <param name="source">Source - defines whether or not to use the cache</param>
		/// <param name="callback">Callback - called when the events have been loaded</param>
		void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

		/// <summary>
		/// Load a specific event by id.
		/// </summary>
		/// <param name="source">Source - defines whether or not to use the cache</param>
		/// <param name="eventId">The id of the event to fetch</param>
		/// <param name="callback">Callback - called when the event has been loaded</param>
		void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, IEvent> callback);

		/// <summary>
		/// Increment a specific event by id.
		/// </summary>
		/// <param name="eventId">Event id to increment</param>
		/// <param name="stepsToIncrement">Number of steps to increment</param>
		void IncrementEvent(string eventId, uint stepsToIncrement);

	}
}
