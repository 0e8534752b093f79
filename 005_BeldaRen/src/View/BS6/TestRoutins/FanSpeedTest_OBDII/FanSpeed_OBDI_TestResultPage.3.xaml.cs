using System;
using BeldaRen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.HelperClasses;
using Rg.Plugins.Popup.Services;
using BeldaRen.Popups;
using BeldaRen.DataBase.Table_Create_Helper;
using Xamarin.Helpers;
using System.Threading.Tasks;
using BeldaRen.Validations;
using Newtonsoft.Json;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using BeldaRen.Controller;
using BeldaRen.Model.IdentifyController;
using BeldaRen.Controls.PopupModel;
using Rg.Plugins.Popup.Contracts;
using System.Runtime.CompilerServices;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeed_OBDI_TestResultPage : BasePage
	{
		public FanSpeed_OBDI_TestResultPage()
		{
			InitializeComponent();
		}
        async void btn_home_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Home passes true and the other exits pass false; any exception from navigation
                // is swallowed, so the page stays open without an error.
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

        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.LogInformation("FanSpeedTest_OBDII", "SaveData started at: " + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));
            // The result is saved before leaving the page, so the saved record is complete once
            // the test list is shown again.
            await this.SaveData();
            Logger.LogInformation("FanSpeedTest_OBDII", "BackFunction started at: " + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));
            //EBU3ATGEN21322418-3228 Starts
            ClsTestRoutinePageChange.IsOBDIIFanSpeedTest = true;
            //EBU3ATGEN21322418-3228 Ends
            await this.BackFunction(false);
            Logger.LogInformation("FanSpeedTest_OBDII", "BackFunction completed at: " + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));
            // OK is disabled only after navigation returns, so a repeat tap during SaveData or
            // BackFunction can still run the save again.
            btnOk.IsEnabled = false;
        }

        async void btnNotOk_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.LogInformation("FanSpeedTest_OBDII", "btnNotOk_Clicked started at: " + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));
            // If IsNotOk is false, only IsOk is cleared and IsNotOk stays false; if it is already
            // true it is set true again. This block never sets IsNotOk to true from false.
            await Task.Run(() =>
            {
                //2023 BS6P1 EBU3ATGEN22824795: ACE - 1006768- FanSpeed Test App Issue(XML updated to default xml which removes custom validation) changed to false
                if (ClsOBDII.TestResult.IsNotOk == false)
                    ClsOBDII.TestResult.IsOk = false;
                else
                    ClsOBDII.TestResult.IsNotOk = true;
            }).ConfigureAwait(false);

            Logger.LogInformation("FanSpeedTest_OBDII", "Calling SaveData at: " + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));

            // SaveData runs after the flag update above has finished, so it saves the adjusted
            // IsOk value.
            await this.SaveData();

            Logger.LogInformation("FanSpeedTest_OBDII", "btnNotOk_Clicked completed at: " + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff"));
            //EBU3ATGEN21322418-3228 Starts
            ClsTestRoutinePageChange.IsOBDIIFanSpeedTest = true;
            //EBU3ATGEN21322418-3228 Ends

            await this.BackFunction(false);
        }
    }
}
