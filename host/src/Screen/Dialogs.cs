// Stands in for Xamarin.Forms.Platform.Android's popup requests: the alerts, action sheets and busy indicator pages ask the platform for.
using System;
using System.Collections.Generic;
using System.Linq;
using BeldaRen.Host.Platform;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BeldaRen.Host.Screen
{
    /// <summary>
    /// Receives the requests that Xamarin.Forms sends the platform through MessagingCenter and
    /// keeps them open until they are answered from the commands. The newest dialog is on top.
    /// </summary>
    public class Dialogs
    {
        readonly MainThread mainThread;
        readonly List<Dialog> open = new List<Dialog>();
        readonly HashSet<Page> busyPages = new HashSet<Page>();

        public Dialogs(MainThread mainThread)
        {
            this.mainThread = mainThread;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName,
                (page, arguments) => mainThread.BeginInvoke(() => open.Add(new AlertDialog(arguments))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName,
                (page, arguments) => mainThread.BeginInvoke(() => open.Add(new ActionSheetDialog(arguments))));
            MessagingCenter.Subscribe<Page, bool>(this, Page.BusySetSignalName,
                (page, busy) => mainThread.BeginInvoke(() =>
                {
                    if (busy)
                    {
                        busyPages.Add(page);
                    }
                    else
                    {
                        busyPages.Remove(page);
                    }
                }));
        }

        /// <summary>
        /// The dialog on top, or null.
        /// </summary>
        public Dialog Top => open.LastOrDefault();

        public bool IsBusy(Page page)
        {
            return busyPages.Contains(page);
        }

        /// <summary>
        /// Presses a button of the dialog on top. Returns false when it has no such button.
        /// </summary>
        public bool Press(string button)
        {
            var dialog = Top;
            if (dialog == null || !dialog.Press(button))
            {
                return false;
            }

            open.Remove(dialog);
            return true;
        }

        /// <summary>
        /// The back button closes the dialog on top as its cancel button would.
        /// </summary>
        public bool Dismiss()
        {
            var dialog = Top;
            if (dialog == null)
            {
                return false;
            }

            dialog.Dismiss();
            open.Remove(dialog);
            return true;
        }

        public abstract class Dialog
        {
            public abstract string Kind { get; }

            public abstract string Title { get; }

            public abstract string Message { get; }

            public abstract IReadOnlyList<string> Buttons { get; }

            public abstract bool Press(string button);

            public abstract void Dismiss();

            protected static bool Same(string a, string b)
            {
                return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// DisplayAlert: the accept button answers true, the cancel button false. "OK" presses the
        /// accept button, or the only button of a one-button alert.
        /// </summary>
        class AlertDialog : Dialog
        {
            readonly AlertArguments arguments;

            public AlertDialog(AlertArguments arguments)
            {
                this.arguments = arguments;
            }

            public override string Kind => "alert";

            public override string Title => arguments.Title;

            public override string Message => arguments.Message;

            public override IReadOnlyList<string> Buttons => new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToList();

            public override bool Press(string button)
            {
                if (arguments.Accept != null && (Same(button, arguments.Accept) || Same(button, "OK")))
                {
                    arguments.SetResult(true);
                    return true;
                }

                if (Same(button, arguments.Cancel) || (arguments.Accept == null && Same(button, "OK")))
                {
                    arguments.SetResult(false);
                    return true;
                }

                return false;
            }

            public override void Dismiss()
            {
                arguments.SetResult(false);
            }
        }

        /// <summary>
        /// DisplayActionSheet: answers the text of the pressed button.
        /// </summary>
        class ActionSheetDialog : Dialog
        {
            readonly ActionSheetArguments arguments;

            public ActionSheetDialog(ActionSheetArguments arguments)
            {
                this.arguments = arguments;
            }

            public override string Kind => "action sheet";

            public override string Title => arguments.Title;

            public override string Message => null;

            public override IReadOnlyList<string> Buttons =>
                (arguments.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(b => b != null).ToList();

            public override bool Press(string button)
            {
                var pressed = Buttons.FirstOrDefault(b => Same(b, button));
                if (pressed == null)
                {
                    return false;
                }

                arguments.SetResult(pressed);
                return true;
            }

            public override void Dismiss()
            {
                arguments.SetResult(arguments.Cancel);
            }
        }
    }
}
