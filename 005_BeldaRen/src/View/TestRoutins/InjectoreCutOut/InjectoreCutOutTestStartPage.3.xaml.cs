using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Navigation;
using BeldaRen.ViewModel.InjectoreCutOut;
using BeldaRen.Views;
using ApciOnlineStorage.Bposd;
using Newtonsoft.Json;
using System.Timers;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InjectoreCutOutTestStartPage : BasePage
    {
        async void BtnInjector1Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The OK and Not OK verdict is locked before any other step. If a later step
                // throws, both buttons stay locked until one of the stop handlers runs.
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                btnInjector1Start.IsEnabled = false;
                btnInjector1Stop.IsEnabled = true;

                // The routine takes a bitfield with all six injector segments. Exactly one is set
                // to 1, and that one selects the injector for this test. InputValue is replaced as
                // a whole, so all six keys are written each time. That clears whatever injector
                // the previous run selected.
                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(1)},
                    { "Injector2", new BitSegment(0)},
                    { "Injector3", new BitSegment(0)},
                    { "Injector4", new BitSegment(0)},
                    { "Injector5", new BitSegment(0)},
                    { "Injector6", new BitSegment(0)},
                });

                string json = JsonConvert.SerializeObject(routine);

                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                // The same monitoring interval is used for every injector, so readings from
                // different injectors can be compared.
                op.MonitoringInterval = 10;
                // The map is built fresh for every start, so parameters from an earlier run never
                // carry over into this operation.
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    // First throws InvalidOperationException when no node of the physical product
                    // has the monitored node's id. Add throws ArgumentException if two entries
                    // resolve to the same node. Either exception lands in the catch below, and the
                    // routine is never started.
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
                // The routine counter is raised once for each injector start.
                routineTime += 1;
                
                // Monitoring is started with the operation built above, so the parameters the
                // routine lists are watched at the given interval while the injector is cut out.
                StartRoutineWithMonitoring(op);
                btnInjector1Stop.IsEnabled = true;
            }
            catch (Exception exe)
            {
                Ex();
                // The full exception text, including the stack trace, goes to the log. Only the
                // message is shown to the technician.
                gfj.Log.Error(exe.ToString());
                // The alert is awaited, so the handler does not return until the technician
                // dismisses it.
                await DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector1Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // routineExecutor is null until a routine has been started. Stop is skipped in
                // that case, but the buttons are still reset.
                if (routineExecutor != null)
                {
                    // The routine is stopped before any button is re-enabled. A second start
                    // therefore cannot overlap a routine that is still running.
                    routineExecutor.Stop();
                }
                // Only this injector's stop button is disabled. The other stop buttons keep
                // whatever state they had.
                btnInjector1Stop.IsEnabled = false;
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
                // The verdict buttons are enabled only when every start button is enabled, which
                // is the page's sign that no injector test is running.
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
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                await DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector2Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                // The pressed start button is disabled so a double tap cannot start the same
                // injector twice.
                btnInjector2Start.IsEnabled = false;
                btnInjector2Stop.IsEnabled = true;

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

                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                op.MonitoringInterval = 10;
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The other injectors' start buttons are disabled so that only one injector
                // routine runs at a time.
                btnInjector1Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;
                RoutineTime += 1;

                // The routine starts only after the input bits and the monitoring map are set,
                // since both are read from the routine and the operation.
                StartRoutineWithMonitoring(op);
            }
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                // This alert is not awaited. The handler returns while the dialog is still open.
                DisplayAlert("Routine stop error", exe.Message, "OK");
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
                    routineExecutor.Stop();
                }
                btnInjector2Start.IsEnabled = true;
                btnInjector2Stop.IsEnabled = false;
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
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector3Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                btnInjector3Start.IsEnabled = false;
                btnInjector3Stop.IsEnabled = true;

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
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // Every start button except injector 3's own is disabled here; injector 3's was
                // already disabled above. Only one test can then be started from the page.
                btnInjector2Start.IsEnabled = btnInjector1Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;

                StartRoutineWithMonitoring(op);
            }
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector3Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (routineExecutor != null)
                {
                    routineExecutor.Stop();
                }
                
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
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector4Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                btnInjector4Start.IsEnabled = false;
                btnInjector4Stop.IsEnabled = true;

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
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The same one-at-a-time rule applies for injector 4.
                btnInjector2Start.IsEnabled = btnInjector1Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = false;

                StartRoutineWithMonitoring(op);
            }
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector4Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (routineExecutor != null)
                {
                    routineExecutor.Stop();
                }

                btnInjector4Start.IsEnabled = true;
                btnInjector4Stop.IsEnabled = false;
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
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
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector5Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                btnInjector5Start.IsEnabled = false;
                btnInjector5Stop.IsEnabled = true;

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
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The same one-at-a-time rule applies for injector 5.
                btnInjector2Start.IsEnabled = btnInjector1Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector6Start.IsEnabled = false;

                StartRoutineWithMonitoring(op);
            }
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector5Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (routineExecutor != null)
                {
                    routineExecutor.Stop();
                }
                
                btnInjector5Start.IsEnabled = true;
                btnInjector5Stop.IsEnabled = false;
                btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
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
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                await DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }

        async void BtnInjector6Stop_Clicked(System.Object sender, System.EventArgs e)
        {
            // This handler has no try block. An exception from Stop leaves the buttons as they
            // were.
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            // Injector 6's own start and stop buttons are reset first, and then every start button
            // is enabled.
            btnInjector6Start.IsEnabled = true;
            btnInjector6Stop.IsEnabled = false;
            btnInjector1Start.IsEnabled = btnInjector2Start.IsEnabled = btnInjector3Start.IsEnabled = btnInjector4Start.IsEnabled = btnInjector5Start.IsEnabled = btnInjector6Start.IsEnabled = true;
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

        async void BtnInjector6Start_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;
                btnNotOk.IsEnabled = false;
                // The start button is disabled and the stop button enabled, so the same injector
                // cannot be started twice.
                btnInjector6Start.IsEnabled = false;
                btnInjector6Stop.IsEnabled = true;

                routine.InputValue = new BitfieldValue(new Dictionary<string, BitSegment>
                {
                    { "Injector1", new BitSegment(0)},
                    { "Injector2", new BitSegment(0)},
                    { "Injector3", new BitSegment(0)},
                    { "Injector4", new BitSegment(0)},
                    { "Injector5", new BitSegment(0)},
                    { "Injector6", new BitSegment(1)},
                });

                string json = JsonConvert.SerializeObject(routine);

                ParameterMonitoringOperation op = new ParameterMonitoringOperation();
                op.MonitoringInterval = 10;
                op.ParameterCodes = new Dictionary<Torronix.Apis.Domain.Products.Node, List<string>>();
                foreach (var item in routine.ParameterToMonitor)
                {
                    op.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
                }

                // The input bits and the monitoring map must be in place before this call.
                StartRoutineWithMonitoring(op);
                btnInjector6Stop.IsEnabled = true;
            }
            catch (Exception exe)
            {
                Ex();
                gfj.Log.Error(exe.ToString());
                await DisplayAlert("Routine stop error", exe.Message, "OK");
            }
        }
    }
}
