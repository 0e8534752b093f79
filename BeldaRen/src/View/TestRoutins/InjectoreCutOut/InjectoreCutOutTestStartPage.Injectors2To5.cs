/*
 * Starts the injector 2 to 5 cut-outs and stops those of injectors 2 to 4, with each handler
 * following one pattern. A start handler locks OK, Not OK and its own start, and unlocks its own
 * stop. It gives the shared routine a six-bit input with only its injector at 1 and maps the
 * routine's monitored nodes to the physical product's nodes. It then locks the remaining starts
 * and calls StartRoutineWithMonitoring, which replaces the shared routineExecutor. A stop handler
 * stops that executor and unlocks every start and both verdict buttons. On an exception, each
 * handler calls RestartRoutine, logs it and shows an alert it does not await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Views;
using Newtonsoft.Json;
using System.Timers;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    public partial class InjectoreCutOutTestStartPage : BasePage
    {
        async void BtnInjector2Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Locks the verdict buttons for the length of the test; the stop handlers enable
                // them again.
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                // The pressed start button is disabled so a double tap cannot start the same
                // injector twice.
                btnInjector2Start.IsEnabled = false;
                btnInjector2Stop.IsEnabled = true;

                // A new BitfieldValue replaces the whole input, so bits left by an earlier run or
                // by the Finished handling in StartRoutineWithMonitoring do not carry into this
                // run.
                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(0)},
                    { "Injector2", new BitSegment(1)},
                    { "Injector3", new BitSegment(0)},
                    { "Injector4", new BitSegment(0)},
                    { "Injector5", new BitSegment(0)},
                    { "Injector6", new BitSegment(0)},
                });

                string json = JsonConvert.SerializeObject(routine);

                // Interval 10 matches the value that RestartRoutine and the Finished restart use.
                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                op.MonitoringInterval = 10;
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // When no product node has the id, First throws InvalidOperationException and
                    // control jumps to the catch after the start button was already locked;
                    // RestartRoutine then unlocks it.
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The other injectors' start buttons are disabled so that only one injector
                // routine runs at a time.
                btnInjector1Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;
                // Injector 2's start is the one handler in this file that counts up RoutineTime;
                // RestartRoutine zeroes it.
                RoutineTime += 1;

                // The routine starts only after the input bits and the monitoring map are set,
                // since both are read from the routine and the operation.
                StartRoutineWithMonitoring(op);
            }
            catch (Exception ex)
            {
                // Brings every start button back, disables every stop button and starts a fresh
                // run with all six bits at 0, undoing the partial setup above.
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                // This alert is not awaited. The handler returns while the dialog is still open.
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        async void BtnInjector2Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Stopping is skipped when nothing has been started, and the buttons below are
                // reset regardless.
                if (routineExecutor != null)
                {
                    // routineExecutor holds whichever executor the last StartRoutineWithMonitoring
                    // call created, whether from any injector's start, a restart or the Finished
                    // handling, so this stops that one.
                    routineExecutor.Stop();
                }
                btnInjector2Start.IsEnabled = true;
                btnInjector2Stop.IsEnabled = false;
                // The chain assigns right to left, so injector 2's start, already set just above,
                // is set again along with the other five.
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
                // The verdict is offered only once all six start buttons are enabled again.
                if (btnInjector1Start.IsEnabled && btnInjector2Start.IsEnabled && btnInjector3Start.IsEnabled && btnInjector4Start.IsEnabled && btnInjector5Start.IsEnabled && btnInjector6Start.IsEnabled)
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
                // Even a stop that failed ends with a restart, so the page returns to its start
                // state with a new run.
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        async void BtnInjector3Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                // Own start locked and own stop unlocked, the same pairing as in every start
                // handler.
                btnInjector3Start.IsEnabled = false;
                btnInjector3Stop.IsEnabled = true;

                // Injector3 is the one bit at 1; the six key names must stay identical across all
                // handlers and RestartRoutine, since each replaces the full set.
                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(0)},
                    { "Injector2", new BitSegment(0)},
                    { "Injector3", new BitSegment(1)},
                    { "Injector4", new BitSegment(0)},
                    { "Injector5", new BitSegment(0)},
                    { "Injector6", new BitSegment(0)},
                });

                string json = JsonConvert.SerializeObject(routine);

                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                op.MonitoringInterval = 10;
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // Same node lookup as injector 2: product nodes are matched by NodeId.Id, and
                    // a missing or duplicate key ends in the catch.
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // Every start button except injector 3's own is disabled here; injector 3's was
                // already disabled above. Only one test can then be started from the page.
                btnInjector2Start.IsEnabled = btnInjector1Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;

                // Hands the operation and the updated routine input to a new executor stored in
                // routineExecutor.
                StartRoutineWithMonitoring(op);
            }
            catch (Exception ex)
            {
                // Same recovery as injector 2: restart, log, then an alert that is not awaited.
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        async void BtnInjector3Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // A Stop press before any start finds routineExecutor null and only resets the
                // buttons.
                if (routineExecutor != null)
                {
                    routineExecutor.Stop();
                }
                
                // Re-enables injector 3's pair first; the chain below then re-enables all six
                // starts.
                btnInjector3Start.IsEnabled = true;
                btnInjector3Stop.IsEnabled = false;
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
                // OK and Not OK follow the start buttons: they are enabled together only when no
                // injector is left under test.
                if (btnInjector1Start.IsEnabled && btnInjector2Start.IsEnabled && btnInjector3Start.IsEnabled && btnInjector4Start.IsEnabled && btnInjector5Start.IsEnabled && btnInjector6Start.IsEnabled)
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
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        async void BtnInjector4Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                btnInjector4Start.IsEnabled = false;
                // Injector 4's own stop becomes usable for ending this test.
                btnInjector4Stop.IsEnabled = true;

                // Only Injector4 is 1, so this run asks for injector 4 alone to be cut.
                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(0)},
                    { "Injector2", new BitSegment(0)},
                    { "Injector3", new BitSegment(0)},
                    { "Injector4", new BitSegment(1)},
                    { "Injector5", new BitSegment(0)},
                    { "Injector6", new BitSegment(0)},
                });

                string json = JsonConvert.SerializeObject(routine);

                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                op.MonitoringInterval = 10;
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // Node keys come from physicalProduct, not from ParameterToMonitor, so the
                    // operation carries the product's own node objects.
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The same one-at-a-time rule applies for injector 4.
                btnInjector2Start.IsEnabled = btnInjector1Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;

                // Started only after the other starts are locked above, so the page allows one
                // cut-out at a time.
                StartRoutineWithMonitoring(op);
            }
            catch (Exception ex)
            {
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        async void BtnInjector4Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (routineExecutor != null)
                {
                    // Stops the executor started by any injector, not only by injector 4, since
                    // the field is shared.
                    routineExecutor.Stop();
                }

                btnInjector4Start.IsEnabled = true;
                btnInjector4Stop.IsEnabled = false;
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
                // With all six starts just enabled, this passes and the verdict buttons are
                // released.
                if (btnInjector1Start.IsEnabled && btnInjector2Start.IsEnabled && btnInjector3Start.IsEnabled && btnInjector4Start.IsEnabled && btnInjector5Start.IsEnabled && btnInjector6Start.IsEnabled)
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
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

        async void BtnInjector5Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                // Injector 5's pair swaps; BtnInjector5Stop_Clicked later swaps it back and
                // releases the verdict buttons.
                btnInjector5Start.IsEnabled = false;
                btnInjector5Stop.IsEnabled = true;

                // Injector5 is the only bit at 1 in the new input.
                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(0)},
                    { "Injector2", new BitSegment(0)},
                    { "Injector3", new BitSegment(0)},
                    { "Injector4", new BitSegment(0)},
                    { "Injector5", new BitSegment(1)},
                    { "Injector6", new BitSegment(0)},
                });

                string json = JsonConvert.SerializeObject(routine);

                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                op.MonitoringInterval = 10;
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // Same product-node lookup as the other starts; a monitored node absent from
                    // physicalProduct ends in the catch.
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The same one-at-a-time rule applies for injector 5.
                btnInjector2Start.IsEnabled = btnInjector1Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector6Start.IsEnabled = false;

                // Stored in routineExecutor, which BtnInjector5Stop_Clicked and RestartRoutine
                // stop.
                StartRoutineWithMonitoring(op);
            }
            catch (Exception ex)
            {
                // Restarting resets injector 5's pair together with all the others, so no start
                // stays locked after a failed setup.
                RestartRoutine();
                ServiceFactory.Log.Error(ex.ToString());
                DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }

    }
}
