/*
 * Runs a fan speed routine with parameter monitoring on a background task and keeps the page's
 * labels current from each response. TaskForKeepReading builds the monitored code list and the
 * routine executor, subscribes to the executor's observable, then starts it. The background thread
 * then blocks on a ManualResetEvent until the error or completion handler releases it. Each
 * response is handled on the main thread: monitoring values are appended to the shared Parameters
 * list, and the newest entry for each code is parsed into its label. Routine output and status
 * byte are kept in fields and handed to the result page on completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Model.FanSpeedTest_OBDII;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    public partial class FanSpeedTestStart_OBDII_Page : BasePage
    {
        private void TaskForKeepReading()
        {
            // These five codes are the ones the response handler later looks up with Contains, so
            // a label only updates if its code is listed here.
            var parameterMonitoring = new ParameterMonitoringOperation(new[]
            {

                "P1E1L","P1E18","P1AL1","P1IMO","P1IMP"
            });

            Task.Run(() =>
            {
                // Parameters is recreated on each run, so the LastOrDefault lookups never read
                // values left over from an earlier run.
                Parameters = new List<string>();
                returnValue = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    txtMessage.IsVisible = true;
                    txtMessage.Text = "Test Running";
                });

                var routineDefinition = new RoutineDefinition()
                {
                    RoutineCode = routine.Code,
                    RoutineInput = routine.InputValue,
                    Node=node
                };

                routineExecutor = new RoutineWithMonitoring(activityScheduler, "XW000002", routineDefinition, ServiceFactory.Log, parameterMonitoring
                  , new Guid());

                // The signal keeps this task body alive until the stream errors or completes;
                // without the wait, the exception captured by the error handler could not be
                // rethrown below.
                var signal = new ManualResetEvent(false);
                Exception exception = null;
                var responses = new List<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces.IResponse>();

                // Handlers are registered before Start is called at the end, so they are in place
                // when the routine begins emitting.
                routineExecutor.Observable.Subscribe(

                    response => Device.BeginInvokeOnMainThread(async () =>
                    {
                        var monitoringResponse = response as ParameterMonitoringResponse;

                        if (monitoringResponse != null)
                        {
                            // Each entry has the form "CODE - value", and the labels below split
                            // only on the first '-', which separates the code from the value, so a
                            // value that itself contains '-' stays whole.
                            Parameters.AddRange(monitoringResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + ViewModels.ParameterItem.ValueToString(x.Value.Value)));
                        }

                        responses.Add(response);

                        btnStop.IsEnabled = true;
                        // Parameters only grows during a run, and each lookup below takes the last
                        // matching entry, so labels always show the newest reading for their code.
                        if (Parameters != null && Parameters.Any())
                        {
                            try
                            {
                                Working = false;

                                var p1E1L = Parameters.LastOrDefault(x => x.Contains("P1E1L"));
                                if (!string.IsNullOrEmpty(p1E1L))
                                {
                                    // Splitting into at most two parts keeps the value's own
                                    // leading space: "P1E1L - 1500" gives " 1500", shown as
                                    // "Engine RPM -  1500 rpm".
                                    var split = p1E1L.Split(new[] { '-' }, 2);

                                    txtEngineRPM.Text =  "Engine RPM - " + split[1]+" rpm";

                                }

                                var p160 = Parameters.LastOrDefault(x => x.Contains("P1E18"));
                                if (!string.IsNullOrEmpty(p160))
                                {
                                    var split = p160.Split(new[] { '-' }, 2);
                                    if (split != null && split.Any())
                                    {
                                        // The part after the first ':' is used and its last
                                        // character is dropped before " °C" is added, so " A:90X"
                                        // shows as "90 °C". A value without ':' throws here, and
                                        // the catch below reports it.
                                        var splitspeedtemprature = split[1].Split(':');
                                        txtCoolantTemprature.Text =  "Coolant Temprature - " + splitspeedtemprature[1].Remove(splitspeedtemprature[1].Length - 1, 1) + " °C";
                                    }

                                }

                                var p1AL1 = Parameters.LastOrDefault(x => x.Contains("P1AL1"));
                                if (!string.IsNullOrEmpty(p1AL1))
                                {
                                    var split = p1AL1.Split(new[] { '-' }, 2);
                                    var gearRatio = Convert.ToDouble(split[1]);
                                    txtFanGearRatio.Text =  "Fan Gear Ratio - " + gearRatio.ToString("N0") + "%";

                                }

                                var p1IMO = Parameters.LastOrDefault(x => x.Contains("P1IMO"));
                                if (!string.IsNullOrEmpty(p1IMO))
                                {
                                    // Only the text before the first ',' is used, then the part
                                    // after its first ':', so "P1IMO - a:1200,b:5" shows "1200
                                    // rpm".
                                    var splitFirst = p1IMO.Split(',');
                                    if (splitFirst != null && splitFirst.Any())
                                    {
                                        var split = splitFirst[0].Split(new[] { '-' }, 2);

                                        if (split != null && split.Any())
                                        {
                                            var splitspeedtemprature = split[1].Split(':');
                                            txtFanSpeed.Text =  "Fan Speed - " + splitspeedtemprature[1] + " rpm";
                                        }
                                    }
                                }

                                var p1IMP = Parameters.LastOrDefault(x => x.Contains("P1IMP"));
                                if (!string.IsNullOrEmpty(p1IMP))
                                {
                                    // Same parsing as the fan speed entry: text before the first
                                    // ',', then after the first ':', with "%" appended.
                                    var splitFirst = p1IMP.Split(',');
                                    if (splitFirst != null && splitFirst.Any())
                                    {
                                        var split = splitFirst[0].Split(new[] { '-' }, 2);

                                        if (split != null && split.Any())
                                        {
                                            var splitspeedtemprature = split[1].Split(':');
                                            txtPWMSignalFanClutch.Text =  "PWM Signal Fan Clutch - " + splitspeedtemprature[1] + "%";

                                        }
                                    }
                                }

                                // The response type is chosen by checking for property names in
                                // its JSON. "RoutineStatus" is tested first, so a response
                                // containing both names never reaches the output branch.
                                var JsonTest = JsonConvert.SerializeObject(response);

                                if (JsonTest.Contains("RoutineStatus"))
                                {

                                    var RoutineStatus = JsonConvert.DeserializeObject<RoutineModel>(JsonTest);

                                }
                                else if (JsonTest.Contains("RoutineOutput"))
                                {
                                    var RoutineOutput = JsonConvert.DeserializeObject<FanSpeedTest_OBDII_Model>(JsonTest);

                                    // These fields carry the latest routine output to the
                                    // completion handler, which passes them to the result page.
                                    Status_Byte = RoutineOutput.StatusByte;
                                    valueModel = RoutineOutput.RoutineOutput.Value;

                                }
                            }
                            catch (Exception ex)
                            {

                                // A parse failure only affects the current response; the
                                // subscription stays active, and the next response is parsed again
                                // from the full list.
                                await DisplayAlert("Exception", ex.Message, "Ok");

                            }
                        }
                    }), 
                        ex => {
                            // The exception is stored so the background task can rethrow it once
                            // the wait returns.
                            exception = ex;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                returnValue = false;
                                btnStop.IsEnabled = false;
                                await DisplayAlert("Test Error", exception.Message, "OK");
                                txtMessage.IsVisible = true;
                                txtMessage.Text = "Test Failed";
                            });
                            // The signal is set straight away on the subscriber's thread, without
                            // waiting for the queued alert to be dismissed.
                            signal.Set();
                        },
                    () => {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            returnValue = false;
                            btnStop.IsEnabled = false;
                            txtMessage.IsVisible = true;
                            // Status_Byte holds the value from the last RoutineOutput response, or
                            // its earlier value if no such response arrived during this run.
                            string[] output = await AddPreCondition(Status_Byte, 0x00, 0x00);
                            await DisplayAlert(output[0], output[1], "Ok");
                            // The result page receives the same scheduler, services, products and
                            // user as this page, plus the stored output and status byte.
                            await this.Navigation.PushAsync(new FanSpeed_OBDI_TestResultPage(activityScheduler,
                                                                                            ServiceFactory,
                                                                                            vdaProduct,
                                                                                            physicalProduct,
                                                                                            User,
                                                                                            valueModel, Status_Byte));
                        });
                        signal.Set();
                    }
                );

                routineExecutor.Start();
                // This blocks a thread-pool thread rather than the UI thread, since the whole body
                // runs inside Task.Run.
                signal.WaitOne();

                if (exception != null)
                {
                    // The rethrow faults the task started by Task.Run, which is not kept here. By
                    // this point the error message has already been queued for display to the
                    // user.
                    throw exception;
                }
            });
        }
    }
}
