/*
 * Runs one "Result" step of a guided starter-motor test: it captures live voltage from the
 * connected device, charts it, tracks the lowest and highest readings, uploads them for the job
 * card and then routes the technician to the next step. The constructor reads the current step
 * from the supplied BAPreCondResult and turns the earlier precondition and PID results into upload
 * payloads. TestCommand starts StartStopTestMethod on its own thread, and that method works as a
 * toggle. Starting asks the device for ClimbTest and launches ReadData. ReadData's background loop
 * then polls readings, updates min/max, appends to the static _Voltage/_Seconds lists and rebuilds
 * the chart through InitData. Stopping clears IsVoltageWaveRunning, which all the loops watch,
 * then unsubscribes, stops the device test and posts the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.PdfReport;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    /// <summary>
    /// Holds the state for one step of the battery test list. The page passed to the base class is
    /// used for navigation and for hiding or restoring the back button.
    /// </summary>
    public class StarterMotorTestViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared flag for the capture. TestCommand reads it to choose between start and stop, the
        /// ReadData loop runs only while it is true, and OkCommand ignores the tap while it is
        /// true.
        /// </summary>
        public bool IsVoltageWaveRunning = false;
        private int testCommandBusy = 0;
        /// <summary>
        /// Set true while a ReadData call is awaiting the device, and set false once the call
        /// returns or fails.
        /// </summary>
        public bool IsReadingData = false;
        /// <summary>
        /// Condition for the ReadParameterValues loop. ContinueCommand sets it false so the polling
        /// ends before leaving the page.
        /// </summary>
        public bool IsReadContinue = false;
        /// <summary>
        /// Holds the latest response from the device's BatteryTest call, which ReadParameterValues
        /// maps onto the precondition rows.
        /// </summary>
        BatteryTest BatteryTestResp = null;
        ObservableCollection<StepPid> PreConditionResultList;
        ObservableCollection<StepPid> PidInfoList;
        /// <summary>
        /// PreConditions and PidInfos are built once by GetPrecondPayload and sent with the upload
        /// in StartStopTestMethod.
        /// </summary>
        List<BatteryAnalyzer> PreConditions;
        List<BatteryAnalyzer> PidInfos;
        private BAPreCondResult Precondition;
        /// <summary>
        /// Position of this page's step inside Precondition.battery_test_step; the next step is
        /// always looked up at currProcIndex + 1.
        /// </summary>
        private int currProcIndex;
        public string _HeaderText { get; set; }
        public string HeaderText
        {
            get { return _HeaderText; }
            set
            {
                _HeaderText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }
        public string _resultalerttext { get; set; }
        public string resultalerttext
        {
            get { return _resultalerttext; }
            set
            {
                _resultalerttext = value;
                OnPropertyChanged(nameof(resultalerttext));
            }
        }
        public bool _btncontvisibility { get; set; }
        public bool btncontvisibility
        {
            get { return _btncontvisibility; }
            set
            {
                _btncontvisibility = value;
                OnPropertyChanged(nameof(btncontvisibility));
            }
        }        
        private ObservableCollection<StepPid> mPreConditionList;
        public ObservableCollection<StepPid> PreConditionList
        {
            get
            {
                return mPreConditionList;
            }
            set
            {
                mPreConditionList = value;
                OnPropertyChanged(nameof(PreConditionList));
            }
        }        
        private JobCardSession jobcard;

        
        /// <summary>
        /// The currProcessIndex argument must be a valid index into preconds.battery_test_step, or
        /// the header lookup throws before the view model exists.
        /// </summary>
        public StarterMotorTestViewModel(Page page, JobCardSession jobCardSession, ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList, BAPreCondResult preconds, int currProcessIndex) : base(page)
        {
            this.PidInfoList = PidInfoList;
            this.PreConditionResultList = PreConditionResultList;
            StartCmdText = "Start";
            StartCmdTextColor = "#167ffe";
            this.jobcard = jobCardSession;
            // _Seconds and _Voltage are static, so creating a new view model replaces the lists
            // for every instance.
            _Seconds = new List<string>();
            _Voltage = new List<float>();
            this.currProcIndex = currProcessIndex;
            Precondition = preconds;
            BatteryTestModel = new BatteryTest();
            // MinVolt and MaxVolt start as "--". The tracking in ReadData works on MinVoltage and
            // MaxVoltage, which also treat "--", "0" and empty as having no reading yet.
            BatteryTestModel.MinVolt = "--";
            BatteryTestModel.MaxVolt = "--";
            HeaderText = Precondition.battery_test_step[currProcIndex].step_name;
            resultalerttext = Precondition.battery_test_step[currProcIndex].description;
            // The alert is not awaited, so construction carries on while the step description is
            // still on screen.
            Application.Current.MainPage.DisplayAlert("Alert!", resultalerttext, "Ok");
            // Only the first step of type "Precondition" supplies rows. When there is no such step
            // or it has no PIDs, PreConditionList stays null.
            var precond = Precondition.battery_test_step.FirstOrDefault(x => x.step_type == "Precondition");
            // The continue button stays hidden until a capture has been stopped.
            btncontvisibility = false;
            if (precond != null && precond.step_pid != null && precond.step_pid.Any())
            {
                PreConditionList = new ObservableCollection<StepPid>(precond.step_pid);
            }
            // Converts the incoming result lists right away, so changes made to those collections
            // later are not part of the upload.
            GetPrecondPayload(PreConditionResultList, PidInfoList);

            checklastPage();
        }
        /// <summary>
        /// Sets lastpriority when this is the final step of a Battery, Alternator or Starter test.
        /// For example, with 4 steps, index 3 matches and index 2 does not. For any other symptom
        /// the flag stays false.
        /// </summary>
        private void checklastPage()
        {
            if (Precondition.symptom_name == "Battery Test" && currProcIndex == Precondition.battery_test_step.Count - 1)
            {
                lastpriority = true;
            }
            else if (Precondition.symptom_name == "Alternator Test" && currProcIndex == Precondition.battery_test_step.Count - 1)
            {
                lastpriority = true;
            }
            else if (Precondition.symptom_name == "Starter Test" && currProcIndex == Precondition.battery_test_step.Count - 1)
            {
                lastpriority = true;
            }
        }

        /// <summary>
        /// Marks the final step of the flow. A stop on such a step turns lastpage on.
        /// </summary>
        private bool _lastpriority;
        public bool lastpriority
        {
            get { return _lastpriority; }
            set
            {
                _lastpriority = value;
                OnPropertyChanged(nameof(lastpriority));
            }
        }
       
        /// <summary>
        /// Becomes true when a capture is stopped on the final step, and it keeps the continue
        /// button hidden.
        /// </summary>
        private bool _lastpage;
        public bool lastpage
        {
            get { return _lastpage; }
            set
            {
                _lastpage = value;
                OnPropertyChanged(nameof(lastpage));
            }
        }
        BatteryTest _BatteryTestModel = null;
        public BatteryTest BatteryTestModel
        {
            get { return _BatteryTestModel; }
            set
            {
                _BatteryTestModel = value;
                OnPropertyChanged(nameof(BatteryTestModel));
            }
        }

        private string _StartCmdText;
		public string StartCmdText
		{
			get { return _StartCmdText; }
			set
			{
				_StartCmdText = value;
				OnPropertyChanged(nameof(StartCmdText));
			}
		}

		private string _StartCmdTextColor;
		public string StartCmdTextColor
		{
			get { return _StartCmdTextColor; }
			set
			{
				_StartCmdTextColor = value;
				OnPropertyChanged(nameof(StartCmdTextColor));
			}
		}

		public event EventHandler ProcessCompleted;
		private LineChart lineChart;

        /// <summary>
        /// Replaced with a new chart after every sample, so the property change fires once per
        /// reading.
        /// </summary>
        public LineChart LineChart
        {
            get { return lineChart; }
            set { lineChart = value;
                OnPropertyChanged(nameof(LineChart));
            }
        }
        private LineChart MauilineChart { get; set; }

        /// <summary>
        /// Raises a change only when the width actually differs. InitData sets it to 50 per chart
        /// point.
        /// </summary>
        private double chartWidth;
        public double ChartWidth
        {
            get
            {
                return chartWidth;
            }
            set
            {
                if (chartWidth != value)
                {
                    chartWidth = value;
                    OnPropertyChanged(nameof(ChartWidth));
                }
            }
        }

        /// <summary>
        /// Six y-axis labels, from highest to lowest, rebuilt by GetYaxisValues after every sample.
        /// </summary>
        private ObservableCollection<string> mYaxisList;
        public ObservableCollection<string> YaxisList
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
        
        /// <summary>
        /// Hidden while a capture runs and shown again when it is stopped.
        /// </summary>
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
        /// Each read of the property gives a new Command. It hides the back button on the main
        /// thread, then runs StartStopTestMethod on a dedicated thread so the device calls don't
        /// block the UI. The same command is used to start and to stop.
        /// </summary>
        public ICommand TestCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    try
                    {
                        if (Interlocked.CompareExchange(ref testCommandBusy, 1, 0) != 0)
                            return;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NavigationPage.SetHasBackButton((page), false);
                        });
                        Thread startStopThread = new Thread(new ThreadStart(StartStopTestMethod));
                        startStopThread.Start();
                    }
                    catch (Exception ex)
                    { }
                });
            }
        }
        /// <summary>
        /// Started only after the device accepts the test. ReadData turns its elapsed time into
        /// whole-second labels.
        /// </summary>
        public Stopwatch stopwatch;
        public int PastSeconds = 0;
        /// <summary>
        /// _Voltage and _Seconds are parallel lists: entry i of each describes the same sample, and
        /// InitData relies on them having equal length. Being static, they are shared by every
        /// instance.
        /// </summary>
        public static List<float> _Voltage = null;
        public static List<string> _Seconds = null;
        public static List<float> _ChargesData = null;
        
        /// <summary>
        /// Leaves the page only when no capture is running; a tap during a capture does nothing.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        if (IsVoltageWaveRunning == true)
                        {
                            
                        }
                        else
                        {
                            await page.Navigation.PopAsync();
                        }
                    }
                    catch (Exception ex)
                    { }
                });
            }
        }

        /// <summary>
        /// Builds a history record from the current min/max voltages and hands it, with the job
        /// card and both earlier result lists, to the PDF report. Any failure along the way shows a
        /// single alert.
        /// </summary>
        public ICommand GenerateReportCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.None))
                        {
                            // The short pause lets the loading dialog appear before the report
                            // work begins.
                            await Task.Delay(100);
                            // Clearing the flag makes the ReadData loop exit the next time it
                            // checks, so the chart stops growing.
                            IsVoltageWaveRunning = false;
                            #region Offline
                            // Both rows are marked "Ok" no matter what voltages were recorded.
                            HistoryModel model = new HistoryModel()
                            {
                                analyzer_type = "Starter Motor Test",
                                created = DateTime.Now,
                                battery_analyzer = new List<HistoryDetailModel>()
                                {
                                    new HistoryDetailModel()
                                    {
                                        parameter = "Minimum Voltage",
                                        vehicle_value = BatteryTestModel.MinVoltage+"V",
                                        status= "Ok"
                                    },
                                    new HistoryDetailModel()
                                    {
                                        parameter = "Maximum Voltage",
                                        vehicle_value = BatteryTestModel.MaxVoltage+"V",
                                        status="Ok"
                                    }
                                }
                            };
                            #endregion
                            PdfReport.PdfReport report = new PdfReport.PdfReport(model, jobcard, PreConditionResultList, PidInfoList);
                            await report.CreateReport();
                        }

                    }
                    catch (Exception ex)
                    {
                        await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!", null);
                    }
                });
            }
        }
        /// <summary>
        /// Stops both reading loops, then routes to the next step. For a Starter Test that has a
        /// further step, the page type is chosen from that step's step_type. The new page is pushed
        /// and this one removed, so going back never returns here. An unknown step_type does
        /// nothing.
        /// </summary>
        public ICommand ContinueCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        IsReadContinue = false;
                        IsVoltageWaveRunning = false;
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.None))
                        {
                            // More steps exist only when Count is above currProcIndex + 1; for
                            // example, 5 steps and index 3 means step 4 comes next.
                            if (Precondition.battery_test_step.Count > (currProcIndex + 1))
                            {
                                if (Precondition.symptom_name == "Starter Test")
                                {
                                    switch (Precondition.battery_test_step[currProcIndex + 1].step_type)
                                    {
                                        case "Manual Info":
                                            await page.Navigation.PushAsync(new ManualInfo(jobcard, Precondition.symptom_name, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "Precondition":
                                            await page.Navigation.PushAsync(new PreconditionPage(jobcard, Precondition.symptom_name, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "Result":
                                            await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, null, null, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "PID":
                                            await page.Navigation.PushAsync(new PidInfoPage(jobcard, "", Precondition, PreConditionList, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                            }
                            else if (Precondition.symptom_name == "Starter Test")
                            {
                                await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, null, null, Precondition, currProcIndex + 1));
                            }
                        }
                    }
                    catch (Exception ex)
                    { }
                });
            }
        }
        /// <summary>
        /// While IsReadContinue is true, polls the device's BatteryTest every 500 ms. Each row of
        /// PreConditionList is filled by its parameter name, keeping running extremes for the
        /// voltage rows, and then marked by its range. It is async void, so exceptions are caught
        /// here, and any exception ends the loop silently.
        /// </summary>
        private async void ReadParameterValues()
        {
            try
            {
                IsReadContinue = true;
                while (IsReadContinue)
                {
                    BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    // Any message other than "Success" marks every row as failed with the value
                    // "ERR".
                    if (BatteryTestResp.message == "Success")
                    {
                        PreConditionList.ForEach(x =>
                        {
                            if (x.pid_code?.parameter_name == "SOH")
                            {
                                x.current_value = BatteryTestResp.SOH;
                                x.unit = "%";
                            }
                            else if (x.pid_code?.parameter_name == "SOC")
                            {
                                x.current_value = BatteryTestResp.SOC;
                                x.unit = "%";
                            }
                            else if (x.pid_code?.parameter_name == "Internal Resistance")
                            {
                                x.current_value = BatteryTestResp.InrRes;
                                x.unit = "mOhm";
                            }
                            else if (x.pid_code?.parameter_name == "Voltage")
                            {
                                x.current_value = BatteryTestResp.Voltage;
                                x.unit = "V";
                            }
                            else if (x.pid_code?.parameter_name == "CCA")
                            {
                                // CCA gets a value but no unit, so whatever unit the row already
                                // had is kept.
                                x.current_value = BatteryTestResp.CCA;
                            }
                            else if (x.pid_code?.parameter_name == "Maximum Voltage")
                            {
                                // The first reading, or the first after a failed read, seeds the
                                // row. After that, it is only replaced by a higher one.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    // The comparison works on decimal numbers. Example: stored
                                    // "11.8", new "12.4" → 11.8 < 12.4, so "12.4" is stored.
                                    double Voltage = 0;
                                    double MinVolt = 0;
                                    if (double.TryParse(x.current_value, out Voltage) && double.TryParse(BatteryTestResp.Voltage, out MinVolt))
                                    {
                                        if (Voltage < MinVolt)
                                        {
                                            x.current_value = BatteryTestResp.Voltage;
                                        }
                                    }
                                }
                                x.unit = "V";
                            }
                            else if (x.pid_code?.parameter_name == "Minimum Voltage")
                            {
                                // The first reading, or the first after a failed read, seeds the
                                // row. After that, it is only replaced by a lower one.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    // As above, both strings must parse as numbers. Example:
                                    // stored "11.8", new "10.5" → 11.8 > 10.5, so "10.5" is stored.
                                    double Voltage = 0;
                                    double MaxVolt = 0;
                                    if (double.TryParse(x.current_value, out Voltage) && double.TryParse(BatteryTestResp.Voltage, out MaxVolt))
                                    {
                                        if (Voltage > MaxVolt)
                                        {
                                            x.current_value = BatteryTestResp.Voltage;
                                        }
                                    }
                                }
                                x.unit = "V";
                            }

                            // The range check is inclusive at both ends. Example: min 12, max 14
                            // and a value of 12.0 gives ic_true.png. When the value doesn't parse,
                            // the row's statusImage is left as it was.
                            if (double.TryParse(x.current_value, out double currentValue))
                            {
                                if (currentValue >= x.min && currentValue <= x.max)
                                {
                                    x.statusImage = "ic_true.png";
                                }
                                else
                                {
                                    x.statusImage = "ic_false.png";
                                }
                            }
                        });
                    }
                    else
                    {
                        PreConditionList.ForEach( x =>
                        {
                            x.statusImage = "ic_false.png";
                            x.current_value = "ERR";
                            x.unit = string.Empty;
                        });
                    }

                    await Task.Delay(500);
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// A toggle between start and stop, run on the thread created by TestCommand. Every failure
        /// path restores the back button so the technician can leave the page.
        /// </summary>
        private async void StartStopTestMethod()
        {
            try
            {
                if (IsVoltageWaveRunning == false)
                {
                    #region starting
                    try
                    {
                        // Resets the capture to a single 0 V point labelled "0s", so the chart
                        // starts at the origin and both lists stay the same length.
                        PastSeconds = 0;
                        _Seconds.Clear();
                        _Voltage.Clear();

                        _Voltage.Add(0);
                        _Seconds.Add("0s");

                        // The device must answer "Success" to begin. Any other text is shown as an
                        // alert, and the back button comes back.
                        string statusMessage = await DependencyService.Get<IBleFunctions>().ClimbTest();
                        if (statusMessage == "Success")
                        {

                            IsBtnVisible = false;
                            // The stopwatch must be running before ReadData starts, because the
                            // loop reads its elapsed time for every sample.
                            stopwatch = Stopwatch.StartNew();
                            StartCmdText = "Stop";
                            StartCmdTextColor = "#c43e1c";
                            IsVoltageWaveRunning = true;

                            // ReadData subscribes to the device and then spawns its own background
                            // loop.
                            Thread readDataThread = new Thread(new ThreadStart(ReadData));
                            readDataThread.Start();
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                NavigationPage.SetHasBackButton((page), true);
                            });
                            UserDialogs.Instance.Alert(statusMessage, "Alert!", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NavigationPage.SetHasBackButton((page), true);
                        });
                    }
                    #endregion
                }
                else//stopping....
                {
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.None))
                    {
                        // IsBtnVisible is set true just before the check, so whether lastpage
                        // turns on depends only on lastpriority.
                        IsBtnVisible = true;
                        if(IsBtnVisible && lastpriority)
                        {
                            lastpage = true;
                        }
                           
                        IsVoltageWaveRunning = false;
                        StartCmdText = "Start";
                        StartCmdTextColor = "#167ffe";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NavigationPage.SetHasBackButton((page), true);
                        });
                        stopwatch.Stop();
                        // The continue button appears after a stop on any step except the final
                        // one.
                        if(lastpage == false)
                        {
                            btncontvisibility = true;
                        }
                        else
                        {
                            btncontvisibility = false;
                        }
                       
                        // The listener is unsubscribed before StopTest is sent, with one-second
                        // pauses before and between the two calls.
                        await Task.Delay(1000);
                        await DependencyService.Get<IBleFunctions>().UnsubscribeListner();
                        await Task.Delay(1000);
                        await DependencyService.Get<IBleFunctions>().StopTest();
                      
                        // Uploads only when both extremes hold a real reading, meaning not empty,
                        // "0" or "--". For example, a stop before any sample arrives sends
                        // nothing.
                        if (!string.IsNullOrEmpty(BatteryTestModel.MinVoltage) && BatteryTestModel.MinVoltage != "0" && BatteryTestModel.MinVoltage != "--" && !string.IsNullOrEmpty(BatteryTestModel.MaxVoltage) && BatteryTestModel.MaxVoltage != "0" && BatteryTestModel.MaxVoltage != "--")
                        {
                            {
                                BatteryAnalyzerPostModel model = new BatteryAnalyzerPostModel()
                                {
                                    analyzer_type = "Starter Motor Test",
                                    pid_info = PidInfos,
                                    precondition = PreConditions,
                                    battery_analyzer = new List<BatteryAnalyzer>()
                            {
                                new BatteryAnalyzer()
                                {
                                    parameter = "Minimum Voltage",
                                    vehicle_value = BatteryTestModel.MinVoltage+"V",
                                    status= "Ok"
                                },
                                new BatteryAnalyzer()
                                {
                                    parameter = "Maximum Voltage",
                                    vehicle_value = BatteryTestModel.MaxVoltage+"V",
                                    status="Ok"
                                }
                            }
                                };
                                // Posts the result under App.SessionId, then saves the same model
                                // as JSON under "starterresultdata", replacing any earlier saved
                                // result.
                                ApiServices api = new ApiServices();
                                await api.SendBatteryAnalyzerData(model, App.SessionId);
                                var json = JsonConvert.SerializeObject(model);
                                Preferences.Set("starterresultdata", json);
                                await DependencyService.Get<IBleFunctions>().UnsubscribeListner();
                            }
                        }
                      
                        // Keeps the loading dialog up for six seconds after the upload before it
                        // closes.
                        await Task.Delay(6000);
                    }
                }

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationPage.SetHasBackButton((page), true);
                });
                UserDialogs.Instance.Alert("Failed to stop the test or send the result", "Alert!", "Ok");
            }
            finally
            {
                Interlocked.Exchange(ref testCommandBusy, 0);
            }
        }
        /// <summary>
        /// Subscribes to the device and then runs the sampling loop on a background thread, which
        /// does not keep the app process alive.
        /// </summary>
        private async void ReadData()
        {
            await DependencyService.Get<IBleFunctions>().SubscribeListner();
            Thread samplingThread = new Thread(new ThreadStart(async () =>
              {
                  await Task.Delay(200);
                  // The flag is checked once per pass, so a stop takes effect after the current
                  // read finishes.
                  while (IsVoltageWaveRunning)
                  {
                      try
                      {
                          IsReadingData = true;
                          await Task.Delay(200);
                          string OutputValue = await DependencyService.Get<IBleFunctions>().ReadData();
                          var json = JsonConvert.SerializeObject(OutputValue);

                          IsReadingData = false;
                          // Empty reads add no point and leave min/max untouched.
                          if (!string.IsNullOrEmpty(OutputValue))
                          {
                              // Truncates to whole seconds, so several samples can share a label.
                              // For example, readings at 1.4 s and 1.8 s are both labelled "1s".
                              PastSeconds = (int)stopwatch.Elapsed.TotalSeconds;

                              BatteryTestModel.Voltage = OutputValue;

                              // With no reading yet, the first voltage becomes the minimum. Later,
                              // for example, a minimum of 12.1 and a reading of 11.8 leave 11.8.
                              if (string.IsNullOrEmpty(BatteryTestModel.MinVoltage) || BatteryTestModel.MinVoltage == "0" || BatteryTestModel.MinVoltage == "--")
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

                              //max voltage
                              if (string.IsNullOrEmpty(BatteryTestModel.MaxVoltage) || BatteryTestModel.MaxVoltage == "0" || BatteryTestModel.MaxVoltage == "--")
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

                              // The reading is parsed with the invariant culture. A non-numeric
                              // value throws here, and the catch below handles it without adding
                              // the point.
                              _Voltage.Add(float.Parse(BatteryTestModel.Voltage, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                              _Seconds.Add(Convert.ToString(PastSeconds) + "s");

                              // Rebuilds the chart after every sample. With the 200 ms wait before
                              // each read and this 150 ms pause, samples arrive about every 350 ms
                              // plus the device's read time.
                              InitData();
                              await Task.Delay(150);

                          }
                      }
                      catch (Exception ex)
                      {
                          // On failure the listener is unsubscribed, but the loop keeps going as
                          // long as IsVoltageWaveRunning is true.
                          await DependencyService.Get<IBleFunctions>().UnsubscribeListner();
                          IsReadingData = false;
                      }
                  }
              }))
            {
                IsBackground = true
            };
            samplingThread.Start();
        }
        /// <summary>
        /// Builds one chart entry per stored voltage, labelled with the _Seconds entry at the same
        /// index, and replaces the whole chart. Width is 50 per point, so 20 samples give 1000.
        /// ProcessCompleted fires after the new chart is set. Any exception leaves the previous
        /// chart in place.
        /// </summary>
        public void InitData()
        {
            try
            {
                List<ChartEntry> entries = new List<ChartEntry>();
                var chartList = new List<Tuple<int, int>>();
                var count = 0;
                foreach (var data in _Voltage)
                {
                    ChartEntry chartEntry = new ChartEntry(data)
                    {
                        Color = SKColor.Parse("#09C"),
                        ValueLabelColor = SKColor.Parse("#fff"),
                        ValueLabel = Convert.ToString(data),
                        Label = _Seconds[count]
                    };
                    entries.Add(chartEntry);
                    count++;
                }
                LineChart = new LineChart()
                {
                    Margin = 10,
                    LineMode = LineMode.Straight,
                    IsAnimated = false,
                    Entries = entries,
                    LabelTextSize = 30,
                    LabelOrientation = Orientation.Horizontal,
                    PointMode = PointMode.Circle,
                };
                ChartWidth = entries.Count() * 50;
                ProcessCompleted?.Invoke(this, new EventArgs());
                // _Voltage always holds the seeded 0 once a capture has started, so Max has at
                // least one value to work with.
                GetYaxisValues(_Voltage.Max());
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Produces six labels at fifths of the maximum, top first. Example: a maximum of 12.5
        /// gives "12.5", "10", "7.5", "5", "2.5", "0". The "0.#" format keeps at most one decimal.
        /// </summary>
        private void GetYaxisValues(double maxValue)
        {
            try
            {
                YaxisList = new ObservableCollection<string>();
                for (int i = 5; i >= 0; i--)
                {
                    string y = (i * maxValue / 5).ToString("0.#");
                    YaxisList.Add(y);
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Converts each earlier result row into an upload entry. The value is joined with its
        /// unit, for example "12.6" and "V" give "12.6V". Status is "Ok" only when the row shows
        /// ic_true.png, and any other or unset image gives "Not Ok". A null or empty input yields
        /// an empty list, never null.
        /// </summary>
        private void GetPrecondPayload(ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList)
        {
            try
            {
                PreConditions = new List<BatteryAnalyzer>();
                if (PreConditionResultList != null && PreConditionResultList.Any())
                {
                    foreach (var preCondition in PreConditionResultList)
                    {
                        BatteryAnalyzer analyzer = new BatteryAnalyzer
                        {
                            parameter = preCondition.description,
                            vehicle_value = $"{preCondition.current_value}{preCondition.unit}",
                            status = preCondition.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        };
                        PreConditions.Add(analyzer);
                    }
                }
                PidInfos = new List<BatteryAnalyzer>();
                if (PidInfoList != null && PidInfoList.Any())
                {
                    foreach (var pid in PidInfoList)
                    {
                        BatteryAnalyzer analyzer = new BatteryAnalyzer
                        {
                            parameter = pid.description,
                            vehicle_value = $"{pid.current_value}{pid.unit}",
                            status = pid.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        };
                        PidInfos.Add(analyzer);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
