/*
 * Records live parameter readings into per-parameter series for as long as the record button is
 * toggled on, then uploads the recording or appends it to a locally stored queue. The shared
 * RecordingStart flag drives everything: a click flips it, a second click ends the loop run by the
 * first click, and a one-second timer keeps showing the stopwatch until the flag drops. Each pass
 * waits for fresh readings: from the RP1210 read when there is no internet, otherwise until the
 * reads counter changes. It then copies every selected parameter's current Values into its series.
 */
using System;
using Xamarin.Essentials;
using BeldaRen.ViewModels;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Security;
using BeldaRen.Views;
using BeldaRen.Services;
using BeldaRen.Model.ServerModels;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Acr.UserDialogs;
using BeldaRen.Model;
using Newtonsoft.Json;
using BeldaRen.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Domain;
using Torronix.Apis.VciService;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using BeldaRen.Models;
using Plugin.Connectivity;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class SelectedParameterPage : BasePage
    {
        /// <summary>
        /// Each click runs this handler. The first click sets RecordingStart true and loops here.
        /// The second click sets it false, skips the loop, and finds no x-axis points, so it saves
        /// nothing. The earlier invocation then leaves its loop and saves the data it collected.
        /// </summary>
        private async void btnRecord_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsPlay = false;
                // The stopwatch is started only on the click that begins a recording, because
                // RecordingStart still holds the value from before the toggle below.
                if (!RecordingStart)
                {
                    stopwatch.Start();
                }
                txt_record.Text = "Stop";
                List<PidLive> Live = new List<PidLive>();
                List<YAxisPointName> YAxisPoint = new List<YAxisPointName>();
                List<YAxisPointName> isValue = new List<YAxisPointName>();
                int Count = 0;
                RecordingStart = !RecordingStart;
                // With P1UFO among the selections and internet available, parameter monitoring is
                // stopped. Otherwise a reading routine is started if one is not already running,
                // and that start also needs internet.
                if (viewModel.SelectedParameterList.FirstOrDefault(x => x.code == "P1UFO") != null)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        parameterMonitoring.Stop();
                    }
                }
                else if (!IsRunning)
                {
                    Working = true;
                    WorkingStatusText = "Reading in progress...";
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        StartRoutine();
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The timer callback's return value decides whether it repeats, so returning
                    // RecordingStart stops the display once recording ends. At 75 seconds elapsed
                    // it shows "01 : 15".
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        viewModel.record_timer = stopwatch.Elapsed.Minutes.ToString(@"00") + " : " + stopwatch.Elapsed.Seconds.ToString(@"00");
                        return RecordingStart;
                    });

                });
                // The P1H6B code can be selected more than once. Each occurrence in a pass gets
                // its own series, named by its position, such as P1H6B(1) and P1H6B(2).
                int P1H6B_Index = 0;
                while (RecordingStart)
                {
                    // Count is the number of passes, and it becomes the number of x-axis points
                    // when the recording is saved.
                    Count++;
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await StartLiveParameterRP1210(viewModel.SelectedParameterList);
                    }
                    else
                    {
                        // With internet the parameter monitoring refreshes the readings; each pass
                        // waits for its next response.
                        var read = reads;
                        while (RecordingStart && reads == read)
                        {
                            await Task.Delay(50);
                        }
                    }
                    // The list is copied before it is walked on a worker thread, so a change to
                    // the selections cannot break the enumeration.
                    await Task.Run(() =>
                    {
                        foreach (Code r in viewModel.SelectedParameterList.ToList())
                        {
                            // P1UFO is never recorded as a series.
                            if (r.code != "P1UFO")
                            {
                                if (r.code == "P1H6B")
                                {
                                    P1H6B_Index++;
                                    isValue = YAxisPoint.Where(x => x.pid_name == string.Format("{0}({1})", r.code, P1H6B_Index)).ToList();
                                }
                                else
                                {
                                    isValue = YAxisPoint.Where(x => x.pid_name == r.code).ToList();
                                }

                                // An existing series gets this pass's value appended. An empty or
                                // null reading is stored as "NA", so every series stays aligned
                                // with the x-axis indices.
                                if (isValue != null && isValue.Count() > 0)
                                {
                                    if (isValue.FirstOrDefault().value != null)
                                    {
                                        if (string.IsNullOrEmpty(r.Values))
                                        {
                                            isValue.FirstOrDefault().value.Add("NA");
                                        }
                                        else
                                        {
                                            isValue.FirstOrDefault().value.Add(r.Values);
                                        }
                                    }
                                    else
                                    {
                                        isValue.FirstOrDefault().value = new List<string>();
                                        if (string.IsNullOrEmpty(r.Values))
                                        {
                                            isValue.FirstOrDefault().value.Add("NA");
                                        }
                                        else
                                        {
                                            isValue.FirstOrDefault().value.Add(r.Values);
                                        }
                                    }
                                }
                                else
                                {
                                    // The first pass that sees a code creates its series with the
                                    // short name as its first entry, not the reading. For example,
                                    // after three passes the x axis is "0","1","2" and the series
                                    // is [short_name, value2, value3].
                                    List<string> list = new List<string>();
                                    string PIDName = string.Empty;
                                    if (r.code == "P1H6B")
                                    {
                                        PIDName = string.Format("{0}({1})", r.code, P1H6B_Index);
                                    }
                                    else
                                    {
                                        PIDName = r.code;
                                    }
                                    list.Add(r.short_name);
                                    YAxisPoint.Add(new YAxisPointName { pid_name = PIDName, value = list });
                                }
                            }
                        }
                        // The counter is reset after each pass so that the same P1H6B occurrence
                        // maps to the same series name on every pass.
                        P1H6B_Index = 0;
                    });
                    Console.WriteLine(string.Format(" Print While Status : {0}", RecordingStart));
                }
                if (!RecordingStart)
                {
                    // The loading overlay stays up until the upload or local save and the success
                    // alert are done, because the using block ends only after them.
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                    {
                        await Task.Delay(200);
                        stopwatch.Stop();
                        List<string> x_axis_pts = new List<string>();
                        // The x-axis labels are just the pass indices, from 0 to Count - 1.
                        for (int i = 0; i < Count; i++)
                        {
                            x_axis_pts.Add(Convert.ToString(i));
                        }
                        Live.Add(new PidLive
                        {
                            x_axis_point = x_axis_pts,
                            y_axis_point_name = YAxisPoint

                        });
                        // The stopping click reaches this check with zero passes, so only the
                        // invocation that actually looped saves and reports success.
                        if (Live.FirstOrDefault().x_axis_point.Count() > 0)
                        {

                            Count = 0;

                            // Reaching this host on port 80 within five seconds decides whether
                            // the recording is uploaded under the current session or kept locally.
                            if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                            {
                                await apiServices.PIDLiveRecords(Live, App.SessionId);
                            }
                            else
                            {
                                // save to local
                                if (Live != null && Live.Any())
                                {
                                    OfflinePidRecord saveList = new OfflinePidRecord
                                    {
                                        session_id = App.SessionId,
                                        list = Live
                                    };

                                    List<OfflinePidRecord> model = new List<OfflinePidRecord>();

                                    // Offline recordings accumulate as one JSON array under the
                                    // "LocalPidRecord" key. The array is read, extended with this
                                    // session's record, and written back whole. A missing or empty
                                    // value starts a new array.
                                    var localFileList = await DependencyService.Get<IGdLocalFile>().GetData("LocalPidRecord");
                                    if (string.IsNullOrEmpty(localFileList))
                                    {
                                        model.Add(saveList);
                                        string localDataList = JsonConvert.SerializeObject(model);
                                        await DependencyService.Get<IGdLocalFile>().SaveData("LocalPidRecord", localDataList);
                                    }
                                    else
                                    {
                                        model = JsonConvert.DeserializeObject<List<OfflinePidRecord>>(localFileList);
                                        model.Add(saveList);
                                        string localDataList = JsonConvert.SerializeObject(model);
                                        await DependencyService.Get<IGdLocalFile>().SaveData("LocalPidRecord", localDataList);
                                    }
                                }
                            }
                            // All recording state is cleared so that the next click starts a fresh
                            // recording with an empty series list and a zeroed stopwatch.
                            stopwatch.Reset();
                            stopwatch.Stop();
                            Live = new List<PidLive>();
                            YAxisPoint = new List<YAxisPointName>();
                            Count = 0;
                            await DisplayAlert("NO ERROR", "Recording Saved Successfully", "OK");
                            txt_record.Text = "Record";
                            viewModel.record_timer = "00:00";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed pass or save ends the recording: the timer stops and the button records
                // again, and the failure is shown instead of the recording being dropped unseen.
                RecordingStart = false;
                stopwatch.Reset();
                txt_record.Text = "Record";
                viewModel.record_timer = "00:00";
                await DisplayAlert("Error", "Exception during recording: " + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The entry's text reaches its row through the two-way binding; a change needs nothing more.
        /// </summary>
        private void OnTextChange(object sender, TextChangedEventArgs e)
        {
        }

        private void list_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Clearing the selection removes the tapped row's highlight, so rows act as tap
                // targets only and never stay selected.
                list.SelectedItem = null;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
