/*
 * Runs vehicle diagnostic routines on one product node and shows their outcome on a Xamarin.Forms
 * page. The constructor reads a list of test names and, for each one it recognises, builds a
 * routine definition, shows the matching result grid and calls StartRotine. StartRotine turns the
 * routine's monitored parameters into a monitoring operation. StartRoutineWithMonitoring then
 * schedules and runs the routine on a background task through the activity scheduler. The executor
 * is kept in a field so that the OK, Not OK, back, home and exit actions and the "StopRoutine"
 * message can all stop it. Routine status codes are turned into alerts by AddPreCondition.
 */
using BeldaRen.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using Microcharts;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Entry = Microcharts.Entry;
using System.Reactive.Linq;
using System.Timers;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ServicesGateway.Extensions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbonairResultPage : BasePage
    {
        /// <summary>
        /// Definition of the routine that StartRoutineWithMonitoring schedules; each recognised
        /// test name in the constructor overwrites it.
        /// </summary>
        Models.Routine routine;
        public List<string> Parameters { get; set; }

        /// <summary>
        /// Holds the test name from the list that was most recently started.
        /// </summary>
        string WhichRoutine = string.Empty;
        public List<string> routineList = new List<string>();
        /// <summary>
        /// Return value of OnBackButtonPressed; false means the back press stops the routine and
        /// navigation goes ahead.
        /// </summary>
        bool BackValue;
        /// <summary>
        /// Set by the "StopRoutine" message and reset once StartRotine's await finishes.
        /// </summary>
        bool IsStop;
        public List<string> CurrentPressureValueList = new List<string>();
        private readonly IActivityScheduler activityScheduler;
        private Node node;
        /// <summary>
        /// Created by StartRoutineWithMonitoring, so it is null until the first run has been
        /// scheduled; every use goes through ?. for that reason.
        /// </summary>
        private IRoutineExecutor routineExecutor;
        public AlbonairResultPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Models.Routine _routine, Node _node, Torronix.Apis.Security.Users.User user, List<string> routine, string MinSmall, string MaxSmall, string MinLarge, string MaxLarge, string MinBig, string MaxBig, string Precodition,string title)
         : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Any exception thrown while the page is being built is swallowed here, so the page is
            // still shown.
            try
            {
                InitializeComponent();
                this.routine = _routine;
                this.activityScheduler = activityScheduler;
                node = _node;
                txtTitle.Text = title;
                // A non-empty precondition text hides the result grid and shows the message label
                // instead, and no routine is started.
                if (!string.IsNullOrEmpty(Precodition))
                {
                    grdMain.IsVisible = false;
                    lblMessage.IsVisible = true;
                }
                else
                {
                    // Inside the constructor, routine means the list of test names passed in,
                    // which hides the field; the field is reached only as this.routine.
                    if (routine != null)
                    {
                        foreach (var item in routine)
                        {
                            if (item == "SCRSystenTestWithPriming")
                            {
                                // Every recognised test targets node "2","1","0". Each test
                                // differs in routine code, Options bit segment and monitored
                                // parameter codes.
                                Models.Routine testRoutine = new Models.Routine()
                                {
                                    Code = "R1AG1",
                                    Caption = "Albonair Urea System Diagnostic Test With Priming",
                                    InputValue = new BitfieldValue(new Dictionary<string, BitSegment> { { "Options", new BitSegment(0) } }),
                                    NodeId = new NodeNameId("2","1","0"),
                                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                                                {
                                                    {new  NodeNameId("2","1","0"),new List<string>(){"P1FLN","P1H7G"} },
                                                }
                                };
                                this.routine = testRoutine;
                                txtNote.IsVisible = false;
                                grdSCR.IsVisible = true;
                                WhichRoutine = item;
                                // StartRotine is async void and returns at its first await, so the
                                // loop goes on while the routine is still being scheduled.
                                StartRotine();
                                // Overwrites the persisted "DrainTest" entry; the drain test
                                // branch stores its own caption under the same key.
                                Application.Current.Properties["DrainTest"] = "";
                                Application.Current.SavePropertiesAsync();

                            }
                            else if (item == "SmallDosingTest")
                            {
                                txtNote.IsVisible = true;
                                grdLargeTest.IsVisible = true;
                                // Uses the same code as the big dosing test; only the Options
                                // segment (1 here, 2 there) and the monitored codes differ.
                                Models.Routine testRoutine = new Models.Routine()
                                {
                                    Code = "R1AG2",
                                    Caption = "Albonair Urea System Diagnostic Test With Priming",
                                    InputValue = new BitfieldValue(new Dictionary<string, BitSegment> { { "Options", new BitSegment(1) } }),
                                    NodeId = new NodeNameId("2","1","0"),
                                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                                                {
                                                    {new  NodeNameId("2","1","0"),new List<string>(){"P1FLN"} },
                                                }
                                };
                                this.routine = testRoutine;
                                // The limits shown are fixed text; the MinLarge and MaxLarge
                                // arguments are not used.
                                txtMinLarge.Text = "Min. Value : 99 ml";
                                txtMaxLarge.Text = "Max. Value : 121 ml";
                                WhichRoutine = item;
                                StartRotine();
                            }
                            else if (item == "BigDosingTest")
                            {
                                txtNote.IsVisible = true;
                                grdBigTest.IsVisible = true;
                                Models.Routine testRoutine = new Models.Routine()
                                {
                                    Code = "R1AG2",
                                    Caption = "Albonair Urea System Diagnostic Test With Priming",
                                    InputValue = new BitfieldValue(new Dictionary<string, BitSegment> { { "Options", new BitSegment(2) } }),
                                    NodeId = new NodeNameId("2","1","0"),
                                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                                                {
                                                    {new  NodeNameId("2","1","0"),new List<string>(){"P1FLN","P1H7G"} },
                                                }
                                };
                                this.routine = testRoutine;
                                txtMinBig.Text = "Min. Value : 148 ml";
                                txtMaxBig.Text = "Max. Value : 181 ml";
                                WhichRoutine = item;
                                StartRotine();
                            }
                            else if (item == "SCRSystemDrainTest")
                            {
                                SCRSystemDrainTest.IsVisible = true;
                                // A null InputValue is passed on to the scheduler as is; no
                                // options segment is sent for this routine.
                                Models.Routine testRoutine = new Models.Routine()
                                {
                                    Code = "R1AG3",
                                    Caption = "Clogged Urea Hose Response",
                                    InputValue = null,
                                    NodeId = new NodeNameId("2","1","0"),
                                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                                                {
                                                    {new  NodeNameId("2","1","0"),new List<string>(){"P1FLN"} },
                                                }
                                };
                                this.routine = testRoutine;
                                WhichRoutine = item;
                                StartRotine();
                                Application.Current.Properties["DrainTest"] = "SCR System Drain Test";
                                Application.Current.SavePropertiesAsync();
                            }
                            else if (item == "UreaSprayTest")
                            {
                                txtNote.IsVisible = false;
                                UreaSprayTest.IsVisible = true;
                                Models.Routine testRoutine = new Models.Routine()
                                {
                                    Code = "R1AG0",
                                    Caption = "Urea Dosing",
                                    InputValue = null,
                                    NodeId = new NodeNameId("2","1","0"),
                                    ParameterToMonitor = new Dictionary<NodeId, List<string>>
                                                {
                                                    {new  NodeNameId("2","1","0"),new List<string>(){"P1FLN"} },
                                                }
                                };
                                this.routine = testRoutine;
                                WhichRoutine = item;
                                StartRotine();
                            }
                        }
                    }
                    else
                    {
                        grdMain.IsVisible = false;
                        lblMessage.IsVisible = true;
                    }
                }

                // Registered after any routine has been launched, so a stop message sent before
                // the constructor ends is not seen. The handler re-enables both buttons so the
                // user can record a result after stopping.
                MessagingCenter.Subscribe<App>(this, "StopRoutine", (sender) =>
                {
                    IsStop = true;
                    routineExecutor?.Stop();
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                    Working = false;
                });
            }
            catch (Exception)
            {
            }
        }
        private void btnOk_Clicked(object sender, EventArgs e)
        {
            // Stops the routine before leaving so the executor does not go on running for a page
            // that is gone.
            routineExecutor?.Stop();

            Navigation.PopAsync();
        }

        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            // The alert is awaited, so the routine keeps running until the user dismisses it.
            await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");

            routineExecutor?.Stop();
            Navigation.PopAsync();
        }
        /// <summary>
        /// Both buttons stay disabled while the routine runs. After a normal finish they are not
        /// re-enabled here; that happens through the "StopRoutine" message, txtBig_TextChanged or
        /// one of the catch blocks.
        /// </summary>
        public async void StartRotine()
        {
            try
            {
                btnNotOk.IsEnabled = false;
                btnOk.IsEnabled = false;
                Working = true;
                WorkingStatusText = "Test in progress....";

                // One monitoring operation carries every node and parameter list of the current
                // routine to the scheduler.
                var parameterMonitoring = new ParameterMonitoringOperation { MonitoringInterval = 10 };
                parameterMonitoring.ParameterCodes = new Dictionary<Node, List<string>>();

                foreach (var item in routine.ParameterToMonitor)
                {
                    // First throws when no product node has a matching Id, and Add throws on a
                    // node already added; either lands in the general catch and is shown as an
                    // alert.
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);

                }
                // Waits on the background task until the executor has finished, so the lines below
                // run only after the routine has ended.
                await StartRoutineWithMonitoring(parameterMonitoring);
                Working = false;
                // Clears the stop flag so that a later run does not begin marked as stopped.
                if (IsStop)
                {
                    IsStop = false;
                }
            }
            catch (ParallelExecutionException m)
            {
                Working = false;
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                routineExecutor?.Stop();
                serviceFactory.Log.Error(m.ToString());
                // The messages of the root exceptions are joined with " : ". For example, two
                // failures "A" and "B" are shown as "A : B".
                await DisplayAlert("Routine execution error", string.Join(" : ", m.Exceptions.Select(exception => $"{exception.GetRootException().Message}")), "OK");
            }
            catch (Exception e)
            {
                Working = false;
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
                routineExecutor?.Stop();
                serviceFactory.Log.Error(e.ToString());
                await DisplayAlert("Routine execution error", e.Message, "OK");
            }
            finally
            {
                Working = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {

            // In Xamarin.Forms, returning false lets the default back navigation proceed, so the
            // routine is stopped first.
            if (!BackValue)
            {
                routineExecutor?.Stop();
            }

            return BackValue;
        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // Scheduling and execution run off the UI thread; the handlers are attached before
            // ExecuteAsync so that events raised during the run reach them.
            return Task.Run(async () =>
            {
                routineExecutor = activityScheduler.Schedule(node.AsEnumerable(), routine.Code, routine.InputValue, parameterMonitoring);
                routineExecutor.EntryCompleted += OnEntryCompleted;
                routineExecutor.RoutineEnded += OnRoutineEnded;
                routineExecutor.PreconditionNotMet += OnPreconditionNotMet;
                routineExecutor.MetadataAvailable += OnMetadataAvailable;
                await routineExecutor.ExecuteAsync();
            });
        }
        /// <summary>
        /// status is the status code reported by the routine. Only 8, 10, 14 and 15 stop the executor.
        /// 0 counts as success only when eventType is "OnComplete", and 45 only advises without
        /// stopping. state and progress are not read.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress, string eventType)
        {
            // DisplayAlert and the Working flag touch the UI, so the work is moved to the main
            // thread. The alerts are not awaited, so Stop runs at once, before the user dismisses
            // them.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A status of 0 with any event type other than "OnComplete" falls through every
                // branch and shows nothing.
                if (status == 0 && eventType == "OnComplete")
                {
           
                    DisplayAlert("Alert", "Test Completed successfully.", "Ok");
                }
                else if (status == 1)
                {
                    DisplayAlert("Alert", "Test Stopped.", "Ok");
                }
                else if (status == 8)
                {
                    DisplayAlert("Error", "Vehicle moving", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                }
                else if (status == 10)
                {
                    DisplayAlert("Error", "Stop the engine", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                }
                else if (status == 15)
                {
                    DisplayAlert("Error", "Parking Break in off condition", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                }
                else if (status == 14)
                {
                    DisplayAlert("Error", "Release the accelerator pedal", "Ok");
                    routineExecutor?.Stop();
                    Working = false;
                }
                else if (status == 45)
                {
                    DisplayAlert("Alert", "1. Make the system warmer before starting the regeneration again \n 2.Look for reason that will negatively affect normal warming of the system \nif you need to conduct the test again switch Off IGN. key and switch on after 20 seconds.", "Ok");
                }
            });
        }


        private void txtBig_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The result buttons are enabled only while the text box holds some text. Clearing it
            // disables them again, even after the routine has finished.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                btnNotOk.IsEnabled = false;
                btnOk.IsEnabled = false;
            }
            else
            {
                btnNotOk.IsEnabled = true;
                btnOk.IsEnabled = true;
            }
        }
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();

            // Removes the page just below this one five times and then pops this page. With eight
            // pages on the stack (p0 to p7), p6 to p2 are removed and the pop leaves p1 on top.
            for (int i = 1; i < 6; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            // Like the home action but with four removals. From eight pages, p6 to p3 are removed
            // and the pop leaves p2 on top.
            for (int i = 1; i < 5; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }

            Navigation.PopAsync();
        }
    }
}
