/*
 * Handles the injector 6 start button and the injector 5 and 6 stop buttons of the injector
 * cut-out test page. Starting injector 6 writes a bitfield input to the shared routine with only
 * Injector6 set. It then builds a parameter monitoring request from the routine's monitored
 * parameters, locks the other start buttons and the verdict buttons, and passes the request to
 * StartRoutineWithMonitoring. Either stop handler stops the executor if one exists, unlocks all
 * six start buttons and re-enables OK and Not OK. Failures are logged and shown in an alert, and
 * the stop paths can also call RestartRoutine.
 */
using BeldaRen.Controls;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Utils;
using BeldaRen.Model;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    using Node = Torronix.Apis.Domain.Products.Node;
    public partial class InjectoreCutOutTestStartPage : BasePage
    {
        private async void BtnInjector6Start_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Reads the current routine input back through JSON into a bit segment model.
                // Setting index 5 assumes the model holds at least six bit fields; any failure
                // here ends in the catch below, and the routine is not started.
                var columns = JsonConvert.DeserializeObject<BeldaRen.Model.BitSegmentM.BitSegmentModel>(routine.InputValue.ToJsonObject().ToString());
                // The verdict buttons stay locked while the injector runs, so no result can be
                // given mid-run; the stop handlers unlock them again.
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                columns.bitField[5].value.enumVal = 1;
                btnInjector6Start.IsEnabled = false;
                btnInjector6Stop.IsEnabled = true;                
                // Only Injector6 is set to 1 and the other five to 0, so this run selects injector
                // 6 alone.
                var routinSettings = new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(0) },
                    { "Injector2", new BitSegment(0) },
                    { "Injector3", new BitSegment(0) },
                    { "Injector4", new BitSegment(0) },
                    { "Injector5", new BitSegment(0) },
                    { "Injector6", new BitSegment(1) }
                };

                // The new BitfieldValue replaces the shared routine's previous input, so later
                // handlers see injector 6's settings.
                routine.InputValue = new BitfieldValue(routinSettings);
                var s = JsonConvert.SerializeObject(routine);

                var parameterMonitoringOperation = new ParameterMonitoringOperation();
                parameterMonitoringOperation.MonitoringInterval = 10;

                parameterMonitoringOperation.ParameterCodes = new Dictionary<Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // Each monitored key is matched to a product node by NodeId.Id. First throws
                    // if no node matches, and Add throws if two keys resolve to the same node;
                    // both cases end in the catch with an alert.
                    parameterMonitoringOperation.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The other start buttons are locked so that only one injector routine can be
                // started at a time; the stop handlers unlock them.
                btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector1Start.IsEnabled = false;

                // The routine is started only after its input and the monitoring request are fully
                // built.
                StartRoutineWithMonitoring(parameterMonitoringOperation);              
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        private async void BtnInjector5Stop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The null-conditional call skips stopping when no executor exists, but the
                // buttons below are still reset.
                routineExecutor?.Stop();
                btnInjector5Stop.IsEnabled = false;
                btnInjector5Start.IsEnabled = true;
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;

                // The line above has just enabled all six start buttons, so this branch enables OK
                // and Not OK and lets the operator record a verdict after stopping.
                if (btnInjector1Start.IsEnabled == true && btnInjector2Start.IsEnabled == true && btnInjector3Start.IsEnabled == true && btnInjector4Start.IsEnabled == true && btnInjector5Start.IsEnabled == true && btnInjector6Start.IsEnabled == true)
                {
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                }
                else
                {
                    btnNotOk.IsEnabled = false;
                    btnOk.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // A failure while stopping first restarts the routine, then logs the error and
                // shows an alert.
                RestartRoutine();
                Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        private async void BtnInjector6Stop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The inner try handles errors from stopping and from the button updates. The
                // outer catch and its RestartRoutine therefore run only if logging or the alert
                // itself throws.
                try
                {
                    routineExecutor?.Stop();
                    btnInjector6Stop.IsEnabled = false;
                    btnInjector6Start.IsEnabled = true;
                    btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;

                    if (btnInjector1Start.IsEnabled == true && btnInjector2Start.IsEnabled == true && btnInjector3Start.IsEnabled == true && btnInjector4Start.IsEnabled == true && btnInjector5Start.IsEnabled == true && btnInjector6Start.IsEnabled == true)
                    {
                        btnNotOk.IsEnabled = true;
                        btnOk.IsEnabled = true;
                    }
                    else
                    {
                        btnNotOk.IsEnabled = false;
                        btnOk.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                    DisplayAlert("Routine stop error", ex.Message, "OK");
                }
            }
            catch (Exception)
            {
                RestartRoutine();
            }
        }
    }
}
