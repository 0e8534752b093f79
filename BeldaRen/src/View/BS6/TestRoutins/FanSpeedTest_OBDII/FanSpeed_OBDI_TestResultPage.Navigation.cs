/*
 * Wires the home and exit buttons of the fan speed test result page to the inherited BackFunction,
 * passing true for home and false for exit; each handler catches and discards any exception from
 * that call.
 */
using System;
using BeldaRen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Rg.Plugins.Popup.Contracts;
using System.Runtime.CompilerServices;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    public partial class FanSpeed_OBDI_TestResultPage : BasePage
	{
		public FanSpeed_OBDI_TestResultPage()
		{
			// Must run first so the XAML-defined controls and their Clicked handlers exist.
			InitializeComponent();
		}
        async void btn_home_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                await this.BackFunction(true);
            }
            catch (Exception)
            {
            }
        }

        async void btn_exit_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                await this.BackFunction(false);
            }
            catch (Exception)
            {
            }
        }
    }
}
