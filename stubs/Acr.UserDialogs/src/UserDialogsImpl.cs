// Stands in for Acr.UserDialogs' platform implementation of IUserDialogs.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Alerts reach the platform through the main page's DisplayAlert; the busy indicator is written
    /// to standard output when it is shown and when it is closed.
    /// </summary>
    public class UserDialogsImpl : IUserDialogs
    {
        const string DefaultOkText = "Ok";
        const string DefaultCancelText = "Cancel";

        static readonly object IndicatorLock = new object();
        static bool indicatorShown;

        public void Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Device.InvokeOnMainThreadAsync(
                () => Application.Current.MainPage.DisplayAlert(title, message, okText ?? DefaultOkText));
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return Device.InvokeOnMainThreadAsync(
                () => Application.Current.MainPage.DisplayAlert(title, message, okText ?? DefaultOkText, cancelText ?? DefaultCancelText));
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
            {
                dialog.Show();
            }

            return dialog;
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            new ProgressDialog(title).Show();
        }

        public void HideLoading()
        {
            HideIndicator();
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            var dialog = new ProgressDialog(config.Title);
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// There is one busy indicator on screen, as on the device: showing another replaces its
        /// text, and closing any of them hides it.
        /// </summary>
        static void ShowIndicator(string title)
        {
            lock (IndicatorLock)
            {
                indicatorShown = true;
                Console.WriteLine("[loading] " + title);
            }
        }

        static void HideIndicator()
        {
            lock (IndicatorLock)
            {
                if (!indicatorShown)
                {
                    return;
                }

                indicatorShown = false;
                Console.WriteLine("[loading closed]");
            }
        }

        sealed class ProgressDialog : IProgressDialog
        {
            readonly string title;

            public ProgressDialog(string title)
            {
                this.title = title;
            }

            public void Show()
            {
                ShowIndicator(title);
            }

            public void Dispose()
            {
                HideIndicator();
            }
        }
    }
}
