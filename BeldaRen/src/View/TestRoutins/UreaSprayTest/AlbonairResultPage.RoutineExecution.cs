/*
 * Runs a device routine with parameter monitoring, shows the live urea pressure, and records
 * routine status through AddPreCondition. RoutineExecution builds the routine from the page's
 * routine and node, subscribes to the executor's response stream and blocks the calling thread
 * until the stream completes or fails, rethrowing any failure. Each parameter reading is stored in
 * Parameters as "code - value", and DisplayParameterValue reads the newest "P1FLN" entry back out
 * of that list. The On* handlers do the same work from event callbacks, sharing Parameters,
 * BackValue, Working and WhichRoutine with RoutineExecution.
 */
using BeldaRen.Controls;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.Apis.Domain;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    public partial class AlbonairResultPage : BasePage
    {
        private void RoutineExecution()
        {
            BackValue = true;
            // A fresh list per run keeps readings from an earlier run out of the pressure display;
            // the same instance is handed to the monitoring operation below.
            Parameters = new List<string>();

            var routineDefinition = new RoutineDefinition
            {
                RoutineCode = routine.Code,
                RoutineInput = routine.InputValue,
                Node = node
            };

            var parameterMonitoring = new ParameterMonitoringOperation(Parameters);

            routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, ServiceFactory.Log, parameterMonitoring);

            // Starts unset and is set only by the error or completion handler, which lets WaitOne
            // below block until the run ends.
            ManualResetEvent signal = new ManualResetEvent(false);
            // Captured by the error handler so the failure can be rethrown on the caller's thread
            // once the wait ends.
            Exception exception = null;

            var responses = new List<IResponse>();

            routineExecutor.Observable.Subscribe(response =>
            {

                if (response is ParameterMonitoringResponse parameterResponse)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // Parameter values are added on the main thread, so the list is changed on
                        // the same thread that reads it in DisplayParameterValue.
                        Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ParameterItem.ValueToString(x.Value.Value)));

                        JsonConvert.SerializeObject(parameterResponse.MonitoringValues.Select(x => x.Key));
                    });

                }

                if (Parameters.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        DisplayParameterValue()
                    );
                }

                responses.Add(response);
                var data = JsonConvert.SerializeObject(response);
                // The response kind is found by searching the serialized JSON for a field name;
                // status is tested first, so a response containing both names takes the status
                // branch.
                if (data.Contains("RoutineStatus"))
                {
                    var statusModel = JsonConvert.DeserializeObject<RoutineModel>(data);

                    AddPreCondition(statusModel.RoutineStatus, statusModel.State, statusModel.Progress, "OnPreCondition");
                }
                else if (data.Contains("RoutineOutput"))
                {
                    var result = JsonConvert.DeserializeObject<RootObject>(data);
                    // An output response has no state or progress, so zeros are passed and the
                    // entry is tagged as completion.
                    AddPreCondition(result.StatusByte, 0, 0, "OnComplete");
                }
            }, x =>
            {
                Working = false;
                // The error path clears Working and releases the wait directly, without switching
                // to the main thread.
                exception = x;

                signal.Set();
            }, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Both dosing tests end with OK and Not OK disabled; every other routine
                    // enables them for the user's verdict.
                    if (WhichRoutine == "SmallDosingTest" || WhichRoutine == "BigDosingTest")
                    {
                        btnNotOk.IsEnabled = false;
                        btnOk.IsEnabled = false;
                    }
                    else
                    {
                        btnNotOk.IsEnabled = true;
                        btnOk.IsEnabled = true;
                    }

                    BackValue = true;
                    Working = false;


                    // Setting the signal only after the UI updates means the buttons and flags are
                    // already changed when RoutineExecution returns.
                    signal.Set();
                });
            });

            // The subscription is in place before Start, so the handler is attached when the run
            // begins.
            routineExecutor.Start();

            signal.WaitOne();
            signal.Dispose();

            // An error from the stream is rethrown here; a normal completion leaves exception null
            // and returns.
            if (exception != null)
            {
                throw exception;
            }
        }


        private void DisplayParameterValue()
        {
            // The newest matching reading wins, and if none exists no label changes.
            var Allparameters = Parameters.LastOrDefault(x => x.Contains("P1FLN"));
            if (Allparameters != null)
            {


                switch (WhichRoutine)
                {


                    case "SCRSystenTestWithPriming":
                        // An entry "P1FLN - 350" splits on spaces into "P1FLN", "-", "350", so
                        // index 2 is the first word of the value and the label shows "350 kPa".
                        string[] ureasplitParametersSCR = Allparameters.Split(' ');
                        txtPressure.Text = ureasplitParametersSCR[2] + " kPa";
                        break;
                    case "SmallDosingTest":
                        string[] ureasplitParametersLarge = Allparameters.Split(' ');
                        txtLargePressure.Text = "Current Urea Pressure : " + ureasplitParametersLarge[2] + " kPa"; break;
                    case "BigDosingTest":
                        string[] ureasplitParametersBig = Allparameters.Split(' ');
                        txtBigPressure.Text = "Current Urea Pressure : " + ureasplitParametersBig[2] + " kPa";
                        break;
                    case "SCRSystemDrainTest":
                        string[] ureasplitParametersSmall = Allparameters.Split(' ');
                        txtSmallPressure.Text = "Current Urea Pressure : " + ureasplitParametersSmall[2] + " kPa";
                        break;
                    case "UreaSprayTest":
                        string[] ureasplitParametersUreaSpray = Allparameters.Split(' ');
                        UreaSprayTest.Text = "Current Urea Pressure : " + ureasplitParametersUreaSpray[2] + " kPa";
                        break;
                    default:
                        // An unlisted routine name shows zero pressure in the main label rather
                        // than the reading.
                        txtPressure.Text = "Current Urea Pressure : 0 kPa";
                        break;
                }
            }
        }

        /// <summary>
        /// A result of the routine carries the status byte of the completed run.
        /// </summary>
        private void OnEntryCompleted(object sender, RoutineStatus status)
        {
            // Maps the event's response code, input and output onto the same record used by the
            // observable path, tagged as completion.
            AddPreCondition(status.ResponseCode, status.Input, status.Output, "OnComplete");
        }

        private void OnPreconditionNotMet(object sender, RoutineStatus status)
        {
            AddPreCondition(status.ResponseCode, status.Input, status.Output, "OnPreCondition");
        }

        /// <summary>
        /// Adds each monitored value to Parameters as "code - value" and shows the pressure.
        /// </summary>
        private void OnMetadataAvailable(object sender, MonitoredParameterValue value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Guards the case where this handler runs before any list has been assigned to
                // Parameters.
                if (Parameters == null)
                {
                    Parameters = new List<string>();
                }

                Parameters.Add(value.Code + " - " + ParameterItem.ValueToString(value.Value));
                DisplayParameterValue();
            });
        }

        private void OnRoutineEnded(object sender, RoutineStatus status)
        {
            // Applies the same end-of-run button and flag rules as the completion handler in
            // RoutineExecution, without releasing any wait.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (WhichRoutine == "SmallDosingTest" || WhichRoutine == "BigDosingTest")
                {
                    btnNotOk.IsEnabled = false;
                    btnOk.IsEnabled = false;
                }
                else
                {
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                }

                BackValue = true;
                Working = false;
            });
        }


        #region Properties
        #endregion
    }
}
