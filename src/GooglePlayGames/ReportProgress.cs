using System;

namespace GooglePlayGames
{
	/// <summary>
	/// A delegate for the open state callback.
	/// </summary>
	internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
