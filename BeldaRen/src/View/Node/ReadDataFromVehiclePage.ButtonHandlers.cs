using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Linq;
using Torronix.Apis.Fido;

namespace BeldaRen.View.Node
{

    public partial class ReadDataFromVehiclePage : BasePage
    {
        #region UI LOgic
        /// <summary>
        /// Once clicked on BS6 then If page found will be allowed to proceed ...
        /// </summary>
        /// <param name="sender">
        /// The object which cause the method to RUN.
        /// </param>
        /// <param name="e">
        /// Event Arguments 
        /// </param>
        private void BS6Clicked(object sender, EventArgs e)
        {
            try
            {
                // App.Bs is set before the push, so BtnNext_Clicked later also goes to BS6Page.
                App.Bs = "BS6";
                Navigation.PushAsync(new BS.BS6Page(this.jwtStorage, deviceIdReader, loginStarter, activityScheduler, ServiceFactory, vdaProduct, physicalProduct, User, jobCardSession));

            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
            }
        }


        /// <summary>
        /// Event for when CLOSE event is clicked. This happens when USER wishes to close APP ...
        /// </summary>
        /// <param name="sender">
        /// The object which cause the method to RUN.
        /// </param>
        /// <param name="e">
        /// Event Arguments 
        /// </param>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // The close is handled by the platform's ICloseApplication implementation registered
            // with DependencyService.
            DependencyService.Get<ICloseApplication>().closeApplication();
        }

        /// <summary>
        /// Method will RUN only on back Button pressed
        /// </summary>
        /// <returns>true</returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the user can leave this page
            // only by disconnecting or moving on.
            return true;
        }
        #endregion UIlogic

        #region FUNCTIONAL AND DATA LOGIC

        /// <summary>
        /// This handles all the activities related to 
        /// reading the various parameters required to 
        /// fill in various fields of the user interface.
        /// </summary>
        /// <param name="parametersToRead">
        /// Description of the parameters that needs to be read from the 
        /// vehicle as a List of IDs.
        /// </param>
        /// <returns>
        /// A list of parameters read from the vehicle.
        /// </returns>
        private Task<List<Torronix.Apis.Domain.Parameters.Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                var parameters = new List<Torronix.Apis.Domain.Parameters.Parameter>();

                // The ParameterReader is built inside Task.Run so the blocking wait below never
                // runs on the UI thread.
                var parameterReader = new ParameterReader(activityScheduler, "XW000002", ServiceFactory.Log, parametersToRead, ParameterProperties.NodeStates, null);

                Exception ex = null;
                var autoReset = new AutoResetEvent(false);
                // A WarningResponse only records its error and does not stop collection; the error
                // is rethrown after completion, so the results gathered so far are discarded.
                parameterReader.Observable.Subscribe(x =>
                {
                    if (x is WarningResponse)
                    {
                        ex = ((WarningResponse)x).Error;
                        return;
                    }

                    // Responses that are neither warnings nor parameter results are ignored and
                    // add nothing to the list.
                    if (!(x is ParameterReaderResponseBase))
                        return;

                    parameters.AddRange(((ParameterReaderResponseBase)x).ParameterResults);
                }, e => { ex = e; autoReset.Set(); }, () => autoReset.Set());
                parameterReader.ExecuteAsync();
                // Blocks this pool thread until the observable completes or errors; a reader that
                // never signals either would leave the returned task pending forever.
                autoReset.WaitOne();
                autoReset.Dispose();
                // Whichever error was recorded last, from a warning or from OnError, is the one
                // rethrown; the task then faults instead of returning a partial list.
                if (ex != null)
                    throw ex;

                return parameters;
            });
        }
        #endregion Functionality and Data logic

        /// <summary>
        /// Click event for disconnect button
        /// </summary>
        /// <param name="sender">
        /// The object which cause the method to RUN.
        /// </param>
        /// <param name="e">
        /// Event Arguments 
        /// </param>
        private void BtnDisconnect_Clicked(object sender, EventArgs e)
        {
            // Only exceptions thrown while starting the task are caught here; failures inside the
            // task or on the main thread do not reach this alert.
            try
            {

                Task.Run(async () =>
                {

                    Working = true;
                    WorkingStatusText = ipAddress + " is disconnecting...";
                    await Task.Delay(1000);
                    // The scheduler is disposed and the page popped on the main thread, because
                    // navigation changes must run there; the one-second delay runs on the pool
                    // thread first so the status text can show.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((IDisposable)activityScheduler)?.Dispose();
                        if (App.ChassisIdDivergence == true)
                        {
                            // The loop body runs once, for i equal to 1, so it removes only the
                            // page directly beneath this one before the pop, taking the user back
                            // two pages.
                            for (int i = 1; i < 2; i++)
                            {
                                // Count - 2 is the page just below the current top; the stack
                                // needs at least two pages or the index is out of range.
                                Navigation.RemovePage(Navigation.NavigationStack[(Navigation.NavigationStack.Count - 2)]);
                            }
                            Navigation.PopAsync();
                            // The flag is cleared after use, so a later disconnect takes the plain
                            // single pop.
                            App.ChassisIdDivergence = false;
                        }
                        else
                        {
                            Navigation.PopAsync();
                        }
                        Working = false;
                    });
                });

            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
            }
        }

        /// <summary>
        /// Event is all EMS part numbers visibility.
        /// </summary>
        /// <param name="sender">
        /// The object which cause the method to RUN.
        /// </param>
        /// <param name="e">
        /// Event Arguments 
        /// </param>
        private void Ems_part_number_hide_show_Tapped(object sender, EventArgs e)
        {
            // While the add icon is visible the list is collapsed; tapping expands it and shows
            // the minus icon instead.
            if (ems_part_number_Add.IsVisible)
            {
                ems_part_number_Add.IsVisible = false;
                // Row 4 of grdEMS holds the part number list; each entry is given 40.1 units of
                // height, so 3 part numbers make the row 120.3 high.
                var shownRow = grdEMS.RowDefinitions[4];
                if (shownRow != null)
                    shownRow.Height = (EMS_Part_Number_List.Count) * 40.1;
                ems_part_number_Minus.IsVisible = true;

            }
            else
            {
                ems_part_number_Add.IsVisible = true;
                var hiddenRow = grdEMS.RowDefinitions[4];
                if (hiddenRow != null)
                    hiddenRow.Height = 0;
                ems_part_number_Minus.IsVisible = false;
            }
        }

        /// <summary>
        /// Event is all EMS serial numbers visibility.
        /// </summary>
        /// <param name="sender">
        /// The object which cause the method to RUN.
        /// </param>
        /// <param name="e">
        /// Event Arguments 
        /// </param>
        private void Ems_serial_number_hide_show_Tapped(object sender, EventArgs e)
        {
            if (ems_serial_number_Add.IsVisible)
            {
                ems_serial_number_Add.IsVisible = false;
                // The serial number list is taken to be in the last row of grdEMS, so adding rows
                // after it would resize the wrong row.
                var shownRow = grdEMS.RowDefinitions.LastOrDefault();
                if (shownRow != null)
                    shownRow.Height = (EMS_Serial_Number_List.Count) * 40.1;
                ems_serial_number_Minus.IsVisible = true;
            }
            else
            {
                ems_serial_number_Add.IsVisible = true;
                var hiddenRow = grdEMS.RowDefinitions.LastOrDefault();
                if (hiddenRow != null)
                    hiddenRow.Height = 0;
                ems_serial_number_Minus.IsVisible = false;
            }
        }

        /// <summary>
        /// Click event for navigation page, BS or BS6
        /// </summary>
        /// <param name="sender">
        /// The object which cause the method to RUN.
        /// </param>
        /// <param name="e">
        /// Event Arguments 
        /// </param>
        private void BtnNext_Clicked(object sender, EventArgs e)
        {
            // Any value of App.Bs other than exactly "BS6", null included, leads to BsPage.
            if (App.Bs == "BS6")
                Navigation.PushAsync(new BS.BS6Page(this.jwtStorage, deviceIdReader, loginStarter, activityScheduler, ServiceFactory, vdaProduct, physicalProduct, User, jobCardSession));
            else
                Navigation.PushAsync(new BS.BsPage(this.jwtStorage, deviceIdReader, loginStarter, activityScheduler, ServiceFactory, vdaProduct, physicalProduct, User, jobCardSession));
        }
    }
}
