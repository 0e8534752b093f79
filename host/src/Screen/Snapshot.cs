// Stands in for the phone's display and touch screen: what is shown, and what a finger can reach on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BeldaRen.Host.Screen
{
    /// <summary>
    /// One look at the screen: its text lines and the things on it that can be tapped, typed
    /// into or picked from a list.
    /// </summary>
    public class Snapshot
    {
        public List<string> Lines { get; } = new List<string>();

        public List<Target> Taps { get; } = new List<Target>();

        public List<Target> Entries { get; } = new List<Target>();

        public List<Target> Items { get; } = new List<Target>();

        /// <summary>
        /// True while the screen shows that the app is working (a running activity indicator or a
        /// busy page).
        /// </summary>
        public bool Busy { get; set; }

        /// <summary>
        /// The targets one of whose names is the given text, else (when the text names none) the
        /// targets whose names contain it, unless only exact names count; case is ignored. Where
        /// the text names nothing, "text#n" is the n-th, from the top of the screen, of the
        /// targets that text names.
        /// </summary>
        public static List<Target> Find(IEnumerable<Target> targets, string text, bool exactOnly = false)
        {
            var list = targets.ToList();
            var found = Match(list, text, exactOnly);
            var hash = (text ?? string.Empty).LastIndexOf('#');
            if (found.Count == 0 && hash > 0 && int.TryParse(text.Substring(hash + 1), out var position) && position >= 1)
            {
                var all = Match(list, text.Substring(0, hash), exactOnly);
                return all.Skip(position - 1).Take(1).ToList();
            }

            return found;
        }

        static List<Target> Match(List<Target> list, string text, bool exactOnly)
        {
            var wanted = Normalize(text);
            var exact = list.Where(t => t.Names.Any(n => Normalize(n) == wanted)).ToList();
            if (exact.Count > 0 || wanted.Length == 0 || exactOnly)
            {
                return exact;
            }

            return list.Where(t => t.Names.Any(n => Normalize(n).Contains(wanted))).ToList();
        }

        static string Normalize(string text)
        {
            return string.Join(" ", (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Something on the screen a finger can use, known by its names (its text, x:Name,
    /// placeholder, image).
    /// </summary>
    public class Target
    {
        public Target(string label, IEnumerable<string> names, Action act, bool enabled = true)
        {
            Label = label;
            Names = names.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
            Act = act;
            Enabled = enabled;
        }

        public string Label { get; }

        public IReadOnlyList<string> Names { get; }

        public Action Act { get; }

        public bool Enabled { get; }

        /// <summary>
        /// For an entry: the text box to type into.
        /// </summary>
        public InputView Input { get; set; }
    }
}
