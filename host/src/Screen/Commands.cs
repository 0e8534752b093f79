// Stands in for the phone's touch screen and back button: commands from standard input use the screen as a finger would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using BeldaRen.Host.Platform;
using Xamarin.Forms;

namespace BeldaRen.Host.Screen
{
    /// <summary>
    /// Reads one command a line: show, tap, type, pick, back, wait, network, quit. After each command the
    /// host waits until the app has settled (no UI work, no open HTTP request) and shows the screen.
    /// </summary>
    public class Commands
    {
        const string Help = "commands: show | tap <button text or x:Name>[#n] | type <entry x:Name, placeholder or label beside>[#n] <text> | pick <list item text>[#n] | back | wait <seconds> | network off|on | quit";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);
        static readonly TimeSpan MaxSettle = TimeSpan.FromSeconds(60);
        static readonly TimeSpan MaxBusy = TimeSpan.FromSeconds(20);
        static readonly TimeSpan Steady = TimeSpan.FromSeconds(2);
        static readonly TimeSpan LookEvery = TimeSpan.FromMilliseconds(250);

        readonly MainThread mainThread;
        readonly NetworkActivity network;
        readonly PageLifecycle lifecycle;
        readonly Dialogs dialogs;
        readonly ScreenBuilder screen;

        public Commands(MainThread mainThread, NetworkActivity network, PageLifecycle lifecycle, Dialogs dialogs, ScreenBuilder screen)
        {
            this.mainThread = mainThread;
            this.network = network;
            this.lifecycle = lifecycle;
            this.dialogs = dialogs;
            this.screen = screen;
        }

        /// <summary>
        /// Runs the commands until quit or the end of the input.
        /// </summary>
        public void Run()
        {
            var echo = Console.IsInputRedirected;
            Settle();
            Show();
            while (true)
            {
                if (!echo)
                {
                    Console.Write("> ");
                }

                var line = Console.ReadLine();
                if (line == null)
                {
                    return;
                }

                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (echo)
                {
                    Console.WriteLine("> " + line);
                }

                var space = line.IndexOf(' ');
                var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                if (verb == "quit")
                {
                    return;
                }

                if (Execute(verb, argument))
                {
                    Settle();
                    Show();
                }
            }
        }

        /// <summary>
        /// Returns true when the command may have changed the screen.
        /// </summary>
        bool Execute(string verb, string argument)
        {
            switch (verb)
            {
                case "show":
                    return true;
                case "tap":
                    return Use(s => s.Taps, argument, "nothing to tap named", target => target.Act());
                case "pick":
                    return Use(s => s.Items, argument, "no list item", target => target.Act());
                case "type":
                    return Type(argument);
                case "back":
                    mainThread.Invoke(Back);
                    return true;
                case "wait":
                    if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                    {
                        Console.WriteLine("wait needs a number of seconds");
                        return false;
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return true;
                case "network":
                    return Network(argument);
                default:
                    Console.WriteLine(Help);
                    return false;
            }
        }

        /// <summary>
        /// "network off" or "network on": switches the phone's network as its settings would.
        /// </summary>
        static bool Network(string argument)
        {
            var on = string.Equals(argument, "on", StringComparison.OrdinalIgnoreCase);
            if (!on && !string.Equals(argument, "off", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("network needs off or on");
                return false;
            }

            Xamarin.Essentials.Connectivity.NetworkAccess = on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None;
            ((Plugin.Connectivity.ConnectivityImplementation)Plugin.Connectivity.CrossConnectivity.Current).IsConnected = on;
            return true;
        }

        bool Use(Func<Snapshot, List<Target>> targets, string name, string missing, Action<Target> act)
        {
            return mainThread.Invoke(() =>
            {
                var found = Snapshot.Find(targets(screen.Build()), name);
                if (found.Count == 0)
                {
                    Console.WriteLine(missing + " \"" + name + "\" on the screen");
                    return false;
                }

                if (found.Count > 1)
                {
                    Console.WriteLine("\"" + name + "\" names " + found.Count + " things: " + string.Join("; ", found.Select(t => t.Label)) + " (" + name + "#1 to " + name + "#" + found.Count + " name each of them)");
                    return false;
                }

                if (!found[0].Enabled)
                {
                    Console.WriteLine(found[0].Label + " is disabled");
                    return false;
                }

                act(found[0]);
                return true;
            });
        }

        /// <summary>
        /// "type name text": the name is the longest run of leading words that names an entry (or
        /// a quoted name), the rest is the text. The text replaces the entry's text, cut to its
        /// MaxLength as the keyboard would.
        /// </summary>
        bool Type(string argument)
        {
            return mainThread.Invoke(() =>
            {
                var entries = screen.Build().Entries;
                string name = null, text = null;
                List<Target> found = null;
                if (argument.StartsWith("\"", StringComparison.Ordinal) && argument.IndexOf('"', 1) > 0)
                {
                    var end = argument.IndexOf('"', 1);
                    name = argument.Substring(1, end - 1);
                    text = argument.Substring(end + 1).TrimStart();
                    found = Snapshot.Find(entries, name);
                }
                else
                {
                    var words = argument.Split(' ');
                    for (var count = words.Length; count >= 1 && (found == null || found.Count == 0); count--)
                    {
                        name = string.Join(" ", words.Take(count));
                        text = string.Join(" ", words.Skip(count));
                        found = Snapshot.Find(entries, name, exactOnly: true);
                    }
                }

                if (found == null || found.Count != 1)
                {
                    Console.WriteLine(found == null || found.Count == 0 ? "no entry named \"" + argument + "\" on the screen" : "\"" + name + "\" names " + found.Count + " entries (" + name + "#1 to " + name + "#" + found.Count + " name each of them)");
                    return false;
                }

                var input = found[0].Input;
                if (!found[0].Enabled)
                {
                    Console.WriteLine(found[0].Label + " does not take text");
                    return false;
                }

                if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                {
                    text = text.Substring(0, input.MaxLength);
                }

                input.Text = text;
                return true;
            });
        }

        /// <summary>
        /// The back button: it closes an alert, then the menu, then a modal page (unless the page
        /// keeps it), else the page goes back; on the first page the app would go to the background.
        /// </summary>
        void Back()
        {
            if (dialogs.Dismiss())
            {
                return;
            }

            var application = Application.Current;
            var shown = PageLifecycle.VisiblePages(application);
            var flyout = shown.OfType<FlyoutPage>().LastOrDefault(p => p.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return;
            }

            var modal = application.NavigationProxy.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed() && application.NavigationProxy.ModalStack.LastOrDefault() == modal)
                {
                    lifecycle.PopModal();
                }

                return;
            }

            if (!application.MainPage.SendBackButtonPressed())
            {
                Console.WriteLine("(back on the first page: the app goes to the background)");
            }
        }

        /// <summary>
        /// Waits until no HTTP request has been open for a moment, the screen shows no working
        /// indicator, and either no UI work has run for a moment and no work waits to start in the
        /// background, or the screen's controls and progress have stayed the same for Steady (a
        /// page that polls, such as a running routine, whose Stop must be reachable). The UI and
        /// background work and the indicator count for at most MaxBusy, since a page may work for good.
        /// </summary>
        void Settle()
        {
            var start = DateTime.UtcNow;
            var steadySince = start;
            var lookedAt = DateTime.MinValue;
            string controls = null;
            while (DateTime.UtcNow - start < MaxSettle)
            {
                var busyLong = DateTime.UtcNow - start >= MaxBusy;
                var quiet = mainThread.IsQuietFor(Quiet) && ThreadPool.PendingWorkItemCount == 0;
                // A busy UI thread is looked at now and then only, so the look does not slow the app.
                if (network.IsQuietFor(Quiet) && (quiet || busyLong || DateTime.UtcNow - lookedAt >= LookEvery))
                {
                    lookedAt = DateTime.UtcNow;
                    var look = mainThread.Look(() => screen.Build());
                    var shown = string.Join("\n", look.Taps.Concat(look.Entries).Select(t => t.Label + (t.Enabled ? string.Empty : " (disabled)"))
                        .Concat(look.Lines.Where(l => l.TrimStart().StartsWith("[progress]", StringComparison.Ordinal))));
                    if (shown != controls)
                    {
                        controls = shown;
                        steadySince = DateTime.UtcNow;
                    }

                    if (busyLong || (quiet || DateTime.UtcNow - steadySince >= Steady) && !look.Busy)
                    {
                        return;
                    }
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Writes the screen from the UI thread, so nothing the app writes lands in the middle.
        /// </summary>
        void Show()
        {
            mainThread.Invoke(() =>
            {
                var lines = screen.Build().Lines;
                Console.WriteLine("------------------------------------------------------------");
                foreach (var line in lines)
                {
                    Console.WriteLine(line);
                }

                Console.WriteLine("------------------------------------------------------------");
            });
        }
    }
}
