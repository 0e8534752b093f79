/*
 * Reads a set of live parameters through a scheduled monitoring run, turns each reply into display
 * text on the selected items, and saves snapshots of those values. StartRoutine creates the
 * ParameterMonitoring object, subscribes to its observable and moves each
 * ParameterMonitoringResponse onto the main thread, where items in viewModel.SelectedParameterList
 * are updated by matching code. The first pass stops itself once as many responses have been
 * handled as there are selected items, and then enables the play button. The back and exit
 * handlers stop monitoring before they navigate. The snapshot handler starts a read when none is
 * running, builds code and value rows, and either uploads them or appends them to a locally stored
 * JSON list. The methods share the Working, IsRunning and IsFirstTime flags and the
 * parameterMonitoring field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model.ServerModels;
using BeldaRen.Models;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static BeldaRen.View.BS6.LiveParameter.LiveParameterItem;
using Torronix.Apis.Domain.Products;
using Xamarin.Essentials;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class SelectedParameterPage : BasePage
    {
        /// <summary>
        /// The monitoring responses shown so far; a recording pass waits for the next one.
        /// </summary>
        private int reads;

        /// <summary>
        /// Creates a fresh monitoring run and wires its callbacks. The parameterMonitoring field is
        /// replaced on each call, and it is the object that the back, exit and first-pass logic
        /// later stop.
        /// </summary>
        private void StartRoutine()
        {
            // Counts the responses handled on the main thread. The lambdas capture it, and the
            // first-pass check compares it with the number of selected items.
            int taketcount = 0;
            // Set before the run starts and cleared only by the error or completion callback. The
            // snapshot handler reads it to decide whether a new read must be started.
            IsRunning = true;
            // Replaced on every call, so the "code - value" lines from an earlier run do not pile
            // up with new ones.
            Parameters = new List<string>();
            // The monitoring interval evaluates to 200 (1000 / 5). The codes to read come from
            // Para.
            parameterMonitoring = new ParameterMonitoring(scheduler: activityScheduler,
                                                               partnerId: "XW000002",
                                                                            log: ServiceFactory.Log,
                                                                      parameterMonitoringOperation: new ParameterMonitoringOperation(parameterCodes: Para, monitoringInterval: 1000 / 5),
                                                                     id: default(Guid));
            ManualResetEvent signal = new ManualResetEvent(false);

            // Collects every response object, including any that is not a
            // ParameterMonitoringResponse.
            List<IResponse> listOfResponses = new List<IResponse>();

            // Holds the exception passed to the error callback.
            Exception error = null;

            // Three callbacks are passed here: one for each response, one for an error and one for
            // completion. Only the first one updates the displayed values.
            parameterMonitoring.Observable.Subscribe(response =>
            {
                try
                {
                    if (response is ParameterMonitoringResponse parameterResponse)
                    {
                        // Item properties and the play button are changed only inside this
                        // main-thread block. The outer callback queues the block and returns, so
                        // listOfResponses.Add can run before the update itself.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Each monitoring value becomes a line such as "CODE - text". It
                                // is formatted with an empty short name and key name, unlike the
                                // per-item formatting below.
                                Parameters.AddRange(parameterResponse.MonitoringValues.Select(x => x.Key.ParameterCode + " - " + LiveParameterItem.ValueToString(x.Value.Value, "", "")));

                                // Keeps as many leading monitoring values as there are selected
                                // items, in reverse order. For example, with 3 selected items and
                                // values A, B, C, D the loop sees C, B, A.
                                var selectedData = parameterResponse.MonitoringValues.Take(viewModel.SelectedParameterList.Count).Reverse();

                                var paramData = JsonConvert.SerializeObject(parameterResponse.MonitoringValues);

                                // Gets the count from before the increment. The first response
                                // gives 0 and leaves taketcount at 1.
                                int i = taketcount++;

                                var jsondata = JsonConvert.SerializeObject(selectedData);

                                foreach (var seItem in selectedData)
                                {


                                    // Several selected items can share a code, and each of them is
                                    // updated from the same value.
                                    var matchingParameters = viewModel.SelectedParameterList.Where(x => x.code == seItem.Key.ParameterCode);

                                    if (matchingParameters != null)
                                    {
                                        foreach (var p in matchingParameters)
                                        {
                                            try
                                            {
                                            // Uses the plain per-item formatting, with the item's
                                            // short name and key name.
                                            if (p.code == "P1H6B")
                                            {
                                                var valueJson = JsonConvert.SerializeObject(seItem.Value.Value);
                                                string valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);

                                                p.Values = valueText;
                                            }
                                            else if (p.code == "P1UFO")
                                            {
                                                try
                                                {
                                                    // Turns the raw value into P1UFO_Model by sending it
                                                    // through JSON, so any shape that serializes to the
                                                    // model's fields will map.
                                                    var itemSource = JsonConvert.DeserializeObject<P1UFO_Model>(JsonConvert.SerializeObject(seItem.Value.Value));
                                                    int i1 = 1;
                                                    List<SubListModel> Selectedlist = new List<SubListModel>();
                                                    if (itemSource != null && itemSource.Value != null)
                                                    {
                                                        foreach (var item in itemSource.Value.ToList())
                                                        {
                                                            // Caps the list at 30 rows, indexed 1 to 30.
                                                            if (i1 >= 31)
                                                            {
                                                                break;
                                                            }
                                                            {
                                                                // The counter copy i is reused to hold the DTC value
                                                                // and then the FTB value before each is formatted as
                                                                // hex.
                                                                i = item.Value.DTC.Value;

                                                                string numerator = i.ToString("X2");

                                                                i = item.Value.FTB.Value;
                                                                // "X2" gives at least two digits, and this part gets
                                                                // no further padding. An FTB of 5 becomes "05", and
                                                                // 0x1A4 becomes "1A4".
                                                                string denominator = i.ToString("X2");

                                                                // "X2" pads only to two digits, so a code shorter
                                                                // than four hex digits gets leading zeros.
                                                                // For example, 0x1A2 gives "1A2", which becomes
                                                                // "01A2", and the row reads "P01A2-xx". A two-digit
                                                                // code such as "1A" becomes "001A".
                                                                while (numerator.Length < 4)
                                                                {
                                                                    numerator = "0" + numerator;
                                                                }
                                                                // The row's numerator and denominator text come from
                                                                // the model's Numerator and Denominator fields, not
                                                                // from the hex strings of the same names, which only
                                                                // build the "P....-.." label.
                                                                Selectedlist.Add(new SubListModel() { index = i1, denominator = $"{item.Value.Denominator.Value}", numerator = $"{item.Value.Numerator.Value}", dtc_ftb = $"P{numerator}-{denominator}" });
                                                                i1 = i1 + 1;
                                                            }
                                                        }
                                                        // The whole sublist is replaced at once. When
                                                        // itemSource or its Value is null, the item keeps
                                                        // its earlier sublist.
                                                        p.Sublist = new System.Collections.ObjectModel.ObservableCollection<SubListModel>(Selectedlist.ToList());
                                                    }
                                                    // Moves on to the next matching item. The catch does
                                                    // the same, so a payload that fails to map leaves
                                                    // the previous sublist in place.
                                                    continue;
                                                }
                                                catch (Exception)
                                                {
                                                    continue;
                                                }


                                            }
                                            else if (p.code == "P1G2X")
                                            {
                                                // Formats the value first, then parses it with the
                                                // invariant culture so that "." is read as the
                                                // decimal point.
                                                p.Values = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // double.Parse throws if the formatted value is not
                                                // a number. The surrounding catch then skips the
                                                // rest of this item, which keeps the formatted text,
                                                // and the other items are still updated.
                                                double fanTemp = double.Parse(p.Values, CultureInfo.InvariantCulture);
                                                // A reading above 300 shows "---" with the unit set
                                                // to "%". For example, 45.678 becomes "45.68", while
                                                // 350 becomes "---".
                                                if (fanTemp > 300)
                                                {
                                                    p.Values = "---";
                                                    p.unit = "%";
                                                }
                                                else
                                                {
                                                    p.Values = string.Format("{0:0.00}", fanTemp);
                                                }

                                            }
                                            else if (p.code == "P1HTM")
                                            {
                                                // Follows the same rules as P1G2X: above 300 shows
                                                // "---" with unit "%", otherwise the value is shown
                                                // with two decimals.
                                                p.Values = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                var fanTemp = double.Parse(p.Values, CultureInfo.InvariantCulture);
                                                if (fanTemp > 300)
                                                {
                                                    p.Values = "---";
                                                    p.unit = "%";
                                                }
                                                else
                                                {
                                                    p.Values = string.Format("{0:0.00}", fanTemp);
                                                }


                                            }

                                            else if (p.code == "P1IGL")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Maps "0" to OFF, "5" to Crank, "6" to ON and empty
                                                // text to OFF. Any other value leaves the item's
                                                // previous text unchanged.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "OFF";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "5")
                                                    p.Values = "Crank";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "6")
                                                    p.Values = "ON";
                                                else if (string.IsNullOrEmpty(LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName)))
                                                    p.Values = "OFF";
                                            }
                                            else if (p.code == "P1JHX")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Maps "0" to OFF and "2" to ON. Any other value
                                                // leaves the previous text.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "OFF";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "2")
                                                    p.Values = "ON";
                                            }
                                            else if (p.code == "P1IGK")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Maps "0" to Not Pressed and "1" to Pressed. Any
                                                // other value leaves the previous text.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "Not Pressed";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "1")
                                                    p.Values = "Pressed";
                                            }
                                            else if (p.code == "P1IGG")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Maps "0" to Released and "1" to Pressed. Any other
                                                // value leaves the previous text.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "Released";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "1")
                                                    p.Values = "Pressed";
                                            }
                                            else if (p.code == "P1IF9")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Uses the same Released and Pressed mapping as
                                                // P1IGG.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "Released";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "1")
                                                    p.Values = "Pressed";
                                            }
                                            else if (p.code == "P1KGZ")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Maps "0" to OFF and "2" to ON. Any other value
                                                // leaves the previous text.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "OFF";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "2")
                                                    p.Values = "ON";
                                            }
                                            else if (p.code == "P1ONI")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Only "0" shows OFF. Every other text, including an
                                                // empty one, shows ON.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "OFF";
                                                else
                                                    p.Values = "ON";
                                            }
                                            else if (p.code == "P1QT2")
                                            {
                                                var valueText = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Maps "0" to Power Mode, "1" to ECO and "2" to
                                                // ECO+. Any other value leaves the previous text.
                                                if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "0")
                                                    p.Values = "Power Mode";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "1")
                                                    p.Values = "ECO";
                                                else if (LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName) == "2")
                                                    p.Values = "ECO+";
                                            }
                                            else if (p.code == "P1HXX")
                                            {
                                                p.Values = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Rounds the display to two decimals, so "3.14159"
                                                // becomes "3.14". string.Format without a culture
                                                // uses the current culture for the decimal
                                                // separator.
                                                var parsedValue = double.Parse(p.Values, CultureInfo.InvariantCulture);

                                                p.Values = string.Format("{0:0.00}", parsedValue);

                                            }
                                            else if (p.code == "P1NMN")
                                            {
                                                p.Values = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                // Uses the same two-decimal rounding as P1HXX.
                                                var parsedValue = double.Parse(p.Values, CultureInfo.InvariantCulture);

                                                p.Values = string.Format("{0:0.00}", parsedValue);

                                            }
                                            else if (p.code == "P1RJT")
                                            {
                                                p.Values = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                                var parsedValue = double.Parse(p.Values, CultureInfo.InvariantCulture);
                                                // A reading above 25000 shows "0". For example,
                                                // 30000 gives "0" and 1200 gives "1200".
                                                // Convert.ToString formats with the current culture.
                                                if (parsedValue > 25000)
                                                {
                                                    p.Values = "0";
                                                }
                                                else
                                                {
                                                    p.Values = Convert.ToString(parsedValue);
                                                }

                                            }

                                            else
                                                p.Values = LiveParameterItem.ValueToString(seItem.Value.Value, p.short_name, p.KeyName);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }

                                // Cleared after every handled response. This lifts the hardware
                                // back-button block in OnBackButtonPressed.
                                Working = false;
                                reads++;



                                if (IsFirstTime)
                                {
                                    // The first pass ends once the handled count reaches the
                                    // number of selected items. With 4 selected items, the fourth
                                    // response enables play and stops monitoring.
                                    if (viewModel.SelectedParameterList != null && taketcount >= viewModel.SelectedParameterList.Count)
                                    {
                                        IsFirstTime = false;
                                        btnPlay.IsEnabled = true;
                                        parameterMonitoring.Stop();
                                    }
                                }



                            }
                            catch (Exception ex)
                            {

                            }

                        });
                    }
                    // Runs on the callback's own thread, not inside the main-thread block.
                    listOfResponses.Add(response);
                }
                catch (Exception ex)
                {
                    // An exception here still clears Working, so the back button is not left
                    // blocked.
                    Working = false;
                }

            }, (x =>
            {
                // On error the run is marked finished, the back-button block is lifted and the
                // exception is kept in error.
                signal.Set();
                Working = false;
                IsRunning = false;
                error = x;
            }), () =>
             {
                 // On completion the run is marked as not running, so the next snapshot starts a
                 // new read.
                 signal.Set();
                 IsRunning = false;

             });

            // Called only after the subscription above has attached its three callbacks.
            parameterMonitoring.Start();
        }

        void BackClicked(object sender, EventArgs e)
        {
            try
            {
                // Monitoring is stopped whenever it has been created, because network access may
                // have changed since it started. Offline reads go through the RP1210 routine.
                if (parameterMonitoring != null)
                {
                    parameterMonitoring.Stop();
                }

                // The PopAsync task is not awaited, so the handler returns before navigation
                // finishes.
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Exception duiring press menu back button", "Ok");
            }
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true cancels the hardware back press. Navigation is blocked while a
                // read is in progress.
                if (Working)
                {
                    return true;
                }
                else
                {
                    // An enabled play button means the first pass has already stopped monitoring,
                    // so the page may close without another Stop.
                    if (btnPlay.IsEnabled)
                    {
                        return false;
                    }
                    else
                    {
                        // Stops the running monitor before the default back navigation goes ahead.
                        parameterMonitoring.Stop();
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Exception duiring press device back button", "Ok");
                return true;
            }
        }
        async void BtnExitClicked(object sender, EventArgs e)
        {
            try
            {
                if (parameterMonitoring != null)
                {
                    parameterMonitoring.Stop();
                }
                // The loop body runs exactly once, because i only takes the value 1.
                for (int i = 1; i < 2; i++)
                {
                    // Removes the page just below this one. With the stack A, B, C and C on top, B
                    // is removed and the pop below returns to A.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Exception duiring press exit button", "Ok");
            }

        }

        async void btnSnapshot_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Clears the play state before the snapshot is taken.
                IsPlay = false;

                // A new read starts only when no run is active. Working blocks the hardware back
                // button until a response or an error clears it.
                if (!IsRunning)
                {
                    Working = true;
                    WorkingStatusText = "Reading in progress...";
                    // With internet access the scheduler-based routine is used. Otherwise the
                    // RP1210 routine reads the selected items.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        StartRoutine();
                    }
                    else
                    {
                        await StartLiveParameterRP1210(viewModel.SelectedParameterList);
                    }
                }

                // Waits 200 ms, the same length as one 1000 / 5 monitoring interval, before the
                // current item values are read.
                await Task.Delay(200);

                List<PIDSnapshotModel> pid_snapshot_list = new List<PIDSnapshotModel>();

                // Iterates over a copy of the list, so changes made to the collection during the
                // loop do not disturb it.
                foreach (var p in viewModel.SelectedParameterList.ToList())
                {
                    string value = string.Empty;
                    string code = string.Empty;

                    if (string.IsNullOrEmpty(p.Values))
                    {
                        // For P1UFO, each sublist row becomes its own row labelled as a Diagnostic
                        // Trouble Code, with "numerator,  denominator" as its value.
                        if (p.code == "P1UFO")
                        {
                            code = p.code;
                            if (p.Sublist != null)
                            {
                                if (p.Sublist.Count > 0)
                                {
                                    // Rows are added in reverse, so with 30 entries index 30 comes
                                    // first and index 1 last.
                                    foreach (var pItem in p.Sublist.Reverse().ToList())
                                    {
                                        pid_snapshot_list.Add(new PIDSnapshotModel()
                                        {
                                            code = pItem.dtc_ftb + "   Diagnostic Trouble Code",
                                            value = pItem.numerator + ",  " + pItem.denominator
                                        });
                                    }
                                }
                                else
                                {
                                    // An empty or missing sublist gives the P1UFO row the value
                                    // "NA".
                                    value = "NA";
                                }
                            }
                            else
                            {
                                value = "NA";
                            }
                        }
                        else
                        {
                            // A short name longer than 40 characters is replaced by "NA". A
                            // 41-character name gives "CODE  NA", while shorter names give "CODE
                            // name".
                            if (p.short_name.Length > 40)
                            {

                                code = p.code + "  NA";
                            }
                            else
                            {
                                code = p.code + "  " + p.short_name;
                            }
                            value = "NA";
                        }
                    }
                    else
                    {
                        if (p.short_name.Length > 40)
                        {

                            // In this branch too, a long name is replaced by "NA" after the code.
                            code = p.code + "  NA";
                        }
                        else
                        {
                            code = p.code + "  " + p.short_name;
                        }
                        // Joins the value and unit with two spaces, for example "12.50  %".
                        value = p.Values + "  " + p.unit;
                    }
                    // Each item adds one summary row, after any DTC rows it produced.
                    pid_snapshot_list.Add(new PIDSnapshotModel()
                    {
                        code = code ?? "",
                        value = value
                    });

                    // Runs once per item and removes the first row whose code contains "P1UFO".
                    // The "P....-.." DTC labels hold only hex digits, so they stay, and the P1UFO
                    // summary row is dropped.
                    var ufodata = pid_snapshot_list.FirstOrDefault(x => x.code.Contains("P1UFO"));

                    if (ufodata != null)
                    {
                        pid_snapshot_list.Remove(ufodata);
                    }
                }

                // Checks reachability of a public host on port 80 with a 5000 ms timeout to choose
                // between uploading the rows and storing them locally.
                bool isExistResult = await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000);

                if (isExistResult)
                {
                    // Uploads the rows tagged with the current session id.
                    await apiServices.PIDSnapshot(pid_snapshot_list, App.SessionId);
                }
                else
                {
                    // Nothing is stored locally when the list is empty.
                    if (pid_snapshot_list != null && pid_snapshot_list.Any())
                    {
                        var snapsData = new OffinePidSnapshotModel()
                        {
                            session_id = App.SessionId,
                            list = pid_snapshot_list
                        };

                        List<OffinePidSnapshotModel> model = new List<OffinePidSnapshotModel>();

                        // Reads the stored list of earlier offline snapshots under the
                        // "LocalPidSnapshot" key.
                        var file = await DependencyService.Get<IGdLocalFile>().GetData("LocalPidSnapshot");

                        // When nothing is stored yet, a new one-entry list is written.
                        if (string.IsNullOrEmpty(file))
                        {
                            model.Add(snapsData);
                            var json = JsonConvert.SerializeObject(model);
                            await DependencyService.Get<IGdLocalFile>().SaveData("LocalPidSnapshot", json);
                        }
                        else
                        {
                            // Otherwise the new snapshot is added after the stored entries and the
                            // whole list is written back under the same key.
                            model = JsonConvert.DeserializeObject<List<OffinePidSnapshotModel>>(file);

                            model.Add(snapsData);

                            var json = JsonConvert.SerializeObject(model);
                            await DependencyService.Get<IGdLocalFile>().SaveData("LocalPidSnapshot", json);
                        }
                    }
                }

                // The success alert is shown on both the online and the offline path. Any
                // exception above skips it and shows an error message instead.
                await DisplayAlert("NO ERROR", "Snapshot Saved Successfully", "OK");

            }
            catch (Exception ex)
            {
                // Any exception in the read start, the upload or the local save ends up here
                // instead of the success alert.
                await DisplayAlert("Error", "Exception duiring snapshot save", "Ok");
            }

        }

    }
}
