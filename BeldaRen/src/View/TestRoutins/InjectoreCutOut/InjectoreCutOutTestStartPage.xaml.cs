/*
 * Runs an injector cut-out routine on one vehicle node through a monitored routine executor and
 * reacts to the progress reports it sends back. StartRoutineWithMonitoring builds a fresh executor
 * from the stored routine and node, starts it on a worker thread, and passes every report to
 * AddData, which shows one alert at a time for the listed status codes. When a report says
 * Finished, the main thread stops the executor and asks the user whether to record the engine. It
 * then turns the six injector results into a new bitfield input, starts the routine again and
 * lists the recorded faults. RestartRoutine clears all six inputs and the buttons before starting
 * over, and every exit handler stops the executor before navigating away.
 */
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Model.BitSegmentM;
using BeldaRen.Models;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InjectoreCutOutTestStartPage : BasePage
    {
        /// <summary>
        /// Holds the routine code and its current input; InputValue is rewritten both after
        /// Finished and in RestartRoutine, so each later start sends the new bits.
        /// </summary>
        Routine routine;
        private readonly Product _product;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        StackLayout mainStack = new StackLayout { Spacing = 15, Orientation = StackOrientation.Vertical };

        public List<string> Parameters { get; set; }
        public List<string> StatusLines { get; set; } = new List<string>();
        /// <summary>
        /// Only the first entry is read: it is the single parameter code monitored when the routine
        /// is started again after Finished.
        /// </summary>
        List<string> palameter = new List<string>() { "P1E1L" };
        int RoutineTime;
        /// <summary>
        /// Shared by every start and exit path; StartRoutineWithMonitoring replaces it on each
        /// call, so Stop always acts on the most recently started executor.
        /// </summary>
        IRoutineExecutor routineExecutor;
        int ij = 0;
        /// <summary>
        /// Set by AddData to the alert it last opened; while null, the first listed status always
        /// opens an alert.
        /// </summary>
        Task alertTask;
        /// <summary>
        /// Set to the UTC time at which the Finished handling ends.
        /// </summary>
        DateTime date;

        public InjectoreCutOutTestStartPage(IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, IActivityScheduler activityScheduler, Routine _routine, Node node, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Any exception during setup is caught and dropped, so the page is still built with
            // whichever fields were assigned before it.
            try
            {
                this.InitializeComponent();
                routine = new Routine();
                routine = _routine;
                this.activityScheduler = activityScheduler;
                this.node = node;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The executor is stopped whenever the page disappears, not only when it is closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Callers must set routine.InputValue first, because it is read here when the definition
        /// is built. The returned Task comes from Task.Run, and the callback runs off the main
        /// thread.
        /// </summary>
        private Task StartRoutineWithMonitoring(ParameterMonitoringOperation parameterMonitoring)
        {
            routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", new RoutineDefinition { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node }, ServiceFactory.Log, parameterMonitoring);
            return Task.Run(() => routineExecutor.Start(parameterMonitoring, (status, result, progressPercentage,occurrences) =>
            {
                // Every report, whatever its state, reaches AddData first with status and result
                // cast to int; the switch below only adds work for Finished.
                AddData((int)status, (int)result, progressPercentage);
                // Report progress goes here
                switch ((RoutineState)status)
                {
                    case RoutineState.NotStarted:
                    case RoutineState.Running:
                        break;

                    case RoutineState.Finished:
                        try
                        {
                            // The Finished work is queued to the main thread because it shows
                            // alerts and restarts the routine. The catch below sees only
                            // exceptions raised while queuing, not those inside the async lambda.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                routineExecutor.Stop();

                                string test = string.Empty;
                                var resources = Application.Current.Resources;
                                
                                // When a "HexColor" resource exists, its text is used as a culture
                                // name for the translated strings. Text that is not a known
                                // culture name makes the CultureInfo constructor throw.
                                resources.TryGetValue("HexColor", out var myColor);
                                if (myColor != null)
                                {
                                    test = myColor.ToString();
                                    BeldaRen.Resources.Languages.Translation.Culture = new System.Globalization.CultureInfo(test);
                                }

                                // alert is true when the user picks Ok and false for Cancel; it is
                                // read only later, once a non-empty bit segment string is found.
                                var alert = await DisplayAlert(string.Empty, BeldaRen.Resources.Languages.Translation.Message_RecordedEngine, BeldaRen.Resources.Languages.Translation.Ok, BeldaRen.Resources.Languages.Translation.Cancel);
                                // The routine result is turned into JSON and read into a
                                // BitSegmentModel, giving one string per injector in Injector1 to
                                // Injector6.
                                var latesresult = JsonConvert.DeserializeObject<BitSegmentModel>(result.ToJsonObject().ToString());

                                // This chain matches "ok" exactly and keeps only the first hit:
                                // with Injector2 and Injector4 both "ok", test gets the Inject2
                                // text.
                                if (latesresult.Injector1 == "ok")
                                {
                                    test = $"{BeldaRen.Resources.Languages.Translation.Inject1} {BeldaRen.Resources.Languages.Translation.Ok}";

                                }
                                else if (latesresult.Injector2 == "ok")
                                {

                                    test = $"{BeldaRen.Resources.Languages.Translation.Inject2} {BeldaRen.Resources.Languages.Translation.Ok}";

                                }
                                else if (latesresult.Injector3 == "ok")
                                {

                                    test = $"{BeldaRen.Resources.Languages.Translation.Inject3} {BeldaRen.Resources.Languages.Translation.Ok}";

                                }
                                else if (latesresult.Injector4 == "ok")
                                {

                                    test = $"{BeldaRen.Resources.Languages.Translation.Inject4} {BeldaRen.Resources.Languages.Translation.Ok}";

                                }
                                else if (latesresult.Injector5 == "ok")
                                {

                                    test = $"{BeldaRen.Resources.Languages.Translation.Inject5} {BeldaRen.Resources.Languages.Translation.Ok}";

                                }
                                else if (latesresult.Injector6 == "ok")
                                {

                                    test = $"{BeldaRen.Resources.Languages.Translation.Inject6} {BeldaRen.Resources.Languages.Translation.Ok}";
                                }

                                BitSegmentModel bit = JsonConvert.DeserializeObject<BitSegmentModel>(routine.InputValue.ToJsonObject().ToString());
                                Dictionary<string, BitSegment> bitSegments = new Dictionary<string, BitSegment>();
                                // Each bit is 1 only when that injector's result is "ok" in any
                                // letter case and 0 otherwise, null included. For example,
                                // Injector1 "OK" and the others "nok" give 1,0,0,0,0,0.
                                bitSegments.Add("Injector1", new BitSegment(latesresult.Injector1 != null && latesresult.Injector1.ToLower() == "ok" ? 1 : 0));
                                bitSegments.Add("Injector2", new BitSegment(latesresult.Injector2 != null && latesresult.Injector2.ToLower() == "ok" ? 1 : 0));
                                bitSegments.Add("Injector3", new BitSegment(latesresult.Injector3 != null && latesresult.Injector3.ToLower() == "ok" ? 1 : 0));
                                bitSegments.Add("Injector4", new BitSegment(latesresult.Injector4 != null && latesresult.Injector4.ToLower() == "ok" ? 1 : 0));
                                bitSegments.Add("Injector5", new BitSegment(latesresult.Injector5 != null && latesresult.Injector5.ToLower() == "ok" ? 1 : 0));
                                bitSegments.Add("Injector6", new BitSegment(latesresult.Injector6 != null && latesresult.Injector6.ToLower() == "ok" ? 1 : 0));

                                // The new bits become the routine input, so the start on the next
                                // line sends them.
                                routine.InputValue = new BitfieldValue(bitSegments);
                                // Monitors only palameter[0] on the physical node whose NodeId.Id
                                // matches this page's node; First throws if none matches. The
                                // returned task is not awaited, so the fault check below runs
                                // while the new executor starts.
                                StartRoutineWithMonitoring(new ParameterMonitoringOperation() { MonitoringInterval = 10, ParameterCodes = new Dictionary<Node, List<string>>() { { physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(node.NodeId.Id)), new List<string> { palameter[0] } } } });

                                string makeCall = string.Empty;
                                try
                                {
                                    // This check ignores letter case, like the bit building above.
                                    if (string.Equals((String)latesresult.Injector1, "ok", StringComparison.OrdinalIgnoreCase) || string.Equals((String)latesresult.Injector2, "ok", StringComparison.OrdinalIgnoreCase) || string.Equals((String)latesresult.Injector3, "ok", StringComparison.OrdinalIgnoreCase) || string.Equals((String)latesresult.Injector4, "ok", StringComparison.OrdinalIgnoreCase) || string.Equals((String)latesresult.Injector5, "ok", StringComparison.OrdinalIgnoreCase) || string.Equals((String)latesresult.Injector6, "ok", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The fault list comes from the bit segment string carried
                                        // by this Finished report; a null or empty string shows no
                                        // alert at all.
                                        var valPair = occurrences?.BitSegments;
                                        string bitSegment = valPair.Value;
                                        if (!String.IsNullOrEmpty(bitSegment))
                                        {
                                            makeCall = bitSegment;
                                            // With Ok chosen, the string is passed on to be listed
                                            // by injector; with Cancel, the no-faults alert is
                                            // shown instead.
                                            if (alert == true && !String.IsNullOrEmpty(makeCall))
                                            {
                                                validateRecordedFault(makeCall.ToString());
                                            }
                                            else
                                            {
                                                await this.DisplayAlert(string.Empty, BeldaRen.Resources.Languages.Translation.No_faults_detected, BeldaRen.Resources.Languages.Translation.Ok);
                                            }
                                        }
                                        

                                    }
                                    else
                                    {
                                        await this.DisplayAlert(string.Empty, BeldaRen.Resources.Languages.Translation.No_faults_detected, BeldaRen.Resources.Languages.Translation.Ok);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // Any exception thrown while checking the occurrences ends in
                                    // the same no-faults alert, so the user still gets an answer.
                                    await this.DisplayAlert(string.Empty, BeldaRen.Resources.Languages.Translation.No_faults_detected, BeldaRen.Resources.Languages.Translation.Ok);
                                }
                                date = System.DateTime.UtcNow;
                            });

                        }
                        catch (Exception ex)
                        {
                            // Reached only when queuing the main-thread work throws; the three
                            // buttons are enabled so the user can still leave the page.
                            btnNotOk.IsEnabled = true;
                            btnOk.IsEnabled = true;
                            btnBack.IsEnabled = true;
                        }
                        break;
                    case RoutineState.FinishedWithError:
                        break;
                    case RoutineState.Aborted:
                        break;

                    default:
                        break;

                }

            }));

        }

        /// <summary>
        /// Puts the page back into its starting state: stops the executor, enables the six Start
        /// buttons, disables the six Stop buttons and sets all six injector bits to 0 before
        /// starting again. Unlike the Finished path, it monitors the routine's own
        /// ParameterToMonitor list rather than palameter.
        /// </summary>
        public async void RestartRoutine()
        {

            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            btnInjector1Start.IsEnabled = true;
            btnInjector2Start.IsEnabled = true;
            btnInjector3Start.IsEnabled = true;
            btnInjector4Start.IsEnabled = true;
            btnInjector5Start.IsEnabled = true;
            btnInjector6Start.IsEnabled = true;

            btnInjector1Stop.IsEnabled = false;
            btnInjector2Stop.IsEnabled = false;
            btnInjector3Stop.IsEnabled = false;
            btnInjector4Stop.IsEnabled = false;
            btnInjector5Stop.IsEnabled = false;
            btnInjector6Stop.IsEnabled = false;

            BitSegmentModel latesresult = JsonConvert.DeserializeObject<BitSegmentModel>(routine.InputValue.ToJsonObject().ToString());

            Dictionary<string, BitSegment> bitSegments = new Dictionary<string, BitSegment>();

            bitSegments.Add("Injector1", new BitSegment(0));
            bitSegments.Add("Injector2", new BitSegment(0));
            bitSegments.Add("Injector3", new BitSegment(0));
            bitSegments.Add("Injector4", new BitSegment(0));
            bitSegments.Add("Injector5", new BitSegment(0));
            bitSegments.Add("Injector6", new BitSegment(0));

            // Every bit is reset to 0, so the restarted routine starts without any injector result
            // carried over from the previous run.
            routine.InputValue = new BitfieldValue(bitSegments);

            ParameterMonitoringOperation parameterMonitoring = new ParameterMonitoringOperation
            {
                MonitoringInterval = 10,
                ParameterCodes = new Dictionary<Node, List<string>>()
            };
            // Each monitored node is mapped to the physical node with the same Id. First throws
            // when there is no match, and Add throws when two entries map to the same Node.
            foreach (var item in routine.ParameterToMonitor)
            {
                parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
            }

            // RoutineTime is reset to zero before the new run starts.
            RoutineTime = 0;
            StartRoutineWithMonitoring(parameterMonitoring);
        }
        /// <summary>
        /// Called from the executor callback on a worker thread, so the alert work is queued to the
        /// main thread. Only status decides which alert appears.
        /// </summary>
        public void AddData(int status, int state, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each listed status code shows its own message. Any other code shows nothing.
                // While one of these alerts is still open, further reports show no new alert.
                if (alertTask != null && !alertTask.IsCompleted)
                    return;
                if (status == 9)
                {
                    alertTask = this.DisplayAlert("Alert", "Engine not running", "Ok");
                }
                else if (status == 13)
                {
                    alertTask = this.DisplayAlert("Alert", "Key off", "Ok");
                }
                else if (status == 21)
                {
                    alertTask = this.DisplayAlert("Alert", "Test not supported", "Ok");
                }
                else if (status == 8)
                {
                    alertTask = this.DisplayAlert("Alert", "Vehicle moving", "Ok");
                }
                else if (status == 15)
                {
                    alertTask = this.DisplayAlert("Alert", "Park brake not applied", "Ok");
                }
                else if (status == 26)
                {
                    alertTask = this.DisplayAlert("Alert", "Other related test ongoing", "Ok");
                }
                else if (status == 37)
                {
                    alertTask = this.DisplayAlert("Alert", "Electrical fault on injector 1", "Ok");
                }
                else if (status == 38)
                {
                    alertTask = this.DisplayAlert("Alert", "Electrical fault on injector 2", "Ok");
                }
            });
        }

        /// <summary>
        /// Shows the injectors whose recorded fault the reported bit segments hold: one character
        /// per injector, Injector1 first, "1" for a recorded fault. With none set, no fault is
        /// detected.
        /// </summary>
        private async void validateRecordedFault(string bitSegments)
        {
            var injectors = new[]
            {
                BeldaRen.Resources.Languages.Translation.Inject1, BeldaRen.Resources.Languages.Translation.Inject2, BeldaRen.Resources.Languages.Translation.Inject3,
                BeldaRen.Resources.Languages.Translation.Inject4, BeldaRen.Resources.Languages.Translation.Inject5, BeldaRen.Resources.Languages.Translation.Inject6
            };
            // Reads at most six characters, one per injector. For example, "101000" lists Inject1
            // and Inject3, a shorter string checks only the characters it has, and a string with
            // no '1' gives the no-faults text.
            var faulty = bitSegments.Take(injectors.Length).Select((bit, index) => bit == '1' ? injectors[index] : null).Where(injector => injector != null).ToList();
            await DisplayAlert(string.Empty, faulty.Any() ? string.Join("\n", faulty) : BeldaRen.Resources.Languages.Translation.No_faults_detected, BeldaRen.Resources.Languages.Translation.Ok);
        }
        /// <summary>
        /// Stops the executor and then removes the page just below this one twice, since the loop
        /// runs for i = 1 and 2. After that it pops this page. For example, a stack A, B, C, this
        /// becomes A, this and then A. At least two pages must sit below this one.
        /// </summary>
        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }

            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }

            await Navigation.PopAsync();
        }
        /// <summary>
        /// Same navigation as btnOk_Clicked, but it first waits for the user to dismiss the
        /// corrective-action alert.
        /// </summary>
        async void btnNotOk_Clicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            await this.DisplayAlert("Alert", "Take the neccessary action and resolve the faulty component ", "Ok");

            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            await Navigation.PopAsync();

        }
        /// <summary>
        /// Stops the executor and pops only this page, going back one level; the pop is not
        /// awaited.
        /// </summary>
        async void btnBack_Clicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }

            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Same as btnOk_Clicked, going back three levels, except that the final pop is not
        /// awaited.
        /// </summary>
        async void BtnExitClicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            Navigation.PopAsync();
        }
    }
}
