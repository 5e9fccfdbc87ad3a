// A plain stand-in for Unity Ads (UnityEngine.Advertisements): no ad network here, so no ad is ready and every show fails, unless a test's own call sets them.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Set by a test: whether an ad is ready, and how showing it ends.</summary>
        public static bool AdReady;
        public static ShowResult AdResult = ShowResult.Failed;

        public static bool IsReady(string placementId) => AdReady;

        public static void Show(string placementId, ShowOptions showOptions) =>
            showOptions?.resultCallback?.Invoke(AdReady ? AdResult : ShowResult.Failed);
    }
}
