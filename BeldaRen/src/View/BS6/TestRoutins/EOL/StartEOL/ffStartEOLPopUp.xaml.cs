using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.EOL.StartEOL
{
    /// <summary>
    /// Start popup shared by the routine pages: Start closes it and sends its routine key, so the
    /// page that subscribed to that key goes on with its routine; Cancel only closes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ffStartEOLPopUp : PopupPage
    {
        private readonly string routineKey;

        public ffStartEOLPopUp(string routineKey)
        {
            InitializeComponent();
            this.routineKey = routineKey;
        }

        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            MessagingCenter.Send(this, routineKey);
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
