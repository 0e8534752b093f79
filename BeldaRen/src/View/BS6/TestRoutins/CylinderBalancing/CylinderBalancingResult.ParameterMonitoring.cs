/*
 * Runs the monitored test routine through a RoutineWithMonitoring executor and feeds its responses
 * to the page. Each response adds "code - value" strings to the shared Parameters list under a
 * lock, updates the bars on the main thread, and sends any routine status to AddPreCondition. The
 * calling thread then blocks until the response stream completes or fails, and any error is
 * rethrown there. The two run methods differ in error handling: ExecuteXWF001 also restarts the
 * test and its timer on completion.
 */
using System;
using System.Threading;
using System.Reactive.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using BeldaRen.Model.RoutineModel;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using System.Linq;
using Microcharts;
using SkiaSharp;
using Newtonsoft.Json;
using SkiaSharp.Views.Forms;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Torronix.Apis.Domain.Parameters;

namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    public partial class CylinderBalancingResult : BasePage
    {
        /// <summary>
        /// Guards Parameters, since monitoring callbacks append to it off the main thread while
        /// DisplayParameters copies it on the main thread.
        /// </summary>
        private readonly object parametersLock = new object();

        private void ExecuteXWF001Async(ParameterMonitoringOperation parameterMonitoring)
        {
            // A fresh list for each run keeps values from an earlier run out of the display.
            Parameters = new List<string>();
            var routineDefinition = new RoutineDefinition
            {
                RoutineCode = routine.Code,
                RoutineInput = routine.InputValue,
                Node = node
            };

            // Stored in the field so that the back, reset, Ok and exit handlers can stop it.
            routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, ServiceFactory.Log, parameterMonitoring);

            // Both the error and completion callbacks set this event, so WaitOne returns once the
            // sequence ends either way.
            var signal = new ManualResetEvent(false);
            Exception exception = null;
            var responses = new List<IResponse>();
            routineExecutor.Observable.Subscribe(
                response =>
                {
                    // A failure while handling one response is swallowed, so later responses are
                    // still processed.
                    try
                    {
                        // Values are formatted as "code - value". The prefix "P1H8L - " is exactly
                        // the eight characters that AddData strips.
                        if (response is ParameterMonitoringResponse monitoring)
                            lock (parametersLock)
                                Parameters.AddRange(monitoring.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {ParameterItem.ValueToString(x.Value.Value)}"));

                        responses.Add(response);
                        Device.BeginInvokeOnMainThread(DisplayParameters);
                        string json = JsonConvert.SerializeObject(response);
                        // The whole serialized response is searched for the text, and only
                        // matching responses are read as a RoutineModel.
                        if (json.Contains("RoutineStatus"))
                        {
                            RoutineModel model = JsonConvert.DeserializeObject<RoutineModel>(json); ;
                            AddPreCondition(model.RoutineStatus, model.State, model.Progress);
                        }
                    }
                    catch (Exception)
                    {
                    }
                },
                x =>
                {
                    exception = x;
                    signal.Set();
                },
                () => { signal.Set(); });

            routineExecutor.Start();

            // Blocks the calling thread until the executor's stream ends.
            signal.WaitOne();

            if (null != exception)
                throw exception;
        }

        private void DisplayParameters()
        {
            // The list is copied under the lock so the lookups below run without holding it.
            List<string> snapshot;
            lock (parametersLock)
                snapshot = Parameters.ToList();
            var routineStatus = snapshot.LastOrDefault(x => x.Contains("P1E1L"));
            if (!string.IsNullOrEmpty(routineStatus))
            {
                // For example, "P1E1L - 1500" splits into "P1E1L", "-" and "1500", so index 2 is
                // the value.
                string[] result = routineStatus.Split(' ');
                txtEngineRPM.Text = $"Engine RPM - {result[2]}";
            }
            var rotationSpeedString = snapshot.LastOrDefault(x => x.Contains("P1H8L"));
            if (!string.IsNullOrEmpty(rotationSpeedString))
            {
                AddData(rotationSpeedString);
            }
        }

        /// <summary>
        /// Same flow as ExecuteXWF001Async, with two differences. Bar errors are shown as alerts,
        /// and completion restarts the test.
        /// </summary>
        private void ExecuteXWF001(ParameterMonitoringOperation parameterMonitoring)
        {
            Parameters = new List<string>();
            var routineDefinition = new RoutineDefinition
            {
                RoutineCode = routine.Code,
                RoutineInput = routine.InputValue,
                Node = node
            };

            routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, ServiceFactory.Log, parameterMonitoring);

            var signal = new ManualResetEvent(false);
            Exception exception = null;
            var responses = new List<IResponse>();
            routineExecutor.Observable.Subscribe(
                response =>
                {
                    if (response is ParameterMonitoringResponse monitoring)
                        lock (parametersLock)
                            Parameters.AddRange(monitoring.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {ParameterItem.ValueToString(x.Value.Value)}"));

                    responses.Add(response);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        List<string> snapshot;
                        lock (parametersLock)
                            snapshot = Parameters.ToList();
                        var rotationSpeedString = snapshot.LastOrDefault(x => x.Contains("P1H8L"));

                        if (!string.IsNullOrEmpty(rotationSpeedString))
                        {
                            try
                            {
                                AddData(rotationSpeedString);
                            }
                            catch (Exception ex)
                            {
                                // This already runs inside the main-thread callback, so the alert
                                // can be shown directly.
                                this.DisplayAlert("Alert", ex.Message + " \n\n\n" + ex.StackTrace, "OK");
                            }
                        }
                    });
                    string json = JsonConvert.SerializeObject(response);
                    if (json.Contains("RoutineStatus"))
                    {
                        RoutineModel model = JsonConvert.DeserializeObject<RoutineModel>(json); ;
                        AddPreCondition(model.RoutineStatus, model.State, model.Progress);
                    }
                },
                ex =>
                {
                    exception = ex;
                    signal.Set();
                },
                async () =>
                {
                    // The event is set first so the blocked caller resumes. The executor is then
                    // stopped and, after 100 ms, the routine and timer start again.
                    signal.Set();
                    routineExecutor?.Stop();
                    await Task.Delay(100);
                    InitializeRoutine();
                    SetTimer();
                });

            routineExecutor.Start();

            signal.WaitOne();

            if (null != exception)
                throw exception;
        }
    }
}
