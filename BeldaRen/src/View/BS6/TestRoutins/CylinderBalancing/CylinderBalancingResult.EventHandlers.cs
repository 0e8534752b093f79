/*
 * Handles the cylinder balancing result page's events: it turns precondition status codes from the
 * routine into alerts, stops the shared routineExecutor and stopwatch when the user leaves or
 * resets, and trims the navigation stack so that Ok, Not Ok and Exit return several pages back. It
 * also reads one node from the vehicle by subscribing to a NodeReader and blocking a worker thread
 * until the read ends. SetTimer starts a fresh stopwatch and a one-second timer that writes the
 * elapsed time to txtTimer until that stopwatch is stopped, so the buttons that stop stopwatch
 * also end the display.
 */
using BeldaRen.Models;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using System.Reactive.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ProductHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    using Node = Torronix.Apis.Domain.Products.Node;
    public partial class CylinderBalancingResult : BasePage
    {
        /// <summary>
        /// Each call posts at most one alert and returns before it is shown or dismissed, because
        /// DisplayAlert is neither awaited nor its result read, so several quick calls can queue
        /// several alerts.
        /// </summary>
        public void AddPreCondition(int status, int state, int progress)
        {
            {
                // Alerts are shown on the main thread because this may be called from the
                // routine's background callbacks. Only status is read; state and progress are ignored,
                // and a code not listed here shows nothing.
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
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so the platform does not pop
        /// the page; the user stays here with the routine stopped and leaves through the page's
        /// buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            routineExecutor?.Stop();

            return true;
        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                stopwatch.Stop();
                routineExecutor?.Stop();
                // Three passes each remove the page just beneath this one, and the pop then
                // removes this page, so the user lands four pages back; for example, stack
                // A,B,C,D,E,F with F on top becomes A,B,F and then B.
                for (int i = 1; i < 4; i++)
                {
                    // If the stack has fewer pages than this needs, the index goes below zero and
                    // the exception is caught, leaving any pages already removed gone and this
                    // page still shown.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }

        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                stopwatch.Stop();
                routineExecutor?.Stop();
                // The alert is awaited, so the stack is only trimmed once the user dismisses it.
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                // Same trimming as the Ok handler: three pages beneath are removed and the pop
                // then lands four pages back.
                for (int i = 1; i < 4; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            stopwatch?.Stop();
            // Pops only this page, without trimming the stack; the pop is not awaited.
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            stopwatch?.Stop();
            routineExecutor?.Stop();

            // Two passes remove the two pages beneath this one, so with the pop the user lands
            // three pages back; for example, A,B,C,D,E becomes A,B,E and then B. There is no try
            // block here, so a stack that is too short throws out of the handler.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }

        private Task<Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, NodeId nodeId)
        {
            // Runs on the thread pool because the body blocks on a wait handle until the read
            // finishes, which would otherwise freeze the calling thread.
            return Task.Run(() =>
            {
                try
                {
                    // The empty NodeId list and the cast property value are passed to the reader
                    // unchanged.
                    NodeReader nodeReader = new NodeReader(activityScheduler, serviceFactory.Log, new System.Collections.Generic.List<NodeId>(), (NodeProperties)2);
                    var nodesFromVehicle = new List<Node>();
                    Exception nodesReadException = null;
                    var autoResetEvent = new System.Threading.AutoResetEvent(false);
                    // Batches are collected as they arrive; both an error and completion signal
                    // the event, so the wait ends either way, and the error is kept to be rethrown
                    // after the wait.
                    nodeReader.Observable.Subscribe(
                        x => { nodesFromVehicle.AddRange(x); },
                        (Exception ex) => { nodesReadException = ex; autoResetEvent.Set(); },
                        () => autoResetEvent.Set() // On Completed - set finish event
                    );
                    // The subscription is made before the read starts so that batches published
                    // once it runs are collected.
                    nodeReader.ExecuteAsync();

                    // Wait for finish
                    autoResetEvent.WaitOne();

                    // Rethrowing here, like the not-found throw below, only reaches the catch at
                    // the end, so callers see null rather than an exception.
                    if (nodesReadException != null)
                        throw nodesReadException;

                    // Find the required node
                    Node node = nodesFromVehicle.FirstOrDefault((Node n) => n.NodeId.Id.ToString() == nodeId.Id.ToString());
                    if (node == null)
                        throw new Exception("Node " + nodeId.Id + " not found in the product.");

                    return node;
                }
                catch (Exception)
                {
                    // Any failure, including a read error or a missing node, yields a completed
                    // task with null, so callers must check the result.
                    return null;
                }
            });
        }
        private async void btnReset_Clicked(object sender, EventArgs e)
        {
            // The running routine is stopped before ResetInitializeRoutine is called.
            routineExecutor?.Stop();
            ResetInitializeRoutine();
        }
        public void SetTimer()
        {
            try
            {
                // The page's stopwatch field is used, so stopping it in the Ok or Not Ok handlers
                // stops this count. Any earlier stopwatch is stopped so its timer ends.
                stopwatch?.Stop();
                stopwatch = new System.Diagnostics.Stopwatch();
                // The timer closure captures this local rather than the field, so a later SetTimer
                // call that replaces stopwatch does not make this timer read the new one.
                var current = stopwatch;
                stopwatch.Reset();
                stopwatch.Start();
                // The timer repeats every second while its stopwatch runs and ends once it is
                // stopped. Only minutes and seconds are shown, so the
                // display wraps after 59:59; for example, 61 minutes 5 seconds shows as "01 : 05".
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // Returning false from the callback ends the Device.StartTimer repetition;
                    // once stopped, the last shown time stays on the label.
                    if (!current.IsRunning)
                        return false;
                    // The label is written on the main thread, since the timer callback is not
                    // assumed to run there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Calling this again stops the earlier stopwatch, so only one timer
                        // writes to the label.
                        txtTimer.Text = "TIME - " + current.Elapsed.Minutes.ToString("00") + " : " + current.Elapsed.Seconds.ToString("00");
                    });
                    return true;
                });
            }
            catch (Exception ex)
            {
            }
        }
    }
}
