// Stands in for XF.Material's AlertDialog builder: a one-button alert shown through the main page's DisplayAlert.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XF.Material.Forms.UI.Dialogs
{
    public class AlertDialog
    {
        string okayText;
        string content;

        public static AlertDialog Build()
        {
            return new AlertDialog();
        }

        public AlertDialog SetOkayText(string text)
        {
            okayText = text;
            return this;
        }

        /// <summary>
        /// The alert closes only through its button, so a dialog that is not cancelable is what
        /// it shows in either case.
        /// </summary>
        public AlertDialog SetCancelable(bool cancelable)
        {
            return this;
        }

        public AlertDialog SetContent(string text)
        {
            content = text;
            return this;
        }

        /// <summary>
        /// Shows the dialog; okay runs after the button is pressed.
        /// </summary>
        public Task AndCallbackOkay(Func<object, EventArgs, Task> okay)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(null, content, okayText);
                await okay(this, EventArgs.Empty);
            });
        }
    }
}
