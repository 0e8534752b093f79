/*
 * Shows the old and new values of a list of changed parameters and, on request, writes the new
 * values to the product, then returns to the previous page. The constructor turns each
 * ParameterItem into a ListModel for display. The update button shows a busy state while
 * UpdateParametersToVehicle runs a ParameterWriter on a background thread and waits for it to
 * finish or fail. Any failure is rethrown to the button handler, which shows it in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Authentication;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using BeldaRen.ViewModels;
using PCLStorage;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Caliberation
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaliberationUpdateView : BasePage 
    {
        /// <summary>
        /// Replaced in the constructor by the caller's list, so the displayed items and the written
        /// items are the same objects.
        /// </summary>
        private readonly List<ParameterItem> summary = new List<ParameterItem>();
        private readonly IActivityScheduler activityScheduler;
        private List<Torronix.Apis.Domain.Parameters.Parameter> para=new List<Torronix.Apis.Domain.Parameters.Parameter>();
        private string[] manualParameter;
        private List<ListModel> listModels=new List<ListModel>();
        public CaliberationUpdateView(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, 
            Product vdaProduct, Product physicalProduct, User user, string[] ManualPara,List<ParameterItem> parameList) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            summary = parameList;
            manualParameter = ManualPara;
            foreach(var item in summary)
            {
                // Only the text before the first '=' is shown as the old value; if there is no
                // '=', the whole formatted value is shown.
                var formattedParts = item.FormattedValue.Split('=');
                listModels.Add(new ListModel
                {
                    OldValue="Old Value : "+formattedParts[0],
                    NewValue="New Value : "+item.CurrentValue,
                    Code=item.Code,
                    Description=item.Description,
                });
            }
            list.ItemsSource = listModels;
        }
        private async void btnUpdate_Clicked(object sender,EventArgs e)
        {
            try
            {
                // Working and WorkingStatusText drive the busy display, and must be reset on both
                // success and failure.
                Working = true;
                WorkingStatusText = "Updating parameters...";
                // Rethrows any error from the writer, so the success alert and navigation run only
                // after a clean completion.
                await UpdateParametersToVehicle(summary);
                Working = false;
                await DisplayAlert("Alert", "Parameters successfully updated.", "OK");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message + " \n\n " + ex.StackTrace, "OK");
                Working = false;
            }
            }
        
        private async Task<bool> UpdateParametersToVehicle(List<ParameterItem> changedParameterItems)
        {
            // Runs on a thread-pool thread because the wait below blocks until the writer reports
            // back.
            return await Task.Run(() =>
            {
                var changedParameters = changedParameterItems.Select(parameter => parameter.GetChangedParameter()).ToList();
                var parameterReporter = new ParameterWriter(activityScheduler, "XW000002", changedParameters, serviceFactory.Log, serviceFactory.ProductService, vdaProduct);

                Exception exception = null;
                var autoReset = new AutoResetEvent(false);
                // Subscribing before ExecuteAsync means no error or completion signal can be
                // missed; progress notifications are ignored.
                parameterReporter.Observable.Subscribe(
                    (x) => { },
                    (ex) =>
                    {
                        exception = ex;
                        autoReset.Set();
                    },
                    () =>
                    {
                        autoReset.Set();
                    });

                parameterReporter.ExecuteAsync();

                // Blocks until either the error or the completion callback sets the event.
                autoReset.WaitOne();
                autoReset.Dispose();
                if (exception != null)
                {
                    // Hands the writer's error to the awaiting caller.
                    throw exception;
                }
                return true;
            });
        }
        private static Torronix.Apis.ProductHistory.Requests.ParameterProgramming CreateParameterProgramming(List<ParameterItem> parameters, List<string> failedParameters, List<Torronix.Apis.Domain.Parameters.Parameter> changedParameters, DateTime startUTC)
        {
            try
            {
                // Drops parameters whose codes are in failedParameters, so the record lists only
                // the ones written; with A, B and C where B failed, A and C remain.
                var originalParameters = parameters.Select(parameter => parameter.GetOriginalParameter()).ToList().Where(originalParameter => !failedParameters.Contains(originalParameter.ParameterCode)).ToList();

                var registeredParameters = changedParameters.Where(changedParameter => !failedParameters.Contains(changedParameter.ParameterCode)).ToList();

                return new Torronix.Apis.ProductHistory.Requests.ParameterProgramming(true, "Parameters written", startUTC, DateTime.UtcNow, originalParameters, registeredParameters, null);
            }
            catch (Exception)
            {
                // Any failure while building the record yields null instead of an exception.
                return null;
            }
        }
        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once (i = 1 only), removing the page just below this one.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            // With a stack of Home, Select and this page, Select was removed above, so this pop
            // returns to Home; the stack needs at least three pages for that.
            Navigation.PopAsync();
        }

        async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
           
        }

        }
}
