/*
 * Runs a monitored routine for this page and blocks the calling thread until the routine ends.
 * ExecuteRoutine builds the executor, subscribes to its response stream, starts it and then waits
 * on a reset event that the error or completion handler sets, rethrowing any error. Monitoring
 * responses become "code - value" strings in Parameters. Parameters is touched only on the main
 * thread, and UpdateParameters shows the latest pressure there in the label chosen by
 * WhichRoutine. Status and output responses are recognised by their JSON text and passed to
 * AddPreCondition, and the classes at the end give the shape of the output JSON.
 */
using BeldaRen.Controls;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using System.Threading;
using Xamarin.Essentials;
using BeldaRen.Model.RoutineModel;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    public partial class ResultPage : BeldaRen.Views.BasePage
    {
        public void ExecuteRoutine(ParameterMonitoringOperation parameterMonitoring)
        {
            BackValue = true;

            // Starting with a new list drops readings from any earlier run, so UpdateParameters
            // only sees this run's values.
            Parameters = new List<string>();

            var RoutineDefinition = new RoutineDefinition() { RoutineCode = routine.Code, RoutineInput = routine.InputValue, Node = node };
            // The executor is held in the routineExecutor field, and the subscription below is
            // made before Start is called.
            routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", RoutineDefinition, App.Log, parameterMonitoring);

            // Starts unset; WaitOne below blocks until the error or completion handler sets it,
            // and exception carries an error from the handler back to this thread.
            var signal = new ManualResetEvent(false);
            Exception exception = null;

            // Every response is appended here in arrival order.
            var responses = new List<IResponse>();

            routineExecutor.Observable.Subscribe(
                response =>
                {
                    if (response is ParameterMonitoringResponse parameterResponse)
                    {
                        // Parameters is filled on the main thread, and the count check below is
                        // queued there too, so it runs after this append.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {ParameterItem.ValueToString(x.Value.Value)}"));
                            string params_list = JsonConvert.SerializeObject(parameterResponse.MonitoringValues.Select(x => x.Key).ToArray());
                        });
                    }
                    // Queued for every response, not only monitoring ones, so once any reading
                    // exists the pressure label is refreshed whenever anything arrives.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Parameters.Count > 0)
                        {
                            UpdateParameters();
                        }
                    });

                    responses.Add(response);
                    // The response kind is recognised from its JSON text. RoutineStatus is checked
                    // first, so JSON containing both names takes the status branch, and JSON
                    // containing neither is only recorded.
                    string responseType = JsonConvert.SerializeObject(response);
                    if (responseType.Contains("RoutineStatus"))
                    {
                        // Round-tripping through JSON maps the response onto RoutineModel by
                        // property name; its status, state and progress go to AddPreCondition as a
                        // precondition event.
                        var stopModel = JsonConvert.DeserializeObject<RoutineModel>(responseType);

                        AddPreCondition(stopModel.RoutineStatus, stopModel.State, stopModel.Progress, "OnPreCondition");
                    }
                    else if (responseType.Contains("RoutineOutput")) {

                        // Output responses are read through RootObject; only StatusByte is used,
                        // with state and progress passed as zero.
                        var status = JsonConvert.DeserializeObject<RootObject>(responseType);
                        AddPreCondition(status.StatusByte, 0, 0, "OnComplete");
                    }
                },
                x =>
                {
                    // On error the buttons are left as they were; the exception is stored before
                    // the signal is set, so the waiting thread sees it.
                    Working = false;

                    exception = x;
                    signal.Set();
                },
                () =>
                {
                    // Update access to UI controls within the main UI thread
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // After the Large and Big routines the OK and Not OK buttons stay
                        // disabled; every other routine value enables them.
                        if (WhichRoutine == "Large" || WhichRoutine == "Big") {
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
                        // The signal is set only when this queued callback runs on the main
                        // thread, so the wait below ends after the buttons and flags are updated.
                        signal.Set();
                    });
                }
            );

            routineExecutor.Start();

            signal.WaitOne();
            signal.Dispose();

            // An error from the stream reaches the caller as an exception thrown by this method.
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Takes the newest entry containing P1FLN and splits it on spaces. Entries have the form
        /// "code - value", so words[2] is the first word of the value: "P1FLN - 250" gives
        /// ["P1FLN", "-", "250"] and shows 250. Runs on the main thread, since it reads Parameters
        /// and writes labels.
        /// </summary>
        private void UpdateParameters()
        {
            var Pressure = Parameters.LastOrDefault(x => x.Contains("P1FLN"));
            if (Pressure != null)
            {
                string[] words = Pressure.Split(' ');

                switch (WhichRoutine)
                {
                    case "Small":
                        txtSmallPressure.Text = "Current Urea Pressure : " + words[2] + " kPa";
                        break;
                    case "Large":
                        txtLargePressure.Text = "Current Urea Pressure : " + words[2] + " kPa";
                        break;
                    case "Big":
                        txtBigPressure.Text = "Current Urea Pressure : " + words[2] + " kPa";
                        break;
                    case "SCR":
                        txtPressure.Text = words[2] + " kPa";
                        break;
                    // Any other WhichRoutine value shows a fixed zero text even when a reading
                    // exists.
                    default:
                        txtPressure.Text = "Current Urea Pressure : 0 kPa";
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps only the newest reading of a name in Parameters, as "name - value", and shows the
        /// pressure.
        /// </summary>
        private void TrimOld(string name, object value)
        {
            // The value is turned into text on the calling thread; IValue values use the same
            // formatting as monitoring responses, and anything else uses Convert.ToString.
            var text = value is IValue parameterValue ? ParameterItem.ValueToString(parameterValue) : Convert.ToString(value);

            Device.BeginInvokeOnMainThread(() =>
            {
                // Covers the case where no list has been created yet.
                if (Parameters == null)
                {
                    Parameters = new List<string>();
                }

                // Matching the name plus " - " stops a name that prefixes another, such as P1 and
                // P1FLN, from removing the other's entries.
                Parameters.RemoveAll(x => x.StartsWith(name + " - "));
                Parameters.Add(name + " - " + text);
                UpdateParameters();
            });
        }

        /// <summary>
        /// Where the routine stands: its status accepted the run (BaseSetValue), or it has
        /// completed (OnComplete).
        /// </summary>
        private enum eventSubType
        {
            BaseSetValue,
            OnComplete
        }

        private eventSubType eventSType;
    }

    /// <summary>
    /// Json.NET fills this by property name from the routine output JSON, and members absent from
    /// the JSON keep their defaults.
    /// </summary>
    public class MaxExpectedVolume
    {
        public int Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    /// <summary>
    /// Same shape as MaxExpectedVolume, filled the same way for the lower bound.
    /// </summary>
    public class MinExpectedVolume
    {
        public int Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    /// <summary>
    /// Holds the expected volume range nested under RoutineOutput in the JSON.
    /// </summary>
    public class Value
    {
        public MaxExpectedVolume MaxExpectedVolume { get; set; }
        public MinExpectedVolume MinExpectedVolume { get; set; }
    }

    public class RoutineOutput
    {
        public Value Value { get; set; }
    }

    /// <summary>
    /// Top-level shape an output response is deserialized into in ExecuteRoutine; only StatusByte
    /// is read there.
    /// </summary>
    public class RootObject
    {
        public RoutineOutput RoutineOutput { get; set; }
        public int StatusByte { get; set; }
        public string Identifier { get; set; }
        public string CorrelationId { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime ExecutionTime { get; set; }
    }


}
