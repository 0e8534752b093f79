/*
 * Reads the transferable parameters of one node and then opens the product programming page with a
 * replace operation for that node. The read button builds a reader for the node and subscribes to
 * its response stream. Progress messages update the status text, and parameter responses are
 * collected into a list. When the stream completes, the list goes into the replace operation. On
 * error, the user may go on without parameters. The `Working` and `WorkingStatusText` UI state is
 * shared with the base page, and every update to it inside the callbacks goes through
 * `BeginInvokeOnMainThread`.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using BeldaRen.Converters;
using BeldaRen.Factory;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.SwdlReplace
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwdlReplacePage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Partner identifier given to every transferables reader this page creates.
        /// </summary>
        private const string partnerId = "XW000002";
        /// <summary>
        /// Node whose transferables are read and which every replace operation built here targets.
        /// </summary>
        public Node replaceNode;

        public SWDLOperationType OperationType { get; private set; }

        string EcuType = string.Empty;
        string operationDescription = string.Empty;
        #region Constructor
        /// <summary>
        /// The header label shows only `NodeId.Id`. The ECU type and description are kept for the
        /// programming page opened later.
        /// </summary>
        public SwdlReplacePage(Node replaceNode, IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user, SWDLOperationType operationType, string ECUType, string operationDescription)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            EcuType = ECUType;
            productProgrammingDescriptionLabel.Text = "Replace node [ " + replaceNode.NodeId.Id + "]";
            this.activityScheduler = activityScheduler;
            OperationType = operationType;
            this.replaceNode = replaceNode;
            this.operationDescription = operationDescription;
        }
        #endregion

        /// <summary>
        /// Only exceptions thrown while setting up the reader are caught here. After `ExecuteAsync`
        /// starts, outcomes arrive through the three subscription callbacks.
        /// </summary>
        private async void ReadTransferablesButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Reading transferables ...";
                // Gathers parameter results from every response of the read, in arrival order. On
                // success it is handed whole to the replace operation.
                var parameters = new List<Parameter>();


                var reader = new TransferablesParameterReader(
                                        activityScheduler,
                                        partnerId,
                                        serviceFactory.Log,
                                        replaceNode.NodeId,
                                        ParameterProperties.Fix);
                // The type checks below are independent rather than else-if, so a message matching
                // both types both reports progress and adds parameters.
                reader.Observable.Subscribe(async x =>
                {
                    if (x is ProgressResponse progress)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Working = true;
                            WorkingStatusText = " Reading transferable " + progress.Progress + "%";
                        });
                    }
                    if (x is ParameterReaderResponseBase parameterReaderResponse)
                    {
                        parameters.AddRange(parameterReaderResponse.ParameterResults);
                    }

                }, x =>
                {
                    try
                    {
                        // The error alert is awaited until it is dismissed before the continue
                        // prompt appears. Answering OK builds the operation with null parameters
                        // and the description passed to the constructor.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Working = false;
                            await DisplayAlertOnMainThread("Failed reading transferables", x.ToString(), "OK");
                            var answer = await DisplayAlert("Alert", "Failed reading transferables do you want to continue", "OK", "Cancel");
                            if (answer)
                            {
                                var operation = new ReplaceOperationDefinition(replaceNode, null);
                                await Navigation.PushAsync(new ProductProgrammingPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, operation, operationDescription, true, user, txtTitle.Text, false, EcuType));
                            }

                        });
                    }
                    catch (Exception)
                    {

                    }

                },
                async () =>
                {
                    try
                    {
                        // The page is pushed only after this alert closes, because the helper's
                        // task completes when the alert does.
                        await DisplayAlertOnMainThread("Reading transferables", "Reading transferables completed! Please replace the ECU and start programming", "OK");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Working = false;
                            var operation = new ReplaceOperationDefinition(replaceNode, parameters);
                            // This local shadows the `operationDescription` field, so the success
                            // path uses a description rebuilt from the whole `NodeId` and not the
                            // one passed to the constructor.
                            var operationDescription = string.Format("Replace node [{0}]", replaceNode.NodeId);
                            await Navigation.PushAsync(new ProductProgrammingPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, operation, operationDescription, true, user, txtTitle.Text, false, EcuType));
                        });                       
                    }
                    catch (Exception x)
                    {
                        serviceFactory.Log.Error(x.ToString());
                        Device.BeginInvokeOnMainThread(() => Working = false);
                    }
                });

                // Called after `Subscribe`, so the handlers are attached before any response is
                // produced.
                reader.ExecuteAsync();
            }
            catch (Exception x)
            {
                serviceFactory.Log.Error(x.ToString());
                Working = false;
            }
        }

        /// <summary>
        /// Lets non-UI callbacks show an alert and await its dismissal. `ContinueWith` fires
        /// however the alert task ends, so the returned task completes in every case, and its
        /// result is the alert task itself.
        /// </summary>
        private Task DisplayAlertOnMainThread(string title, string message, string option1)
        {
            var tcs = new TaskCompletionSource<Task>();
            Device.BeginInvokeOnMainThread(() =>
            {
                var myalert = DisplayAlert(title, message, option1);
                myalert.ContinueWith((sender) =>
                    tcs.SetResult(myalert));
            });
            return tcs.Task;
        }
        private void BackClicked(object sender, EventArgs e)
        {
            // The pop task is not awaited.
            Navigation.PopAsync();
        }
    }
}
