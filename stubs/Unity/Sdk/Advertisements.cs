// A plain stand-in for Unity Ads (UnityEngine.Advertisements): no ad network here, so an ad loads at once with nothing to fetch, is ready once loaded, and showing it ends Finished (nothing is shown).
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>The placements whose ad has loaded; asking for one loads it.</summary>
        private static readonly HashSet<string> loaded = new HashSet<string>();

        public static bool IsReady(string placementId)
        {
            loaded.Add(placementId);
            return true;
        }

        /// <summary>A loaded ad plays to its end; one not loaded fails.</summary>
        public static void Show(string placementId, ShowOptions showOptions) =>
            showOptions?.resultCallback?.Invoke(loaded.Contains(placementId) ? ShowResult.Finished : ShowResult.Failed);
    }
}
