/*
 * Starts and stops the injector 1 cut-out on the injector cut-out page. Start locks the OK and Not
 * OK buttons and the other start buttons, and writes a six-bit input into the shared routine with
 * only Injector1 set. It then maps each monitored node to the matching node of the physical
 * product, counts the run in RoutineTime and hands the monitoring operation to
 * StartRoutineWithMonitoring. Stop halts the shared routineExecutor and unlocks every start button
 * and both verdict buttons. If either handler throws, it calls RestartRoutine, logs the exception
 * and awaits an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using BeldaRen.Model.RoutineModel;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    using Node = Torronix.Apis.Domain.Products.Node;
    public partial class InjectoreCutOutTestStartPage : BasePage
    {
        private async void BtnInjector1Start_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The verdict cannot be recorded while the injector is cut; a stop handler unlocks
                // both buttons again.
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;

                // Start and stop swap states, leaving stop as the usable button of this pair
                // during the test.
                btnInjector1Start.IsEnabled = false;
                btnInjector1Stop.IsEnabled = true;

                // Only Injector1 is set to 1, so this button requests a cut-out of that injector
                // alone while the other five stay at 0.
                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>()
                {
                    {
                        "Injector1", new BitSegment(1)
                    },
                    {
                        "Injector2", new BitSegment(0)
                    },
                    {
                        "Injector3", new BitSegment(0)
                    },
                    {
                        "Injector4", new BitSegment(0)
                    },
                    {
                        "Injector5", new BitSegment(0)
                    },
                    {
                        "Injector6", new BitSegment(0)
                    },
                });


                var input = JsonConvert.SerializeObject(routine);

                var parameterMonitoring = new ParameterMonitoringOperation();
                parameterMonitoring.MonitoringInterval = 10;

                // Dictionary.Add throws on a duplicate key, so two monitored entries that resolve
                // to the same product node also end in the catch.
                parameterMonitoring.ParameterCodes = new Dictionary<Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // First throws if the product has no node with a matching id, and the catch
                    // below then shows the alert.
                    parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                RoutineTime += 1;
                // The other start buttons are disabled so only one cut-out routine runs at a time.
                btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;
                // This replaces the shared routineExecutor, the object that every stop handler and
                // RestartRoutine call Stop on.
                StartRoutineWithMonitoring(parameterMonitoring);

            }
            catch (Exception ex)
            {
                // RestartRoutine stops the executor, resets all buttons, clears all six bits and
                // starts a new run before the error is logged.
                RestartRoutine(); ServiceFactory.Log.Error(ex.ToString()); await DisplayAlert("Routine stop error", ex.Message, "OK");
            }

        }

        private async void BtnInjector1Stop_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The null-conditional covers a Stop press when no routine has been created yet.
                routineExecutor?.Stop();
                btnInjector1Start.IsEnabled = true;
                btnInjector1Stop.IsEnabled = false;

                // The chain assigns right to left, and every start button ends up enabled, so a
                // new injector can be chosen.
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;

                // Given the assignment just above, this test holds, so both verdict buttons are
                // enabled here.
                if (btnInjector1Start.IsEnabled && btnInjector2Start.IsEnabled && btnInjector3Start.IsEnabled
                    && btnInjector4Start.IsEnabled && btnInjector5Start.IsEnabled && btnInjector6Start.IsEnabled)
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
                RestartRoutine(); ServiceFactory.Log.Error(ex.ToString()); await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }
    }

}
