/*
 * Runs one step screen of a multi-step battery, alternator or starter analysis, picked by the step
 * at the given index in the precondition plan. The constructor uses the step's type to choose the
 * manual-info or precondition view. It then fills the matching list of PID rows and starts a loop
 * that polls the Bluetooth analyzer about every half second, writing readings, units and pass/fail
 * images into those rows. The loop runs until IsReadContinue is cleared, and the Ok, Continue and
 * report commands each clear it first. Continue then opens the page for the next step or the
 * test's final page, and the report command builds a history model from results stored in
 * preferences and renders it as a PDF.
 */
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.PdfReport;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    /// <summary>
    /// View model behind the step pages. The page handed to the base constructor is the one the
    /// commands push from, pop and remove from the navigation stack.
    /// </summary>
    public class PreconditionViewModel : BaseViewModel
    {
        #region Deceleration

        /// <summary>
        /// Target name used when the flow ends under a symptom name other than the three known
        /// tests, through GoToLastPage. For Alternator and Starter tests it is also handed to the
        /// next PID page.
        /// </summary>
        private string nextPageName;
        /// <summary>
        /// Step plan for the whole test. battery_test_step is indexed by currProcIndex, and
        /// symptom_name selects both the navigation branch and the report layout.
        /// </summary>
        private BAPreCondResult Precondition;
        /// <summary>
        /// Shared stop flag for whichever polling loop the constructor started. The loop checks it
        /// only at the top of each pass, so after it is cleared the loop can still finish one
        /// Bluetooth read and one 500 ms wait before it exits.
        /// </summary>
        public bool IsReadContinue = false;
        /// <summary>
        /// Latest analyzer response, overwritten on every poll, including failed ones, so it can
        /// hold a non-success message. Continue passes it to BatteryTestPage for a Battery Test
        /// "Result" step, and GoToLastPage passes it for "Battery Test".
        /// </summary>
        private BatteryTest BatteryTestResp;
        /// <summary>
        /// Position of this screen's step in battery_test_step. The next step is at currProcIndex +
        /// 1, and checklastPage compares this value with the last index.
        /// </summary>
        private int currProcIndex = 0;
        /// <summary>
        /// Plain auto-property that raises no change notification. GenerateReportCommand adds a
        /// "Test Status" row for a Battery Test only when this text is non-empty.
        /// </summary>
        public string BatteryStatusText { get; set; }
        /// <summary>
        /// Public backing property. Assigning it directly skips the notification that HeaderText
        /// raises, so bound labels would not refresh.
        /// </summary>
        public string _HeaderText { get; set; }
        public string HeaderText
        {
            get
            {
                return _HeaderText;
            }
            set
            {
                _HeaderText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }

        /// <summary>
        /// Backing for manualinfoview, set to true by the constructor when the step type is "Manual
        /// Info". Assigning this one directly raises no notification.
        /// </summary>
        public bool _manualinfoview { get; set; }
        public bool manualinfoview
        {
            get
            {
                return _manualinfoview;
            }
            set
            {
                _manualinfoview = value;
                OnPropertyChanged(nameof(manualinfoview));
            }
        }

        /// <summary>
        /// Backing for preconditionview, set to true for a "Precondition" step. Steps of any other
        /// type leave both view flags false and start no polling.
        /// </summary>
        public bool _preconditionview { get; set; }
        public bool preconditionview
        {
            get
            {
                return _preconditionview;
            }
            set
            {
                _preconditionview = value;
                OnPropertyChanged(nameof(preconditionview));
            }
        }
        /// <summary>
        /// Read by GenerateReportCommand, which marks the battery status row "Ok" when this path
        /// contains "right". Contains is called on it, so it must be non-null whenever
        /// BatteryStatusText is non-empty, or the report falls into its failure alert.
        /// </summary>
        public string BatteryStatusImage
        {
            get;
            set;
        }

        private ObservableCollection<StepPid> PreConditionResultList;
        private ObservableCollection<StepPid> PidInfoList;
        /// <summary>
        /// Job card session, handed unchanged to every page this view model opens and to PdfReport.
        /// </summary>
        private JobCardSession jobcard;

        /// <summary>
        /// Step object shown by the manual-info view. It stays null for steps of other types.
        /// </summary>
        private BatteryTestStep mManualInfo;

        private AlternatorTest _AlternatorTestModel;
        private BatteryTest _BatteryTestModel;
        /// <summary>
        /// Backing for lastpriority. It stays false unless checklastPage finds that this step is
        /// the last one.
        /// </summary>
        private bool _lastpriority;

        /// <summary>
        /// Rows of a "Precondition" step, updated in place by ReadParameterValues. The same
        /// collection goes to PID pages and to GoToLastPage's pages, so for a "Manual Info" step
        /// those receive null.
        /// </summary>
        private ObservableCollection<StepPid> mPreConditionList;
        /// <summary>
        /// Rows of a "Manual Info" step, updated by ReadManualParameterValues.
        /// </summary>
        private ObservableCollection<StepPid> mmanualinfopidList;
        private bool mBtnContinueEnable;
        #endregion
        #region Constructor
        /// <summary>
        /// The step at currProcessIndex is indexed before anything else, so the index must lie
        /// within battery_test_step. The header comes from that step's name, and the dashes are
        /// placeholders shown until real values arrive.
        /// </summary>
        public PreconditionViewModel(Page page, JobCardSession jobCardSession, string nextPageName, BAPreCondResult Precondition, int currProcessIndex) : base(page)
        {
            this.nextPageName = nextPageName;
            this.Precondition = Precondition;
            currProcIndex = currProcessIndex;
            AlternatorTestModel = new AlternatorTest();
            AlternatorTestModel.UnLoadedVoltage = "--";
            AlternatorTestModel.LoadedVoltage = "--";
            AlternatorTestModel.RippelVoltage = "-";
            BatteryTestModel = new BatteryTest();
            BatteryTestModel.MinVolt = "--";
            BatteryTestModel.MaxVolt = "--";
            HeaderText = Precondition.battery_test_step[currProcIndex].step_name;
            jobcard = jobCardSession;
            // Step type is compared exactly. It decides which view flag is raised and which list
            // is copied and polled; the two branches apply the same polling rules to different
            // lists.
            if (Precondition.battery_test_step[currProcIndex].step_type == "Manual Info")
            {
                manualinfoview = true;
                ManualInfo = Precondition.battery_test_step[currProcIndex];
                // Polling starts only when the step has at least one PID. The loop methods are
                // async void, so the constructor returns at their first await while polling
                // continues in the background.
                if (ManualInfo != null && ManualInfo.step_pid != null && ManualInfo.step_pid.Any())
                {
                    manualinfopidList = new ObservableCollection<StepPid>(ManualInfo.step_pid);
                    ReadManualParameterValues();
                }
            }
            else if (Precondition.battery_test_step[currProcIndex].step_type == "Precondition")
            {
                preconditionview = true;
                BatteryTestStep batteryTestStep = Precondition.battery_test_step[currProcIndex];
                if (batteryTestStep != null && batteryTestStep.step_pid != null && batteryTestStep.step_pid.Any())
                {
                    PreConditionList = new ObservableCollection<StepPid>(batteryTestStep.step_pid);
                    ReadParameterValues();
                }
            }
            // Runs once per instance after polling has started, so lastpriority reflects only the
            // position fixed at construction.
            checklastPage();           
        }

        /// <summary>
        /// Sets lastpriority when this step is the last entry of battery_test_step and the symptom
        /// is Battery, Alternator or Starter Test. Example: with 4 steps, index 3 sets it and index
        /// 2 leaves it false. Any other symptom name leaves it false even on the last step.
        /// </summary>
        private void checklastPage()
        {
            int size = Precondition.battery_test_step.Count;
            if (Precondition.symptom_name == "Battery Test" && currProcIndex == (Precondition.battery_test_step.Count - 1))
            {
                lastpriority = true;
            }
            else if (Precondition.symptom_name == "Alternator Test" && currProcIndex == (Precondition.battery_test_step.Count - 1))
            {
                lastpriority = true;
            }
            else if (Precondition.symptom_name == "Starter Test" && currProcIndex == (Precondition.battery_test_step.Count - 1))
            {
                lastpriority = true;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Set once by the constructor for manual steps. The notification lets the view bind to the
        /// step's fields.
        /// </summary>
        public BatteryTestStep ManualInfo
        {
            get
            {
                return mManualInfo;
            }
            set
            {
                mManualInfo = value;
                OnPropertyChanged(nameof(ManualInfo));
            }
        }
        /// <summary>
        /// Starts as the constructor's placeholder instance with dashed voltages. The alternator
        /// report reads its AlternatorStatusTxt to decide whether to add a status row.
        /// </summary>
        public AlternatorTest AlternatorTestModel
        {
            get
            {
                return _AlternatorTestModel;
            }
            set
            {
                _AlternatorTestModel = value;
                OnPropertyChanged(nameof(AlternatorTestModel));
            }
        }

        /// <summary>
        /// Starts with "--" for MinVolt and MaxVolt until something replaces the instance.
        /// </summary>
        public BatteryTest BatteryTestModel
        {
            get
            {
                return _BatteryTestModel;
            }
            set
            {
                _BatteryTestModel = value;
                OnPropertyChanged(nameof(BatteryTestModel));
            }
        }
        /// <summary>
        /// Only checklastPage sets this here. The change notification lets a binding react to the
        /// last-step state.
        /// </summary>
        public bool lastpriority
        {
            get
            {
                return _lastpriority;
            }
            set
            {
                _lastpriority = value;
                OnPropertyChanged(nameof(lastpriority));
            }
        }

        /// <summary>
        /// Replacing the collection notifies the view. The polling loop does not replace it; it
        /// edits the StepPid items inside it.
        /// </summary>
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
        public ObservableCollection<StepPid> manualinfopidList
        {
            get
            {
                return mmanualinfopidList;
            }
            set
            {
                mmanualinfopidList = value;
                OnPropertyChanged(nameof(manualinfopidList));
            }
        }
        public bool BtnContinueEnable
        {
            get
            {
                return mBtnContinueEnable;
            }
            set
            {
                mBtnContinueEnable = value;
                OnPropertyChanged(nameof(BtnContinueEnable));
            }
        }
        #endregion

        #region Command

        /// <summary>
        /// Stops the polling loop, then pops this page. A failure during the pop is swallowed, but
        /// the flag has already been cleared. Each read of the property creates a new Command.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        IsReadContinue = false;
                        await page.Navigation.PopAsync();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
        /// <summary>
        /// Replaces this page with the page for the next step's type and keeps the symptom_name and
        /// next index. When no step is left, it pushes the final result page for the test (through
        /// GoToLastPage for Wave From Vehicle) without removing this page. Step types that are not listed cause no navigation. The loading
        /// dialog covers a short delay so the read loop can notice IsReadContinue being cleared.
        /// </summary>
        public ICommand ContinueCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Any exception from building a page or navigating is swallowed silently,
                    // after polling has already been stopped, so the user stays on a frozen step.
                    try
                    {
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true))
                        {
                            IsReadContinue = false;
                            await Task.Delay(500);
                            // More steps remain when Count exceeds currProcIndex + 1. Example:
                            // with 3 steps, index 1 gives 3 > 2, so step 2's type picks the page.
                            // At index 2, 3 > 3 fails and the final-page branch runs.
                            if (Precondition.battery_test_step.Count > currProcIndex + 1)
                            {
                                if (Precondition.symptom_name == "Battery Test")
                                {
                                    // For a Battery Test, the "Result" page receives the latest
                                    // BatteryTestResp. Its "PID" page receives null in place of
                                    // the next-page name, the plan object and the row list, unlike
                                    // the other two tests.
                                    switch (Precondition.battery_test_step[currProcIndex + 1].step_type)
                                    {
                                        case "Manual Info":
                                            await page.Navigation.PushAsync(new ManualInfo(jobcard, Precondition.symptom_name, Precondition, currProcIndex + 1));
                                            // Removing this page after the push completes replaces
                                            // it in the stack, so going back from the new page
                                            // skips this step.
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "Precondition":
                                            await page.Navigation.PushAsync(new PreconditionPage(jobcard, Precondition.symptom_name, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "Result":
                                            await page.Navigation.PushAsync(new BatteryTestPage(jobcard, BatteryTestResp, null, null, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "PID":
                                            await page.Navigation.PushAsync(new PidInfoPage(jobcard, null, null, null, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        // An unlisted step type pushes nothing. The user stays
                                        // here with polling already stopped, and Continue can be
                                        // pressed again.
                                        default:
                                            break;
                                    }
                                }
                                else if (Precondition.symptom_name == "Alternator Test")
                                {
                                    // For an Alternator Test, the "Result" page gets no reading.
                                    // Its "PID" page gets nextPageName, the plan and this step's
                                    // PreConditionList.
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
                                            await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null, null, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        case "PID":
                                            await page.Navigation.PushAsync(new PidInfoPage(jobcard, nextPageName, Precondition, PreConditionList, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else if (Precondition.symptom_name == "Starter Test")
                                {
                                    // Same routing as the Alternator branch, except that a
                                    // "Result" step opens StarterMotorTestPage.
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
                                            await page.Navigation.PushAsync(new PidInfoPage(jobcard, nextPageName, Precondition, PreConditionList, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // In this branch the final pages receive currProcIndex + 1, which
                                // equals the step count, and this page is left in the stack
                                // beneath them. Symptom names other than the three tests are sent
                                // through GoToLastPage, which uses nextPageName instead.
                                if (Precondition.symptom_name == "Battery Test")
                                {
                                    await page.Navigation.PushAsync(new BatteryTestPage(jobcard, null, null, null, Precondition, currProcIndex + 1));
                                }
                                else if (Precondition.symptom_name == "Alternator Test")
                                {
                                    await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null, null, Precondition, currProcIndex + 1));
                                }
                                else if (Precondition.symptom_name == "Starter Test")
                                {
                                    await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, null, null, Precondition, currProcIndex + 1));
                                }
                                else
                                {
                                    await GoToLastPage();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Stops polling first, then builds a HistoryModel for the current symptom from JSON stored
        /// in preferences under a symptom-specific key, and renders it with PdfReport. Any symptom
        /// other than the three only stops polling. Polling is not restarted afterwards, so the
        /// rows stop updating after a report.
        /// </summary>
        public ICommand GenerateReportCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsReadContinue = false;
                    if (Precondition.symptom_name == "Alternator Test")
                    {
                        try
                        {
                            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
                            {
                                await Task.Delay(100);

                                // When the key is missing, the empty default deserializes to null.
                                // Reading its fields then throws, and the catch shows the failure
                                // alert.
                                AlternatorTest getalternaterresultdata = JsonConvert.DeserializeObject<AlternatorTest>(Preferences.Get("alternaterresultdata", ""));
                                // Each measured row is fixed as "Ok"; only the optional "Test
                                // Status" row carries a judgement. Units are appended as text, so
                                // a stored "13.9" appears as "13.9V".
                                var root = new HistoryModel()
                                {
                                    analyzer_type = "Alternator Test",
                                    created = DateTime.Now,
                                    battery_analyzer = new List<HistoryDetailModel>()
                                        {
                                            new HistoryDetailModel(){parameter ="Loaded Voltage", vehicle_value = getalternaterresultdata.LoadedVoltage + "V",status="Ok" },
                                            new HistoryDetailModel(){parameter ="Unloaded Voltage", vehicle_value = getalternaterresultdata.UnLoadedVoltage + "V",status="Ok" },
                                            new HistoryDetailModel(){parameter ="Ripple Voltage", vehicle_value = getalternaterresultdata.RippelVoltage + "mV",status="Ok" },
                                        }
                                };
                                // The status row is "Ok" only when the status text contains
                                // "Normal", compared case-sensitively; any other non-empty text
                                // gives "Not Ok".
                                if (!string.IsNullOrEmpty(AlternatorTestModel.AlternatorStatusTxt))
                                {
                                    root.battery_analyzer.Add(new HistoryDetailModel
                                    {
                                        parameter = "Test Status",
                                        vehicle_value = AlternatorTestModel.AlternatorStatusTxt,
                                        status = AlternatorTestModel.AlternatorStatusTxt.Contains("Normal") ? "Ok" : "Not Ok"
                                    });
                                }

                                // CreateReport is awaited inside the loading dialog's using block,
                                // so the dialog stays until the report finishes or throws.
                                var pdfReport = new PdfReport.PdfReport(root, jobcard, PreConditionResultList, PidInfoList);
                                await pdfReport.CreateReport();
                            }
                        }
                        catch (Exception)
                        {
                            await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                        }
                    }
                    else if (Precondition.symptom_name == "Battery Test")
                    {
                        try
                        {
                            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
                            {
                                await Task.Delay(100);

                                // Battery rows use the same fixed "Ok" status. CCA is shown as
                                // stored with no unit, while the others get V, mOhm or %.
                                BatteryTest GetbatteryDTC = JsonConvert.DeserializeObject<BatteryTest>(Preferences.Get("batteryresultdata", ""));
                                var root = new HistoryModel()
                                {
                                    analyzer_type = "Battery Test",
                                    created = DateTime.Now,
                                    battery_analyzer = new List<HistoryDetailModel>()
                                        {
                                            new HistoryDetailModel(){parameter ="Voltage", vehicle_value = GetbatteryDTC.Voltage + "V",status="Ok" },
                                            new HistoryDetailModel(){parameter ="CCA", vehicle_value = GetbatteryDTC.CCA,status="Ok" },
                                            new HistoryDetailModel(){parameter ="Internal Resistance", vehicle_value = GetbatteryDTC.InrRes + "mOhm",status="Ok" },
                                            new HistoryDetailModel(){parameter ="SOC", vehicle_value =  GetbatteryDTC.SOC + "%"   ,status="Ok" },
                                            new HistoryDetailModel(){parameter ="SOH", vehicle_value =  GetbatteryDTC.SOH + "%"   ,status="Ok" },
                                        }
                                };

                                // The status row's wording comes from BatteryStatusText, but its
                                // Ok or Not Ok comes from the image path.
                                if (!string.IsNullOrEmpty(BatteryStatusText))
                                {
                                    root.battery_analyzer.Add(new HistoryDetailModel
                                    {
                                        parameter = "Test Status",
                                        vehicle_value = BatteryStatusText,
                                        status = BatteryStatusImage.Contains("right") ? "Ok" : "Not Ok"
                                    });
                                }
                                var pdfReport = new PdfReport.PdfReport(root, jobcard, PreConditionResultList, PidInfoList);
                                await pdfReport.CreateReport();
                            }
                        }
                        catch (Exception)
                        {
                            await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                        }
                    }
                    else if (Precondition.symptom_name == "Starter Test")
                    {
                        try
                        {
                            using (UserDialogs.Instance.Loading("Loading...", null, null, true))
                            {
                                await Task.Delay(100);

                                // The starter result is stored as a post model. Entry 0 is read as
                                // the minimum and entry 1 as the maximum, so fewer than two
                                // entries throws into the alert path.
                                BatteryAnalyzerPostModel GetstartermotrtestDTC = JsonConvert.DeserializeObject<BatteryAnalyzerPostModel>(Preferences.Get("starterresultdata", ""));
                                var root = new HistoryModel()
                                {
                                    analyzer_type = "Starter Motor Test",
                                    created = DateTime.Now,
                                    battery_analyzer = new List<HistoryDetailModel>()
                                        {
                                            new HistoryDetailModel(){parameter ="Minimum Voltage", vehicle_value = GetstartermotrtestDTC.battery_analyzer[0].vehicle_value + "V",status="Ok" },
                                            new HistoryDetailModel(){parameter ="Maximum Voltage", vehicle_value = GetstartermotrtestDTC.battery_analyzer[1].vehicle_value + "V",status="Ok" },
                                        }
                                };
                                var pdfReport = new PdfReport.PdfReport(root, jobcard, PreConditionResultList, PidInfoList);
                                await pdfReport.CreateReport();
                            }
                        }
                        catch (Exception)
                        {
                            await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                        }
                    }
                });
            }
        }

        #endregion

        #region Functions    

        /// <summary>
        /// Polls the analyzer for a "Precondition" step and writes into PreConditionList. Each pass
        /// awaits IBleFunctions.BatteryTest through the dependency service, then updates every row
        /// by its PID parameter name. Any exception, including one from the Bluetooth call, ends
        /// the loop silently and leaves the last values on screen. Nothing awaits this method.
        /// </summary>
        private async void ReadParameterValues()
        {
            try
            {
                IsReadContinue = true;
                while (IsReadContinue)
                {
                    BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    // Only the exact message "Success" counts as a valid reading. Anything else
                    // marks every row as failed in the else branch.
                    if (BatteryTestResp.message == "Success")
                    {
                        PreConditionList.ForEach(x =>
                        {
                            // Plain readings overwrite the row on each pass. Names are matched
                            // exactly, and a row whose pid_code is null matches none of the
                            // branches and keeps its value.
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
                                // CCA sets no unit, so whatever unit the row already has is kept.
                                x.current_value = BatteryTestResp.CCA;
                            }
                            else if (x.pid_code?.parameter_name == "Maximum Voltage")
                            {
                                // The first reading seeds the running maximum; an empty value
                                // means no reading has been stored yet for this row, and "ERR"
                                // from a failed read is replaced by the next reading.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    // Maximum Voltage keeps the highest reading seen, compared
                                    // as decimal numbers such as "12.6".
                                    if (double.TryParse(x.current_value, out double comparedValue))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, out double BatteryCurrentValue))
                                        {
                                            if (comparedValue < BatteryCurrentValue)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }
                                x.unit = "V";
                            }
                            else if (x.pid_code?.parameter_name == "Minimum Voltage")
                            {
                                // The first usable reading, or the first one after an "ERR" pass,
                                // seeds the running minimum.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    // Minimum Voltage keeps the lowest reading seen, for example a
                                    // stored "12" followed by a reading of "11" gives "11", with
                                    // the same decimal comparison.
                                    if (double.TryParse(x.current_value, out double comparedValue))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, out double BatteryCurrentValue))
                                        {
                                            if (comparedValue > BatteryCurrentValue)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }
                                x.unit = "V";
                            }

                            // The range check runs for every row, not only voltage rows, and both
                            // bounds are inclusive. Example: with min 11.5 and max 13, "12.6"
                            // gives ic_true and "13.1" gives ic_false. A value that does not parse
                            // keeps its previous image, and parsing follows the current culture's
                            // number format.
                            if (double.TryParse(x.current_value, out double result))
                            {
                                if (result >= x.min && result <= x.max)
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
                        // A failed read marks every row "ERR" with a false image and no unit.
                        // Because "ERR" does not parse, the next successful pass restarts Maximum
                        // and Minimum Voltage from that reading and drops the earlier extremes.
                        PreConditionList.ForEach(x =>
                        {
                            x.statusImage = "ic_false.png";
                            x.current_value = "ERR";
                            x.unit = string.Empty;
                        });
                    }
                    // The wait comes at the end of the pass, so the first read happens at once. A
                    // cleared flag is noticed at most one wait after the current read ends.
                    await Task.Delay(500);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same polling and row rules as ReadParameterValues, applied to manualinfopidList for
        /// "Manual Info" steps. Both loops share IsReadContinue and BatteryTestResp, and the
        /// constructor starts only one of them per instance.
        /// </summary>
        private async void ReadManualParameterValues()
        {
            try
            {
                IsReadContinue = true;
                while (IsReadContinue)
                {
                    BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    // A non-"Success" message skips all row updates here and marks every manual
                    // row as failed instead.
                    if (BatteryTestResp.message == "Success")
                    {
                        manualinfopidList.ForEach(x =>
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
                                x.current_value = BatteryTestResp.CCA;
                            }
                            else if (x.pid_code?.parameter_name == "Maximum Voltage")
                            {
                                // Running maximum: the first reading, or the first after an "ERR"
                                // pass, seeds it. With "12.4" stored, a reading of "12.7" replaces
                                // it and "12.1" does not.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    if (double.TryParse(x.current_value, out double comparedValue))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, out double BatteryCurrentValue))
                                        {
                                            if (comparedValue < BatteryCurrentValue)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }
                                x.unit = "V";
                            }
                            else if (x.pid_code?.parameter_name == "Minimum Voltage")
                            {
                                // Running minimum, seeded the same way. With "12.4" stored, "12.1"
                                // replaces it and "12.7" does not.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    if (double.TryParse(x.current_value, out double comparedValue))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, out double BatteryCurrentValue))
                                        {
                                            if (comparedValue > BatteryCurrentValue)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }
                                x.unit = "V";
                            }

                            // Inclusive min and max check, as in the precondition loop. Rows whose
                            // value does not parse, such as "ERR", keep the image set on the
                            // failure pass.
                            if (double.TryParse(x.current_value, out double result))
                            {
                                if (result >= x.min && result <= x.max)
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
                        // A failed read clears the units and writes "ERR", which also resets both
                        // running voltage extremes on the next success.
                        manualinfopidList.ForEach(x =>
                        {
                            x.statusImage = "ic_false.png";
                            x.current_value = "ERR";
                            x.unit = string.Empty;
                        });
                    }
                    // End-of-pass wait of 500 ms. This gives the roughly half-second polling
                    // rhythm that ContinueCommand's own 500 ms delay is sized against.
                    await Task.Delay(500);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reached from ContinueCommand only after the last step, when the symptom name is none of
        /// the three tests. It picks the page by nextPageName instead. Unlike the direct final
        /// pages, it passes currProcIndex itself (the last step's index) and this step's
        /// PreConditionList. A name matching none of the cases pushes nothing, leaving the user
        /// here with polling stopped.
        /// </summary>
        private async Task GoToLastPage()
        {
            switch (nextPageName)
            {
                case "Wave From Vehicle":
                    // This page receives only the job card and the rows, not the plan or the step
                    // index.
                    await page.Navigation.PushAsync(new WaveFromVehicleValuePage(jobcard, PreConditionList, null));
                    break;
                case "Starter Motor Test":
                    await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, PreConditionList, null, Precondition, currProcIndex));
                    break;
                case "Alternator Test":
                    await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, PreConditionList, null, Precondition, currProcIndex));
                    break;
                case "Battery Test":
                    // The Battery Test page also receives the latest analyzer response, which can
                    // be a non-success reply if the last poll failed.
                    await page.Navigation.PushAsync(new BatteryTestPage(jobcard, BatteryTestResp, PreConditionList, null, Precondition, currProcIndex));
                    break;
            }
        }
        #endregion Functions
    }
}
