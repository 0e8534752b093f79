/*
 * Offers entry points to the urea spray pump tests and can also run a monitored routine on this
 * page. The pump buttons push DosingTestPage or AlbonairTestPage, passing on the scheduler,
 * products, routine, node and user this page received. StartRotine builds a monitoring request
 * from the routine's ParameterToMonitor and awaits StartRoutineWithMonitoring, which runs a
 * RoutineWithMonitoring executor on a worker thread and blocks there until the executor's stream
 * completes or fails. Monitoring values are appended to Parameters on the main thread and rebound
 * to parameterList. The shared routineExecutor field lets the error handlers and the exit button
 * stop a running routine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RoutineDefinition = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.RoutineDefinition;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UreaSprayButtonSection : BasePage
    {
        /// <summary>
        /// Its Code and InputValue feed the routine definition, its ParameterToMonitor feeds the
        /// monitoring request, and it is forwarded unchanged to both pump test pages.
        /// </summary>
        Models.Routine routine;
        public List<string> Parameters { get; set; }
        public List<string> routineList = new List<string>();
        private readonly IActivityScheduler activityScheduler;

        private Node node;
        /// <summary>
        /// Null until StartRoutineWithMonitoring first runs, which is why every Stop call uses the
        /// null-conditional operator.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        public List<string> CurrentPressureValueList = new List<string>();

        public UreaSprayButtonSection(IActivityScheduler activityScheduler,
            IServiceFactory serviceFactory,
            Product vdaProduct,
            Product physicalProduct, Models.Routine _routine,
            Node _node,
            User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            this.node = _node;
            this.routine = _routine;

            // When the Bs setting is BS4 the Albonair button is shown and the live parameter list
            // hidden; any other value keeps the XAML defaults.
            if (App.Bs == "BS4")
            {
                btnAlbonairTest.IsVisible = true;
                parameterList.IsVisible = false;
            }
        }

        private void BoschPump_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DosingTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user));
        }

        //For BS4 Albonair Pump
        private void AlbonairPump_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlbonairTestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user));
        }

        public async void StartRotine()
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test in progress....";

                var parameters = new ParameterMonitoringOperation
                {
                    MonitoringInterval = 10,
                    ParameterCodes = new Dictionary<Node, List<string>>()
                };

                foreach (var item in routine.ParameterToMonitor)
                {
                    // Each key is matched to the physicalProduct node with the same NodeId.Id;
                    // First throws if none matches and Add throws on a repeated node, and both end
                    // in the general catch below.
                    parameters.ParameterCodes.Add(physicalProduct.Nodes.First(n => (n.NodeId.Id.Equals(item.Key.Id))),
                        item.Value);
                }

                await StartRoutineWithMonitoring(parameters);
                Working = false;
            }

            catch (ParallelExecutionException e)
            {
                Working = false;
                routineExecutor?.Stop();
                serviceFactory.Log.Error(e.ToString());
                // ParallelExecutionException holds several inner failures; the root message of
                // each is joined, so failures A and B are shown as "A : B".
                await DisplayAlert("Routine execution error", string.Join(" : ",
                    e.Exceptions.Select(exception => exception.GetRootException().Message)), "OK");
            }
            catch (Exception e)
            {
                Working = false;
                routineExecutor?.Stop();
                serviceFactory.Log.Error(e.ToString());
                await DisplayAlert("Routine execution error", e.Message, "OK");
            }
            finally
            {
                Working = false;
            }
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            return Task.Run(() =>
            {
                // A new list on every run, so values from an earlier run are not shown.
                Parameters = new List<string>();

                routineExecutor = new RoutineWithMonitoring(this.activityScheduler,
                    "XW000002",
                    new RoutineDefinition
                    {
                        RoutineCode = routine.Code,
                        RoutineInput = routine.InputValue,
                        Node = node,
                    },
                    serviceFactory.Log,
                    parameterMonitoring);

                // The signal turns the callback-based Observable into a blocking wait on this
                // worker thread; the error or the completion callback sets it.
                var signal = new ManualResetEvent(false);
                Exception exception = null;

                var responses = new List<IResponse>();
                routineExecutor.Observable.Subscribe(response =>
                {
                    var parameterResponse = response as ParameterMonitoringResponse;
                    if (parameterResponse != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Parameters.AddRange(parameterResponse.MonitoringValues.Select(x =>
                                x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));

                            // ItemsSource is cleared first so the list view rebinds the same List
                            // instance and picks up the newly added items.
                            parameterList.ItemsSource = null;
                            parameterList.ItemsSource = Parameters;
                        });
                    }

                    responses.Add(response);

                }, x =>
                {
                    Working = false;
                    exception = x;
                    signal.Set();
                }, () =>
                {
                    // Completion is posted to the main thread, so the worker is released only
                    // after the main thread has run this callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Working = false;
                        signal.Set();
                    });
                });

                routineExecutor.Start();
                signal.WaitOne();
                signal.Dispose();

                // A stream error is rethrown here, which faults the returned Task so the await in
                // StartRotine raises it into its catch blocks.
                if (exception != null)

                {
                    throw exception;
                }
            });
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            // Runs for i = 1 and 2, each time removing the page just below this one, then PopAsync
            // pops this page; a stack A, B, C, this ends as A, and at least two pages must sit
            // below this one.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
