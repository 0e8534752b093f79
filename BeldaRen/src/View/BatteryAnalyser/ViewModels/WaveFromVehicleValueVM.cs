/*
 * Records battery voltage over BLE during a waveform test, draws it as a live line chart, tracks
 * the lowest and highest readings and posts them to the server. The first press of StartCommand
 * starts collection and a thread that runs ReadData. ReadData appends each reading to _Voltage and
 * _Seconds and hands InitData to the main thread, which rebuilds LineChart and the Y-axis labels.
 * The second press clears IsVoltageWaveRunning, waits until IsReadingData is false, stops
 * collection and sends the result with the precondition and PID rows that GetPrecondPayload built
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using Microcharts;
using SkiaSharp;
using Xamarin.Forms;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class WaveFromVehicleValueVM : BaseViewModel
    {
        /// <summary>
        /// Set true only after StartVoltageCollection returns "Success". ReadData loops while it is
        /// true, and OkCommand will not leave the page while it is true.
        /// </summary>
        public bool IsVoltageWaveRunning;
        /// <summary>
        /// True only while one ReadData call is awaited. The stop path polls it every 100 ms so
        /// StopVoltageCollection is not called during a read.
        /// </summary>
        public bool IsReadingData;
        /// <summary>
        /// Whole seconds since ReadData's stopwatch started, truncated: 3.7 s becomes 3 and the
        /// label "3s".
        /// </summary>
        int PastSeconds;
        ApiServices apiServices;
        /// <summary>
        /// Kept as passed in, because GenerateReportCommand gives the original rows to the PDF
        /// report.
        /// </summary>
        ObservableCollection<StepPid> PreConditionResultList;
        ObservableCollection<StepPid> PidInfoList;
        /// <summary>
        /// Built once by GetPrecondPayload and sent unchanged with every posted result.
        /// </summary>
        List<BatteryAnalyzer> PreConditions;
        List<BatteryAnalyzer> PidInfos;
        public JobCardSession jCardSession;

        /// <summary>
        /// _Voltage and _Seconds are parallel: entry i of each belongs to the same sample, and
        /// InitData reads _Seconds by the index of _Voltage.
        /// </summary>
        public List<float> _Voltage { get; set; }
        public List<string> _Seconds { get; set; }
        public List<float> _ChargesData { get; set; }

        /// <summary>
        /// Voltage, MinVoltage and MaxVoltage are strings; "0" or empty means no reading has been
        /// taken yet.
        /// </summary>
        BatteryTest _BatteryTestModel;
        public BatteryTest BatteryTestModel
        {
            get { return _BatteryTestModel; }
            set { _BatteryTestModel = value;OnPropertyChanged("BatteryTestModel"); }
        }

        string _StartCmdText;
        public string StartCmdText
        {
            get
            {
                return _StartCmdText;
            }
            set
            {
                _StartCmdText = value;
                OnPropertyChanged("StartCmdText");
            }
        }
        string _StartCmdTextColor;
        public string StartCmdTextColor
        {
            get
            {
                return _StartCmdTextColor;
            }
            set
            {
                _StartCmdTextColor = value;
                OnPropertyChanged("StartCmdTextColor");
            }
        }

        LineChart lineChart;
        public LineChart LineChart
        {
            get
            {
                return lineChart;
            }
            set
            {
                lineChart = value;
                OnPropertyChanged("LineChart");
            }
        }

        private double chartWidth;
        public double ChartWidth
        {
            get { return chartWidth; }
            set
            {
                // Change notification is raised only when the width actually differs.
                if (chartWidth != value)
                {
                    chartWidth = value;
                    OnPropertyChanged("ChartWidth");
                }
            }
        }

        /// <summary>
        /// Six labels, highest first, rebuilt by GetYaxisValues after every chart update.
        /// </summary>
        private ObservableCollection<String> mYaxisList;
        public ObservableCollection<String> YaxisList
        {
            get
            {
                return mYaxisList;
            }
            set
            {
                mYaxisList = value;
                OnPropertyChanged("YaxisList");
            }
        }

        private bool mIsBtnVisible;
        public bool IsBtnVisible
        {
            get
            {
                return mIsBtnVisible;
            }
            set
            {
                mIsBtnVisible = value;
                OnPropertyChanged("IsBtnVisible");
            }
        }
        /// <summary>
        /// Raised after each chart rebuild in InitData, once per received sample.
        /// </summary>
        public event EventHandler ProcessCompleted;
        /// <summary>
        /// MinVoltage and MaxVoltage start at the "0" sentinel that ReadData treats as no reading.
        /// Any exception is swallowed, so the object can exist with only part of this setup done.
        /// </summary>
        public WaveFromVehicleValueVM(Page page, JobCardSession jobCardSession, ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList) : base(page)
        {
            try
            {
                apiServices = new ApiServices();
                this.PreConditionResultList = PreConditionResultList;
                this.PidInfoList = PidInfoList;
                StartCmdText = "Start";
                StartCmdTextColor = "#167ffe";
                _Seconds = new List<string>();
                _Voltage = new List<float>();
                _ChargesData = new List<float>();
                jCardSession = jobCardSession;
                BatteryTestModel = new BatteryTest();
                BatteryTestModel.MinVoltage = "0";
                BatteryTestModel.MaxVoltage = "0";
                GetPrecondPayload(PreConditionResultList, PidInfoList);
            }
            catch (Exception e)
            {
            }
        }
        
        /// <summary>
        /// The getter returns a new Command each time. The command toggles between stopping a
        /// running test and starting a new one, under a loading dialog.
        /// </summary>
        public ICommand StartCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                    {
                        try
                        {
                            await Task.Delay(200);
                            if (IsVoltageWaveRunning)
                            {
                                //Stop
                                IsBtnVisible = true;
                                IsVoltageWaveRunning = false;
                                StartCmdText = "Start";
                                StartCmdTextColor = "#167ffe";
                                // The listener is removed first, and the wait for the current read
                                // to finish comes before the device is told to stop collecting.
                                await DependencyService.Get<IBleFunctions>().UnsubscribeListner();
                                while (IsReadingData)
                                {
                                    await Task.Delay(100);
                                }
                                await DependencyService.Get<IBleFunctions>().StopVoltageCollection();

                                // Both result rows are posted with status "Ok" whatever the
                                // readings; the voltages get a "V" suffix, for example "12.6V".
                                var PostModel = new BatteryAnalyzerPostModel
                                {
                                    analyzer_type = "Waveform Vehicle Value",
                                    pid_info = PidInfos,
                                    precondition = PreConditions,
                                    battery_analyzer = new List<BatteryAnalyzer> {
                                new BatteryAnalyzer {
                                    parameter = "Minimum Voltage",
                                    vehicle_value =BatteryTestModel.MinVoltage+"V",
                                    status = "Ok"
                                },
                                new BatteryAnalyzer {
                                    parameter = "Maximum Voltage",
                                    vehicle_value =BatteryTestModel.MaxVoltage+"V",
                                    status = "Ok"
                                }
                            }
                                };
                                BatteryAnalyzerRespModel response = await apiServices.SendBatteryAnalyzerData(PostModel, App.SessionId);
                                // Only the exact message "success" counts as success; any other
                                // message is shown to the user.
                                if (response.message == "success")
                                {
                                    UserDialogs.Instance.Alert("Data sent to server successfully", "Success!", "Ok");
                                }
                                else
                                {
                                    UserDialogs.Instance.Alert("Error while sending data to server\n" + response.message, "Alert!", "Ok");
                                }
                                NavigationPage.SetHasBackButton(page, true);
                                // IsVoltageWaveRunning is already false here, so without this
                                // return the start branch below would run at once and begin a new
                                // test.
                                return;
                            }
                            if (!IsVoltageWaveRunning)
                            {
                                IsBtnVisible = false;
                                // The lists are cleared on every start, so each run charts only
                                // its own samples. MinVoltage and MaxVoltage are reset to "0",
                                // so each run reports only its own values.
                                BatteryTestModel.MinVoltage = "0";
                                BatteryTestModel.MaxVoltage = "0";
                                _Seconds.Clear();
                                _Voltage.Clear();
                                _ChargesData.Clear();
                                StartCmdText = "Stop";
                                StartCmdTextColor = "#c43e1c";
                                // A 0 V point at "0s" starts each chart at the origin and keeps
                                // _Voltage non-empty for the Max call in InitData. It does not
                                // affect MinVoltage, which is tracked separately.
                                _Voltage.Add(0);
                                _Seconds.Add("0s");

                                //Start
                                string res = await DependencyService.Get<IBleFunctions>().StartVoltageCollection();
                                // Only on "Success" does the run begin and the back button get
                                // hidden; otherwise the device's reply text is shown as an alert.
                                if (res == "Success")
                                {
                                    IsVoltageWaveRunning = true;
                                    NavigationPage.SetHasBackButton(page, false);
                                    // ReadData runs until IsVoltageWaveRunning goes false.
                                    System.Threading.Thread thread = new System.Threading.Thread(ReadData);
                                    thread.Start();
                                }
                                else
                                {
                                    UserDialogs.Instance.Alert(res, "Alert!", "Ok");
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            // On any failure the back button is restored so the user can leave the
                            // page.
                            NavigationPage.SetHasBackButton(page, true);
                        }
                    }
                });
            }
        }
        public ICommand OkCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    try
                    {
                        // Pressing OK while a test is running does nothing.
                        if (!IsVoltageWaveRunning)
                        {
                            await page.Navigation.PopAsync();
                        }
                    }
                    catch (Exception e)
                    {
                    }
                });
            }
        }
        /// <summary>
        /// Builds a report from the current MinVoltage and MaxVoltage, stamped with the current
        /// local time, together with the job card session and the StepPid lists.
        /// </summary>
        public ICommand GenerateReportCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                        {
                            await Task.Delay(100);
                            PdfReport.PdfReport pdfReport = new PdfReport.PdfReport(new HistoryModel
                            {
                                analyzer_type = "Waveform Vehicle Test",
                                created = DateTime.Now,
                                battery_analyzer = new List<HistoryDetailModel> {
                                new HistoryDetailModel {
                                    parameter = "Minimum Voltage",
                                    vehicle_value =BatteryTestModel.MinVoltage+"V",
                                    status = "Ok"
                                },
                                new HistoryDetailModel {
                                    parameter = "Maximum Voltage",
                                    vehicle_value =BatteryTestModel.MaxVoltage+"V",
                                    status = "Ok"
                                }
                            }
                            }, jCardSession,PreConditionResultList, PidInfoList);
                            await pdfReport.CreateReport();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while building the model or creating the PDF ends in this
                        // one alert.
                        await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                    }
                });
            }
        }

        /// <summary>
        /// Runs as async void, so its exceptions cannot reach the caller; each loop pass catches
        /// its own. The stopwatch times the whole run for the "Ns" labels.
        /// </summary>
        private async void ReadData()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (IsVoltageWaveRunning)
            {
                try
                {
                    IsReadingData = true;
                    string Data = await DependencyService.Get<IBleFunctions>().ReadData();
                    IsReadingData = false;
                    // An empty reading is skipped without the 200 ms pause, so the loop reads
                    // again at once.
                    if (!string.IsNullOrEmpty(Data))
                    {
                        PastSeconds = (int)sw.Elapsed.TotalSeconds;
                        BatteryTestModel.Voltage = Data;
                        // The first real reading replaces the sentinel; later readings are
                        // compared as invariant-culture decimals. Example: MinVoltage "12.4" and
                        // reading "12.1" give 12.4 > 12.1, so MinVoltage becomes "12.1". A stored
                        // value of exactly "0" is treated as the sentinel and replaced by the next
                        // reading.
                        if (string.IsNullOrEmpty(BatteryTestModel.MinVoltage) || BatteryTestModel.MinVoltage == "0")
                        {
                            BatteryTestModel.MinVoltage = BatteryTestModel.Voltage;
                        }
                        else
                        {
                            if (Convert.ToDecimal(BatteryTestModel.MinVoltage, CultureInfo.InvariantCulture) > Convert.ToDecimal(BatteryTestModel.Voltage, CultureInfo.InvariantCulture))
                            {
                                BatteryTestModel.MinVoltage = BatteryTestModel.Voltage;
                            }
                        }
                        // Mirrors the minimum check: with MaxVoltage "12.4" and reading "12.7",
                        // 12.4 < 12.7 makes MaxVoltage "12.7".
                        if (string.IsNullOrEmpty(BatteryTestModel.MaxVoltage) || BatteryTestModel.MaxVoltage == "0")
                        {
                            BatteryTestModel.MaxVoltage = BatteryTestModel.Voltage;
                        }
                        else
                        {
                            if (Convert.ToDecimal(BatteryTestModel.MaxVoltage, CultureInfo.InvariantCulture) < Convert.ToDecimal(BatteryTestModel.Voltage, CultureInfo.InvariantCulture))
                            {
                                BatteryTestModel.MaxVoltage = BatteryTestModel.Voltage;
                            }
                        }
                        // Parsed with the invariant culture, so "12.6" must use a dot. A
                        // non-numeric reading throws and is caught below after MinVoltage and
                        // MaxVoltage may already hold it, and the sample is not charted.
                        _Voltage.Add(float.Parse(BatteryTestModel.Voltage, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                        _Seconds.Add(Convert.ToString(PastSeconds) + "s");
                        // The whole chart is rebuilt on the main thread for each new sample.
                        Device.BeginInvokeOnMainThread(InitData);
                        await Task.Delay(200);
                    }
                }
                catch (Exception e)
                {
                    // Cleared here so the stop path's wait loop ends even when a read throws.
                    IsReadingData = false;
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Rebuilds the chart from all samples so far, one entry per value of _Voltage, each
        /// labelled with the time at the same index in _Seconds.
        /// </summary>
        public void InitData()
        {
            try
            {
                var entries = new ObservableCollection<ChartEntry>();
                int loop = 0;
                foreach (var val in _Voltage)
                {
                    entries.Add(new ChartEntry(val)
                    {
                        Color = SKColor.Parse("#09C"),
                        ValueLabelColor = SKColor.Parse("#fff"),
                        ValueLabel = Convert.ToString(val),
                        Label = _Seconds[loop]
                    });
                    loop++;
                }
                LineChart = new LineChart
                {
                    Margin = 10,
                    LineMode = LineMode.Spline,
                    IsAnimated = false,
                    Entries = entries,
                    LabelTextSize = 30f,
                    LabelOrientation = Orientation.Vertical,
                    PointMode = PointMode.Circle,
                };
                // Each point gets 50 units of width, so 12 samples give a chart 600 wide.
                ChartWidth = entries.Count * 50;
                ProcessCompleted?.Invoke(this, new EventArgs());
                // The axis is scaled to the largest sample, including the 0 V seed point; on an
                // empty list Max throws and the catch skips the axis update.
                GetYaxisValues(_Voltage.Max());
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Splits the range from 0 to maxValue into fifths, from top to bottom. For maxValue 12.6
        /// the labels are "12.6", "10.1", "7.6", "5", "2.5" and "0", because "0.#" keeps at most
        /// one decimal place.
        /// </summary>
        private void GetYaxisValues(double maxValue)
        {
            try
            {
                // The new empty collection is assigned before it is filled, so bound views see the
                // six labels arrive one by one.
                YaxisList = new ObservableCollection<String>();
                for (int i = 5; i >= 0; i--)
                {
                    string val = ((i * maxValue) / 5).ToString("0.#");
                    YaxisList.Add(val);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Turns each StepPid into a payload row whose value is current_value joined directly to
        /// unit. Status is "Ok" only when statusImage is "ic_true.png", otherwise "Not Ok". A null
        /// or empty input list gives an empty list, not null.
        /// </summary>
        private void GetPrecondPayload(ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList)
        {
            try
            {
                PreConditions = new List<BatteryAnalyzer>();
                if (PreConditionResultList != null && PreConditionResultList.Any())
                {
                    foreach (var x in PreConditionResultList)
                    {
                        PreConditions.Add(new BatteryAnalyzer
                        {
                            parameter = x.description,
                            vehicle_value = x.current_value + x.unit,
                            status = x.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        });
                    }
                }

                PidInfos = new List<BatteryAnalyzer>();
                if (PidInfoList != null && PidInfoList.Any())
                {
                    foreach (var x in PidInfoList)
                    {
                        PidInfos.Add(new BatteryAnalyzer
                        {
                            parameter = x.description,
                            vehicle_value = x.current_value + x.unit,
                            status = x.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        });
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
