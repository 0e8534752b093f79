/*
 * Collects a parameter code from the user and, when the page was opened with "WriteParameter",
 * sends the trimmed code as a two-element string array through MessagingCenter under "Parameter"
 * and then removes the page.
 */
using System;
using BeldaRen.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Parameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddParameterPage : ContentPage
    {

        /// <summary>
        /// Set once by the constructor and read by OkClicked to choose what happens after a code is
        /// entered.
        /// </summary>
        string WhichPage = string.Empty;
        public AddParameterPage(string PageType)
        {
            InitializeComponent();
            WhichPage = PageType;
        }

        async void OkClicked(object sender, EventArgs e)
        {
            try
            {
                // A whitespace-only entry passes this check.
                if (string.IsNullOrEmpty(txtId.Text))
                {
                    await DisplayAlert("Alert", "Please enter parameter code.", "Ok");
                    return;
                }
                // Only spaces are trimmed, so " P12 " becomes {"P12", ""}, with the second element
                // always empty.
                string[] strData = { txtId.Text.Trim(' '), "" };

                switch (WhichPage)
                {
                    case "Calebration":
                        break;
                    case "WriteParameter":
                        MessagingCenter.Send<AddParameterPage, string[]>(this, "Parameter", strData);
                        // Runs after Send, so subscribers receive the code before the page leaves
                        // the navigation stack.
                        Navigation.RemovePage(this);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        void BackClicked(object sender, EventArgs e)
        {
            // The returned task is not awaited.
            Navigation.PopAsync();
        }
    }
}
