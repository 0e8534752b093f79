/*
 * A Xamarin.Forms page that lists pending parameter changes as old and new values and, on update,
 * writes them to the product through a ParameterWriter while recording the run in a product
 * history session. The constructor turns the passed ParameterItem list into display rows.
 * btnUpdate_Clicked calls WriteParametersToVehicle, which opens a history session, runs the writer
 * and waits for its observable to finish. It then records the successfully written values through
 * CreateParameterProgramming and finalizes the session. Any write error is rethrown only after the
 * session is finalized, so the click handler reports it in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BeldaRen.Factory;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters;
using System.Reactive.Linq;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductHistory.Requests;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Security.Users;
using Torronix.Apis.Domain.Products;

namespace BeldaRen.View.Parameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowUpdateView : BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Items to be written. The constructor replaces this list with the caller's list, and the
        /// same items are later passed to the writer and to the history record.
        /// </summary>
        private List<ParameterItem> summary = new List<ParameterItem>();
        private readonly string[] manualParameter;
        List<Torronix.Apis.Domain.Parameters.Parameter> para = new List<Torronix.Apis.Domain.Parameters.Parameter>();
        /// <summary>
        /// Display rows bound to the XAML list, one per item in summary, in the same order.
        /// </summary>
        List<ListModel> listModels = new List<ListModel>();

        public ShowUpdateView(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user, string[] ManualPara, List<ParameterItem> parameList) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            summary = parameList;
            manualParameter = ManualPara;
            foreach(var parlist in summary)
            {
                // Only the text before the first '=' is shown as the old value, so "12=Enabled"
                // shows "Old Value : 12"; a value with no '=' is shown whole.
                var parameterOldValue = parlist.FormattedValue.Split(new[] { '=' });
                listModels.Add(new ListModel
                {
                    OldValue = "Old Value : " + parameterOldValue[0],
                    NewValue = "New Value : " + parlist.CurrentValue,
                    Code = parlist.Code,
                    Description = parlist.Description
                });
            }
            list.ItemsSource = listModels;
        }
        private async void btnUpdate_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Updating parameters...";

                await WriteParametersToVehicle(summary);

                Working = false;

                

                await DisplayAlert("Alert", "Parameters successfully updated.", "OK");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // On failure the page stays open and Working is cleared, so the Update button can
                // be pressed again.
                DisplayAlert("Alert", ex.Message + " \n\n " + ex.StackTrace, "OK");
                Working = false;
            }
        }

        private async Task WriteParametersToVehicle(List<ParameterItem> changedParameterItems)
        {
            var productHistoryService = serviceFactory.ProductHistoryService;
            // The session id returned here is reused for the programming record and for Finalize,
            // so all three calls refer to the same history session.
            var sessionId = await productHistoryService.Initialize(vdaProduct);
            serviceFactory.Log.Trace($"ProductHistoryService session {sessionId} initialized");

            var parameters = changedParameterItems.Select(parameter => parameter.GetChangedParameter()).ToList();
            var parameterWriter = new ParameterWriter(this.activityScheduler, "XW000002", parameters, serviceFactory.Log, serviceFactory.ProductService, vdaProduct);

            Exception exception = null;
            var autoReset = new AutoResetEvent(false);
            var failedParameters = new List<string>();
            var startUTC = DateTime.UtcNow;
            // Progress responses are ignored. Each ParameterErrorResponse adds its ErrorCode to
            // failedParameters and overwrites exception, so only the last error is rethrown. Both
            // the error callback and completion release the wait below.
            parameterWriter.Observable.Subscribe(x =>
            {

                if (!(x is ProgressResponse))
                {
                    var response = x as ParameterErrorResponse;
                    if (response != null)
                    {
                        // CreateParameterProgramming compares these codes with ParameterCode to
                        // drop failed parameters from the history record.
                        failedParameters.Add(response.ErrorCode);
                        exception = response.ParameterError;
                    }
                }
                
            },
            ex =>
            {
                exception = ex;
                autoReset.Set();
            }, () =>
            {
                autoReset.Set();
            });

            parameterWriter.ExecuteAsync();

            // The blocking WaitOne runs on a pool thread, so the UI thread stays free until the
            // writer completes or errors.
            await Task.Run(() => autoReset.WaitOne());
            autoReset.Dispose();

            // startUTC was captured before the write started, so the record spans the whole write.
            var parameterProgramming = CreateParameterProgramming(changedParameterItems, failedParameters, parameters, startUTC);
            await productHistoryService.ParameterProgramming(parameterProgramming, sessionId, vdaProduct);

            await productHistoryService.Finalize(sessionId, vdaProduct);
            serviceFactory.Log.Trace($"ProductHistoryService session {sessionId} finalized");

            // The error is raised only after the history session is finalized, so a partial write
            // is still recorded.
            if (exception != null)
            {
                throw exception;
            }
        }

        private static ParameterProgramming CreateParameterProgramming(List<ParameterItem> parameters, List<string> failedParameters, List<Torronix.Apis.Domain.Parameters.Parameter> changedParameters, DateTime startUTC)
        {
            try
            {
                // Original and changed values are both filtered by the failed codes. With codes A,
                // B and C where B failed, only A and C are recorded. If building the record
                // throws, null is returned.
                var originalParameters = parameters.Select(parameter => parameter.GetOriginalParameter()).ToList().Where(originalParameter => !failedParameters.Contains(originalParameter.ParameterCode)).ToList();
                var correctChangedParameters = changedParameters.Where((changedParameter) => !failedParameters.Contains(changedParameter.ParameterCode)).ToList();
                return new ParameterProgramming(true, "Parameters written", startUTC, DateTime.UtcNow, originalParameters, correctChangedParameters);
            }
            catch (Exception)
            {
                // Something wrong with parameters
                return null;
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            // Returns to the previous page.
            Navigation.PopAsync();
        }

        async void BtnHomeClicked(System.Object sender, System.EventArgs e)
        {
            // The loop body runs once (i = 1). It removes the page just below this one, and
            // PopAsync then goes back two levels: [Home, List, ShowUpdate] becomes [Home].
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        async void BtnExitClicked(System.Object sender, System.EventArgs e)
        {
            // Leaves this page by popping back one level without writing anything.
            Navigation.PopAsync();
        }
    }

}
