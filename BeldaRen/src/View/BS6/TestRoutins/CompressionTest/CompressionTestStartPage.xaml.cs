/*
 * Runs a diagnostic routine with parameter monitoring as soon as the page is built, and turns each
 * streamed response into on-screen feedback. The constructor calls BtnStart_Clicked, which builds
 * a ParameterMonitoringOperation from the routine's ParameterToMonitor map and awaits
 * StartRoutineWithMonitoring. That method creates the executor, subscribes to its observable and
 * blocks a pool thread until the stream completes or fails. Each response updates the parameter
 * list and the engine-speed and message labels, then is round-tripped through JSON and sent to
 * AddPreCondition (status alerts) or AddData (cylinder bars), with every UI change marshalled to
 * the main thread. The stop, back and exit handlers share the executor field and call Stop on it.
 */
using Torronix.Apis.Logging;
using BeldaRen.Factory;
using BeldaRen.Model;
using BeldaRen.Model.CompressionTestM;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.VciService;
using BeldaRen.ViewModels;

namespace BeldaRen.View.BS6.TestRoutins.CompressionTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionTestStartPage : BasePage
    {
        /// <summary>
        /// Supplies the routine code, input value and ParameterToMonitor map; it is set in the
        /// constructor before BtnStart_Clicked reads it.
        /// </summary>
        Models.Routine routine;
        readonly Product _product;
        readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Target node for the RoutineDefinition; the monitoring nodes are looked up separately in
        /// physicalProduct.Nodes.
        /// </summary>
        readonly Node node;
        int RoutineTime = 0;

        /// <summary>
        /// Latch so the "P1EXM - False" message is turned on at most once for the life of the page.
        /// </summary>
        bool showFirstTimeSms = false;
        bool IsRoutineStart = false;

        /// <summary>
        /// Assigned only inside StartRoutineWithMonitoring on a worker thread, so it can still be
        /// null when a stop or back handler runs; hence every call uses ?.
        /// </summary>
        IRoutineExecutor routineExecutor;

        int ij;

        StackLayout mainStack = new StackLayout
        {
            Spacing = 15,
            Orientation = StackOrientation.Horizontal
        };

        public List<string> StatusLines { get; set; } = new List<string>();

        /// <summary>
        /// Replaced with a new list at each start and filled on the main thread with "CODE - value"
        /// strings that the response handlers search.
        /// </summary>
        public List<string> Parameters { get; set; }

        public CompressionTestStartPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Models.Routine _routine, Node node, User user)
                            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                // Starting from the constructor means the routine begins before the page is shown.
                // BtnStart_Clicked is async void, so the constructor returns at its first await
                // and later failures are handled inside that method, not by this catch.
                InitializeComponent();
                routine = _routine;
                this.activityScheduler = activityScheduler;
                this.node = node;
                BtnStart_Clicked();
            }
            catch (Exception ex)
            {
            }
        }

        private async void BtnStop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Null when Stop is pressed before the worker has created the executor, in which
                // case nothing happens.
                routineExecutor?.Stop();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        private async void BtnStart_Clicked()
        {
            try
            {
                // The busy state stays on until the whole routine stream ends, a crack message is
                // shown or engine speed arrives.
                Working = true;
                WorkingStatusText = "Test in process";

                if (!IsRoutineStart)
                {
                    var parameterMonitoring = new ParameterMonitoringOperation
                    {
                        MonitoringInterval = 10,
                        ParameterCodes = new Dictionary<Node, List<string>>()
                        {
                        }
                    };

                    // Each key is matched by Id against the physical product's nodes. First throws
                    // when no node matches, and Add throws when two keys resolve to the same node;
                    // both land in the catch below as an alert.
                    foreach (var item in routine.ParameterToMonitor)
                    {
                        parameterMonitoring.ParameterCodes.Add(
                            physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)),
                            item.Value
                        );
                    }
                    // Resumes only after the executor signals completion or error; a rethrown
                    // routine error faults this task and reaches the catch.
                    await StartRoutineWithMonitoring(parameterMonitoring);
                    txtCrackSms.IsVisible = false;
                    Working = false;
                }
                else if (!IsRoutineStart)
                {
                    routineExecutor?.Stop();
                }
            }
            catch (Exception ex)
            {
                // Clears the busy state so the page does not stay in working mode after a failure.
                Working = false;
                App.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }

        }

        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            // The body blocks on a wait handle, so running it on the thread pool keeps the UI
            // thread free.
            return Task.Run(() =>
            {
                Parameters = new List<string>();
                var routineDefination = new RoutineDefinition
                {
                    RoutineCode = routine.Code,
                    RoutineInput = routine.InputValue,
                    Node = node
                };

                // Bundles the routine definition with the monitoring request; the string argument
                // is passed through unchanged.
                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefination, App.Log, parameterMonitoring);

                // Set by either the error or the completion callback; WaitOne below blocks until
                // one of them fires, so a stream that never ends keeps this task running.
                var signal = new ManualResetEvent(false);
                // Captured from the error callback and rethrown after the wait so the returned
                // task faults with the routine's exception.
                Exception exception = null;

                List<IResponse> responses = new List<IResponse>();

                routineExecutor.Observable.Subscribe(
                    response =>
                    {
                        // Monitoring values are stored as "CODE - value"; e.g. code P1E1L whose
                        // value ValueToString renders as 850 becomes "P1E1L - 850".
                        if (response is ParameterMonitoringResponse parameterResponse)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));
                            });
                        }

                        responses.Add(response);

                        // The count is read on the observable's thread, while the AddRange for the
                        // same response is only queued to the main thread, so it can lag one
                        // response behind.
                        if (Parameters.Count >= 2)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The search takes the latest entry containing the text, and the
                                // equality check then requires that entry to be exactly "P1EXM -
                                // False"; null when none exists.
                                string result = Parameters.LastOrDefault(x => x.Contains("P1EXM - False"));
                                if (result == "P1EXM - False" && !showFirstTimeSms)
                                {
                                    showFirstTimeSms = true;
                                    txtCrackSms.IsVisible = true;
                                    Working = false;
                                }
                            });
                        }

                        // Runs for every response, not only monitoring ones, so the RPM label is
                        // refreshed from the newest P1E1L entry each time.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            string strengine = Parameters.LastOrDefault(x => x.Contains("P1E1L"));
                            if (strengine != null)
                            {
                                // "P1E1L - 850" splits on spaces into ["P1E1L", "-", "850"], so
                                // index 2 is the value; a value that itself contains spaces shows
                                // only its first word.
                                var str = strengine.Split(' ');
                                txtEngineRPM.Text = "Engine RPM - " + str[2];
                                Working = false;
                                txtCrackSms.IsVisible = true;
                            }
                        });
                        // The branch is chosen by searching the serialized text, so any response
                        // whose JSON contains "RoutineStatus" as a property name or inside a value
                        // goes to the precondition path.
                        var responseJson = JsonConvert.SerializeObject(response);

                        if (responseJson.Contains("RoutineStatus"))
                        {
                            var routineModel = JsonConvert.DeserializeObject<RoutineModel>(responseJson);

                            AddPreCondition(routineModel.RoutineStatus, routineModel.State, routineModel.Progress);
                        }
                        else
                        {
                            // All other responses, monitoring ones included, are read as
                            // CompressionTestModel; when no RoutineOutput is present AddData only
                            // makes the grid visible.
                            var data = JsonConvert.DeserializeObject<CompressionTestModel>(responseJson);
                            AddData(data);
                        }


                    },
                    exception_ =>
                    {
                        // Stored before Set so the waiting thread sees it once WaitOne returns.
                        exception = exception_;
                        signal.Set();
                    },
                    () => signal.Set());

                // The subscription is attached before Start so the handlers are in place when the
                // routine begins emitting.
                routineExecutor.Start();
                signal.WaitOne();

                if (exception != null)
                {
                    throw exception;
                }
            });
        }

        /// <summary>
        /// For each cylinder the value is compared with MinAllowedPerformance: green when greater
        /// or equal, red otherwise; the bar height is the value rounded by Convert.ToInt32 and the
        /// label is the value plus "%". E.g. minimum 70 and cylinder 1 at 82.4 gives a green bar of
        /// height 82 labelled "82.4%".
        /// </summary>
        public void AddData(CompressionTestModel data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CylinderMainGrid.IsVisible = true;
                if (data.RoutineOutput != null)
                {
                    // A zero or negative reading on any of the first four cylinders raises the
                    // alert and stops the routine; the alert is not awaited, so the bars below are
                    // still drawn from the same data.
                    if (data.RoutineOutput.Value.Cylinder1.Value <= 0 || data.RoutineOutput.Value.Cylinder2.Value <= 0 || data.RoutineOutput.Value.Cylinder3.Value <= 0 || data.RoutineOutput.Value.Cylinder4.Value <= 0)
                    {
                        DisplayAlert("Alert", "Data unralable check and perform test again", "Ok");
                        routineExecutor?.Stop();
                    }

                    btnOKNNotOk.IsVisible = true;
                    if (data.RoutineOutput.Value.Cylinder1.Value >= data.RoutineOutput.Value.MinAllowedPerformance.Value)
                    {
                        boxViewCylinder1.BackgroundColor = Color.Green;
                        boxViewCylinder1.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder1.Value);
                        lblCylinder1.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder1.Value) + "%";
                        GrdCylinder1.IsVisible = true;
                        // Only the cylinder 1 branch hides the crack message, which is enough
                        // since that branch always runs when output exists.
                        txtCrackSms.IsVisible = false;
                    }
                    else
                    {
                        boxViewCylinder1.BackgroundColor = Color.Red;
                        boxViewCylinder1.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder1.Value);
                        lblCylinder1.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder1.Value) + "%";
                        GrdCylinder1.IsVisible = true;
                        txtCrackSms.IsVisible = false;
                    }

                    if (data.RoutineOutput.Value.Cylinder2.Value >= data.RoutineOutput.Value.MinAllowedPerformance.Value)
                    {
                        boxViewCylinder2.BackgroundColor = Color.Green;
                        boxViewCylinder2.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder2.Value);
                        lblCylinder2.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder2.Value) + "%";
                        grdCylinder2.IsVisible = true;
                    }
                    else
                    {
                        boxViewCylinder2.BackgroundColor = Color.Red;
                        boxViewCylinder2.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder2.Value);
                        lblCylinder2.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder2.Value) + "%";
                        grdCylinder2.IsVisible = true;
                    }

                    if (data.RoutineOutput.Value.Cylinder3.Value >= data.RoutineOutput.Value.MinAllowedPerformance.Value)
                    {
                        boxViewCylinder3.BackgroundColor = Color.Green;
                        boxViewCylinder3.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder3.Value);
                        lblCylinder3.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder3.Value) + "%";
                        grdCylinder3.IsVisible = true;
                    }
                    else
                    {
                        boxViewCylinder3.BackgroundColor = Color.Red;
                        boxViewCylinder3.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder3.Value);
                        lblCylinder3.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder3.Value) + "%";
                        grdCylinder3.IsVisible = true;
                    }

                    if (data.RoutineOutput.Value.Cylinder4.Value >= data.RoutineOutput.Value.MinAllowedPerformance.Value)
                    {
                        boxViewCylinder4.BackgroundColor = Color.Green;
                        boxViewCylinder4.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder4.Value);
                        lblCylinder4.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder4.Value) + "%";
                        grdCylinder4.IsVisible = true;
                    }
                    else
                    {
                        boxViewCylinder4.BackgroundColor = Color.Red;
                        boxViewCylinder4.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder4.Value);
                        lblCylinder4.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder4.Value) + "%";
                        grdCylinder4.IsVisible = true;
                    }

                    // Cylinders 5 and 6 are drawn only when their value is above zero, so a zero
                    // or negative reading leaves that grid hidden, unlike cylinders 1 to 4.
                    if (data.RoutineOutput.Value.Cylinder5.Value >= data.RoutineOutput.Value.MinAllowedPerformance.Value)
                    {
                        if (data.RoutineOutput.Value.Cylinder5.Value > 0)
                        {
                            boxViewCylinder5.BackgroundColor = Color.Green;
                            boxViewCylinder5.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder5.Value);
                            lblCylinder5.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder5.Value) + "%";
                            grdCylinder5.IsVisible = true;
                        }
                    }
                    else
                    {
                        if (data.RoutineOutput.Value.Cylinder5.Value > 0)
                        {
                            boxViewCylinder5.BackgroundColor = Color.Red;
                            boxViewCylinder5.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder5.Value);
                            lblCylinder5.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder5.Value) + "%";
                            grdCylinder5.IsVisible = true;
                        }
                    }
                    if (data.RoutineOutput.Value.Cylinder6.Value >= data.RoutineOutput.Value.MinAllowedPerformance.Value)
                    {
                        if (data.RoutineOutput.Value.Cylinder6.Value > 0)
                        {
                            boxViewCylinder6.BackgroundColor = Color.Green;
                            boxViewCylinder6.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder6.Value);
                            lblCylinder6.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder6.Value) + "%";
                            grdCylinder6.IsVisible = true;
                        }
                    }
                    else
                    {
                        if (data.RoutineOutput.Value.Cylinder6.Value > 0)
                        {
                            boxViewCylinder6.BackgroundColor = Color.Red;
                            boxViewCylinder6.HeightRequest = Convert.ToInt32(data.RoutineOutput.Value.Cylinder6.Value);
                            lblCylinder6.Text = Convert.ToString(data.RoutineOutput.Value.Cylinder6.Value) + "%";
                            grdCylinder6.IsVisible = true;
                        }
                    }
                }
            });


        }

        /// <summary>
        /// Maps routine status numbers to an alert message; a status with no branch, such as 9 or
        /// 12, shows nothing. Alerts are not awaited, so several responses in a row can queue
        /// several alerts.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (status == 8)
                {
                    DisplayAlert("Alert", "Vehicle moving", "Ok");
                }
                else if (status == 10)
                {
                    DisplayAlert("Alert", "Stop the engine", "Ok");
                }
                else if (status == 11)
                {
                    DisplayAlert("Alert", "Check battery condition", "Ok");
                }
                else if (status == 13)
                {
                    DisplayAlert("Alert", "Await coolant temp increase", "Ok");
                }
                else if (status == 15)
                {
                    DisplayAlert("Alert", "Apply park brake", "Ok");
                }
                else if (status == 16)
                {
                    DisplayAlert("Alert", "Charge battery Check battery condition", "Ok");
                }
                else if (status == 17)
                {
                    DisplayAlert("Alert", "Turn off PTO", "Ok");
                }
                else if (status == 18)
                {
                    DisplayAlert("Alert", "Apply neutral Gear Fault search transmission system", "Ok");
                }
                else if (status == 19)
                {
                    DisplayAlert("Alert", "Turn the key to ON position", "Ok");
                }
                else if (status == 21)
                {
                    DisplayAlert("Alert", "Use other tests to failure search system", "Ok");
                }
                else if (status == 25)
                {
                    DisplayAlert("Alert", "Failure search battery voltage signal", "Ok");
                }
                else if (status == 26)
                {
                    DisplayAlert("Alert", "Await completion or stop the following related routine control", "Ok");
                }
                else if (status == 39)
                {
                    DisplayAlert("Alert", "Crank again in a longer sequence. Failure search hardware, look for error codes on cam and crank sensors", "Ok");
                }
                else if (status == 41)
                {
                    DisplayAlert("Alert", "Crank again in longer sequence", "Ok");
                }
                else if (status == 43)
                {
                    DisplayAlert("Alert", "Failure search hardware,look for error codes", "Ok");
                }
                else if (status == 44)
                {
                    DisplayAlert("Alert", "Crank again in a longer sequence", "Ok");
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the back press is handled, so the page stays open
            // and leaving goes through the page's buttons.
            routineExecutor?.Stop();
            return true;
        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Three iterations each remove the page directly below this one; e.g. stack [A, B,
                // C, D, E, this] becomes [A, B, this], and the pop then shows B.
                for (int i = 1; i < 4; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {

            }
        }


        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Awaiting the alert delays the navigation until the user taps OK; the stack is
                // then trimmed the same way as in btnOk_Clicked.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int i = 1; i < 4; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {

            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            // Stops the routine and pops only this page, without awaiting the pop.
            routineExecutor?.Stop();
            base.Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            // Two iterations remove the two pages below this one; e.g. [A, B, C, D, this] becomes
            // [A, B, this], and the pop then shows B.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
