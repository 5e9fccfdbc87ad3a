// A plain stand-in for the Crosstales Bad Word Filter (Crosstales.BWF, Crosstales.Common.Util): a small word filter that loads its lists from its sources' files and finds or masks their words.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.BWF.Manager;
using Crosstales.BWF.Model;
using Crosstales.BWF.Provider;
using UnityEngine;

namespace Crosstales.BWF
{
    public static class BWFManager
    {
        public static bool isReady => BadWordManager.Instance != null;

        /// <summary>
        /// The mask is ignored: every source of every provider is listed, since only bad-word lists
        /// exist here.
        /// </summary>
        public static List<Source> Sources(ManagerMask mask) =>
            BadWordManager.Instance.BadWordProviderLTR.SelectMany(p => p.Sources).ToList();

        /// <summary>
        /// Only the filters are rebuilt, from the words the providers already hold; no word file is
        /// read again here.
        /// </summary>
        public static void Load(ManagerMask mask) => BadWordManager.Instance.Load();

        public static bool Contains(string text, ManagerMask mask, params string[] sources) =>
            !string.IsNullOrEmpty(text) && BadWordManager.Instance.Filters(sources).Any(f => f.IsMatch(text));

        public static string ReplaceAll(string text, ManagerMask mask, params string[] sources) =>
            string.IsNullOrEmpty(text) ? text : BadWordManager.Instance.Filters(sources)
                .Aggregate(text, (t, f) => f.Replace(t, m => new string('*', m.Length)));
    }
}

namespace Crosstales.BWF.Model
{
    [Flags]
    public enum ManagerMask { BadWord = 1 }

    public class Source
    {
        public string Name;
        public string URL;
    }
}

namespace Crosstales.BWF.Provider
{
    public abstract class BaseProvider : MonoBehaviour
    {
        public Source[] Sources = new Source[0];

        public abstract void Load();
    }

    /// <summary>Reads each source's file (one word a line, '#' starts a comment line) from its file URL.</summary>
    public class BadWordProvider : BaseProvider
    {
        internal readonly Dictionary<string, string[]> Words = new Dictionary<string, string[]>();

        public override void Load()
        {
            Words.Clear();
            foreach (var source in Sources)
            {
                var path = string.IsNullOrEmpty(source.URL) ? null : new Uri(source.URL).LocalPath;
                // Only local file URLs give words here; a source with no URL or no file is skipped
                // with a log line and gets no filter.
                if (path == null || !File.Exists(path))
                {
                    Debug.Log("BWF: no word list for source " + source.Name);
                    continue;
                }
                Words[source.Name] = File.ReadAllLines(path).Select(l => l.Trim()).Where(w => w.Length > 0 && !w.StartsWith("#")).ToArray();
            }
        }
    }
}

namespace Crosstales.BWF.Manager
{
    public class BadWordManager : MonoBehaviour
    {
        internal static BadWordManager Instance;

        public List<BadWordProvider> BadWordProviderLTR = new List<BadWordProvider>();

        private readonly Dictionary<string, Regex> filters = new Dictionary<string, Regex>();

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(transform.root.gameObject);
            // The game's filter object sets its sources in the inspector; here they are the three the game names.
            if (BadWordProviderLTR.Count == 0)
            {
                var provider = gameObject.AddComponent<BadWordProvider>();
                provider.Sources = new[] { "english", "russian", "ukrainian" }.Select(n => new Source { Name = n }).ToArray();
                BadWordProviderLTR.Add(provider);
            }
            Load();
        }

        /// <summary>Builds one whole-word, case-blind filter for each source from the providers' lists.</summary>
        internal void Load()
        {
            filters.Clear();
            foreach (var pair in BadWordProviderLTR.SelectMany(p => p.Words).Where(p => p.Value.Length > 0))
            {
                filters[pair.Key] = new Regex(@"(?<!\w)(" + string.Join("|", pair.Value.Select(Regex.Escape)) + @")(?!\w)",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }

        internal IEnumerable<Regex> Filters(string[] sources) =>
            filters.Where(f => sources == null || sources.Length == 0 || sources.Contains(f.Key)).Select(f => f.Value);
    }
}

namespace Crosstales.Common.Util
{
    public abstract class BaseHelper
    {
        public static string ValidURLFromFilePath(string path) => new Uri(Path.GetFullPath(path)).AbsoluteUri;
    }
}
