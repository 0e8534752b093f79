/*
 * Shows live battery readings for the parameters picked on the previous page and offers three
 * modes that exclude each other. Play reads in a loop until it is tapped again. Record collects
 * every read per parameter and uploads them as one series when stopped. Snapshot reads once and
 * uploads the current values. Each mode calls ReadParameterValues, which writes current_value and
 * unit into the shared ParameterList items from one battery test. The IsPlaying and IsRecording
 * flags gate each other's commands and end the loops, while the Enabled and Bg properties grey out
 * the other buttons and the back button is hidden while a loop runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BeldaRen.Model;
using BeldaRen.Services;
using System.Threading.Tasks;
using BeldaRen.Interfaces;
using Plugin.Connectivity;
using Acr.UserDialogs;
using BeldaRen.ViewModels;
using BeldaRen.Model.ServerModels;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class VehicleParaValueViewModel : BaseViewModel
    {
        #region -------------Constructor---------
        /// <summary>
        /// Keeps the given collection itself, so values written by reads land in the same item
        /// objects the caller passed. The first read starts here without being awaited, so the
        /// constructor returns before any value arrives.
        /// </summary>
        public VehicleParaValueViewModel(Page page, ObservableCollection<VehicleParaModel> parameterList) : base(page)
        {
            services = new ApiServices();
            ParameterList = parameterList;
            ReadParameterValues();
        }
        #endregion

        #region---------Public Property-------        
        /// <summary>
        /// True while the play loop runs. The second tap on play clears it, and the loop ends after
        /// its current read and delay.
        /// </summary>
        public bool IsPlaying;
        /// <summary>
        /// True while recording() loops. RecordCommand clears it to stop, and recording() then
        /// builds and uploads what it gathered.
        /// </summary>
        public bool IsRecording;
        ApiServices services;
        /// <summary>
        /// Number of reads in the current recording. It is reset to 0 when recording starts, and
        /// recording() uses it to build one x-axis label per read.
        /// </summary>
        int j;
        ObservableCollection<VehicleParaModel> mParameterList;
        public ObservableCollection<VehicleParaModel> ParameterList
        {
            get
            {
                return mParameterList;
            }
            set
            {
                mParameterList = value;
                OnPropertyChanged("ParameterList");
            }
        }

        /// <summary>
        /// Swaps to the pause icon while playing and back to this play icon when the loop ends.
        /// </summary>
        string mPlayPauseImg = "ic_play_white.png";
        public string PlayPauseImg
        {
            get
            {
                return mPlayPauseImg;
            }
            set
            {
                mPlayPauseImg = value;
                OnPropertyChanged("PlayPauseImg");
            }
        }

        bool mIsPlayPauseEnabled = true;
        public bool IsPlayPauseEnabled
        {
            get
            {
                return mIsPlayPauseEnabled;
            }
            set
            {
                mIsPlayPauseEnabled = value;
                OnPropertyChanged("IsPlayPauseEnabled");
            }
        }

        string mRecordImg = "ic_recording.png";
        public string RecordImg
        {
            get
            {
                return mRecordImg;
            }
            set
            {
                mRecordImg = value;
                OnPropertyChanged("RecordImg");
            }
        }

        bool mIsRecordEnabled = true;
        public bool IsRecordEnabled
        {
            get
            {
                return mIsRecordEnabled;
            }
            set
            {
                mIsRecordEnabled = value;
                OnPropertyChanged("IsRecordEnabled");
            }
        }

        bool mIsSnapshotEnabled = true;
        public bool IsSnapshotEnabled
        {
            get
            {
                return mIsSnapshotEnabled;
            }
            set
            {
                mIsSnapshotEnabled = value;
                OnPropertyChanged("IsSnapshotEnabled");
            }
        }

        /// <summary>
        /// The background properties hold color strings. The buttons of the modes not running are
        /// set to the disabled color while one mode runs, and all are set back to this value when
        /// it ends.
        /// </summary>
        string mPlayPauseBg = "#3e4095";
        public string PlayPauseBg
        {
            get
            {
                return mPlayPauseBg;
            }
            set
            {
                mPlayPauseBg = value;
                OnPropertyChanged("PlayPauseBg");
            }
        }

        string mRecordBg = "#3e4095";
        public string RecordBg
        {
            get
            {
                return mRecordBg;
            }
            set
            {
                mRecordBg = value;
                OnPropertyChanged("RecordBg");
            }
        }

        string mSnapshotBg = "#3e4095";
        public string SnapshotBg
        {
            get
            {
                return mSnapshotBg;
            }
            set
            {
                mSnapshotBg = value;
                OnPropertyChanged("SnapshotBg");
            }
        }

        #endregion

        #region-------Command-------

        public ICommand PlayPauseCommand
        {
            get
            {
                // Each get of the property builds a new Command, so the handler holds no state of
                // its own and works only through the view model's flags.
                return new Command(async () =>
                {
                    try
                    {
                        // The first tap starts the loop and stays inside it until a second tap
                        // clears IsPlaying. The else branch also runs while recording, and then it
                        // only sets a flag that is already false.
                        if (!IsPlaying && !IsRecording)
                        {
                            PlayPauseImg = "ic_pause.png";
                            IsPlaying = true;
                            IsPlayPauseEnabled = true;
                            IsRecordEnabled = IsSnapshotEnabled = false;
                            RecordBg = SnapshotBg = "#808080";

                            // Hiding the back button keeps the user on this page while the loop
                            // keeps writing into its items.
                            NavigationPage.SetHasBackButton(page, false);
                            while (IsPlaying)
                            {
                                // The read is awaited before the delay, so reads never overlap,
                                // and one pass takes the test's own time plus 500 ms.
                                await ReadParameterValues();
                                await Task.Delay(500);
                            }
                            // This is reached only after a later tap cleared IsPlaying. The first
                            // tap's handler does all the restoring here, not the tap that stopped
                            // it.
                            NavigationPage.SetHasBackButton(page, true);
                            PlayPauseImg = "ic_play_white.png";
                            IsPlayPauseEnabled = IsRecordEnabled = IsSnapshotEnabled = true;
                            PlayPauseBg = RecordBg = SnapshotBg = "#3e4095";
                        }
                        else
                        {
                            // Only clears the flag. The running handler sees it after its current
                            // pass.
                            IsPlaying = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public ICommand SnapshotCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Nothing is read or sent unless the remote host answers on port 80 within
                        // 5000 ms. Otherwise only the connection alert is shown.
                        if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                        {
                            // The loading overlay stays up until the using block ends, that is,
                            // until the read and the upload are done.
                            using (var x = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                            {
                                await Task.Delay(200);
                                // After a failed read every item holds "ERR", and those values are
                                // what gets uploaded.
                                await ReadParameterValues();
                                var pidservices = new List<snapshot_record>();
                                // Each selected parameter becomes one code and value pair, in list
                                // order, so the snapshot has exactly one entry per item.
                                foreach (var i in ParameterList)
                                    pidservices.Add(new snapshot_record { code = i.parameter_name, value = i.current_value });

                                // A true result shows the success alert and a false one shows the
                                // error alert, both while the overlay is still up.
                                if (services.pid_snapshot_record(pidservices, App.JwtToken, App.SessionId))
                                {
                                    UserDialogs.Instance.Alert("Snapshot Saved Successfully", "SUCCESS", "OK");
                                }
                                else
                                {
                                    UserDialogs.Instance.Alert("Failed To Save Snapshot", "ERROR", "OK");
                                }
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Please check Internet Connection", "Alert", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                    }

                });
            }
        }

        public ICommand RecordCommand
        {
            get
            {
                // Toggles recording. A tap while playing is ignored. Starting needs the network
                // check, disables play and snapshot, and starts recording() without awaiting it,
                // so this handler returns at once. Stopping clears IsRecording and restores the
                // buttons, and recording() finishes on its own.
                return new Command(async () =>
                {
                    try
                    {
                        if (IsPlaying)
                        {
                            return;
                        }

                        // The reachability check guards only the start tap. A running recording
                        // stops without a network, and recording() then tries its upload.
                        if (IsRecording || await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                        {
                            if (!IsRecording)
                            {
                                IsPlayPauseEnabled = false;
                                IsSnapshotEnabled = false;
                                IsRecordEnabled = true;
                                // j is reset before IsRecording is set, so the first pass of the
                                // new loop counts as read 1.
                                j = 0;
                                IsRecording = true;
                                RecordImg = "ic_stop_recording.png";
                                PlayPauseBg = SnapshotBg = "#808080";
                                recording();
                            }
                            else
                            {
                                // After this, recording() ends its current pass, hides the back
                                // button no longer, and uploads its series.
                                IsRecording = false;
                                IsPlayPauseEnabled = true;
                                IsSnapshotEnabled = true;
                                IsRecordEnabled = true;
                                RecordImg = "ic_recording.png";
                                PlayPauseBg = SnapshotBg = "#3e4095";
                            }

                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Please check Internet Connection", "Alert!", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                    }

                });
            }
        }

        /// <summary>
        /// Collects one value per parameter per read into YAxisPoint, keyed by parameter name,
        /// until IsRecording is cleared. It then builds one record with x-axis labels 1 to j and
        /// uploads it. The three lists are local, so each recording starts empty. For example, with
        /// SOC and Voltage picked and 3 reads, YAxisPoint ends with two entries, each holding 3
        /// values in read order.
        /// </summary>
        public async void recording()
        {
            List<PIDLiveRecord> LiveRecord = new List<PIDLiveRecord>();
            List<PidLive> Live = new List<PidLive>();
            List<YAxisPointName> YAxisPoint = new List<YAxisPointName>();

            NavigationPage.SetHasBackButton(page, false);
            while (IsRecording)
            {
                // j counts passes here, so when the loop ends it equals the number of values added
                // to each series.
                j++;
                Console.WriteLine($"Read No Of Times: {j}");
                // The read and the collecting run through Task.Run and are awaited, so passes run
                // one after another with no delay between them.
                await Task.Run(async () =>
                {
                    await ReadParameterValues();

                    foreach (var parameter in ParameterList)
                    {
                        // Finds this parameter's series by name. A parameter seen for the first
                        // time gets a new entry that already holds its first value.
                        var filtered = YAxisPoint.Where(x => x.pid_name == parameter.parameter_name);

                        // if value available
                        if (filtered != null && filtered.Count() > 0)
                        {
                            // An entry whose list is null gets a new list with this value instead
                            // of having the value added to it.
                            if (filtered.FirstOrDefault().value != null)
                            {
                                filtered.FirstOrDefault().value.Add(parameter.current_value);
                            }
                            else
                            {
                                filtered.FirstOrDefault().value = new List<string>() { parameter.current_value };
                            }

                        }
                        else
                        {
                            List<string> values = new List<string>() { parameter.current_value };
                            YAxisPoint.Add(new YAxisPointName() { pid_name = parameter.parameter_name, value = values });
                        }
                    }

                });
            }
            // The back button comes back as soon as the loop stops, before the upload starts.
            NavigationPage.SetHasBackButton(page, true);

            // save recorded values
            using (var x = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
            {
                await Task.Delay(200);
                List<String> a = new List<string>();
                // Builds x-axis labels "1".."n", one per read. For example, 3 parameters recorded
                // over 10 reads gives labels "1".."10", each series having 10 values.
                for (int i = 1; i <= j; i++)
                {
                    a.Add(Convert.ToString(i));
                }
                // The labels and all series go into one PidLive inside one PIDLiveRecord, so the
                // upload carries a single record.
                Live.Add(new PidLive { x_axis_point = a, y_axis_point_name = YAxisPoint });
                LiveRecord.Add(new PIDLiveRecord { pid_live = Live });

                // Nothing is uploaded when no read was made. In that case no alert is shown.
                if (LiveRecord.FirstOrDefault().pid_live.FirstOrDefault().x_axis_point.Count() > 0)
                {
                    // The upload result chooses which alert is shown while the overlay is still
                    // up.
                    if (services.pid_live_record(LiveRecord, App.JwtToken, App.SessionId))
                    {
                        UserDialogs.Instance.Alert("Recording Saved Successfully", "SUCCESS", "OK");
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Failed To Save Recording", "ERROR", "OK");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Takes one battery test and writes its result into every selected parameter. Any
        /// "Success" message refreshes the values, and any other message, or a failed call, sets
        /// every parameter to "ERR" with no unit, so no earlier value is taken for a new reading.
        /// </summary>
        async Task ReadParameterValues()
        {
            try
            {
                // A null or empty list makes no battery test call and changes nothing.
                if (ParameterList != null && ParameterList.Any())
                {
                    // One test serves every item, and each item takes the field that matches its
                    // name.
                    var BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    if (BatteryTestResp.message == "Success")
                    {
                        ParameterList.ForEach(x =>
                        {
                            // Names are matched exactly. An item whose name is in none of these
                            // branches keeps its old value and unit on a successful read.
                            if (x.parameter_name == "SOH")
                            {
                                x.current_value = BatteryTestResp.SOH;
                                x.unit = "%";
                            }
                            else if (x.parameter_name == "SOC")
                            {
                                x.current_value = BatteryTestResp.SOC;
                                x.unit = "%";
                            }
                            else if (x.parameter_name == "Internal Resistance")
                            {
                                x.current_value = BatteryTestResp.InrRes;
                                x.unit = "mOhm";
                            }
                            else if (x.parameter_name == "Voltage")
                            {
                                x.current_value = BatteryTestResp.Voltage;
                                x.unit = "V";
                            }
                            else if (x.parameter_name == "CCA")
                            {
                                // Unlike the other branches, this one sets no unit, so the CCA
                                // item keeps whatever unit it already had.
                                x.current_value = BatteryTestResp.CCA;
                            }
                            else if (x.parameter_name == "Maximum Voltage")
                            {
                                // A running maximum is kept across reads in current_value. The
                                // first read, and the first after a failed one, seeds it. It only
                                // changes when both the stored and the new value parse as numbers.
                                if (string.IsNullOrEmpty(x.current_value) || x.current_value == "ERR")
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    // For example, a stored "12.6" and a new "14.08" gives "14.08".
                                    if (double.TryParse(x.current_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, NumberStyles.Float, CultureInfo.InvariantCulture, out double test))
                                        {
                                            if (value < test)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }
                                x.unit = "V";
                            }
                            else if (x.parameter_name == "Minimum Voltage")
                            {
                                // This is the mirror image of the maximum: a running minimum with
                                // the same parsing rule and the same seeding.
                                if (string.IsNullOrEmpty(x.current_value) || x.current_value == "ERR")
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    if (double.TryParse(x.current_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, NumberStyles.Float, CultureInfo.InvariantCulture, out double test))
                                        {
                                            // For example, a stored "12.6" and a new "11.9" gives
                                            // "11.9", while a new "13.2" leaves "12.6".
                                            if (value > test)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }
                                x.unit = "V";
                            }
                        });
                    }
                    else
                    {
                        ParameterList.ForEach(x =>
                        {
                            // The max and min items showing "ERR" are seeded again by the next
                            // successful read.
                            x.current_value = "ERR";
                            x.unit = string.Empty;
                        });
                    }
                }
            }
            catch (Exception)
            {
                // A thrown exception, for example from the test call, marks the items the same way
                // a message other than "Success" does.
                ParameterList.ForEach(x =>
                {
                    x.current_value = "ERR";
                    x.unit = string.Empty;
                });
            }
        }

    }
}
