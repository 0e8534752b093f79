/*
 * Runs one step of a multi-step battery, alternator or starter test described by a
 * BAPreCondResult. The constructor reads the step at currProcIndex for the header and the alert
 * text, and copies the PIDs of the first "Precondition" step into PreConditionList.
 * ReadParameterValues polls the BLE service every 500 ms while IsReadContinue stays true. On each
 * pass it writes readings into the PreConditionList entries by parameter name and checks each
 * value against its range. ContinueCommand clears IsReadContinue and replaces this page with the
 * page for the next step type; GenerateReportCommand builds a history record from BatteryTestModel
 * and gives it to PdfReport.
 */
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View;
using BeldaRen.ViewModels;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using Acr.UserDialogs;
using BeldaRen.PdfReport;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class BatteryTestViewModel : BaseViewModel
    {
        ObservableCollection<StepPid> PreConditionResultList;
        ObservableCollection<StepPid> PidInfoList;

        public string BatteryStatusText { get; set; }
        public string BatteryStatusImage { get; set; }

        string nextPageName;

        public string _HeaderText { get; set; }
        public string HeaderText
        {
            get { return _HeaderText; }
            set { _HeaderText = value; OnPropertyChanged("HeaderText"); }
        }
        /// <summary>
        /// Loop flag for ReadParameterValues: the loop checks it once per pass, so setting it false
        /// (as ContinueCommand does) ends polling after the current pass.
        /// </summary>
        public bool IsReadContinue;
       
        /// <summary>
        /// Latest BLE reading, replaced on every poll; ContinueCommand passes it to the next
        /// BatteryTestPage when the next step type is "Result".
        /// </summary>
        BatteryTest BatteryTestResp;
        
        BAPreCondResult Precondition;
        /// <summary>
        /// Zero-based index into Precondition.battery_test_step of the step this page shows; every
        /// navigation goes to currProcIndex + 1.
        /// </summary>
        int currProcIndex;
        JobCardSession jobcard;


        private bool _lastpage;
        public bool lastpage
        {
            get { return _lastpage; }
            set
            {
                _lastpage = value;
                OnPropertyChanged("lastpage");
            }
        }
        ObservableCollection<StepPid> mPreConditionList;
        public ObservableCollection<StepPid> PreConditionList
        {
            get { return mPreConditionList; }
            set
            {
                mPreConditionList = value;
                OnPropertyChanged("PreConditionList");
            }
        }

        public string _resultalerttext { get; set; }
        public string resultalerttext
        {
            get { return _resultalerttext; }
            set { _resultalerttext = value; OnPropertyChanged("resultalerttext"); }
        }

        public BatteryTestViewModel(Page page, JobCardSession jobCardSession, ObservableCollection<StepPid> PreConditionResultList, 
            ObservableCollection<StepPid> PidInfoList, BAPreCondResult preconds, int currProcessIndex) : base(page)
        {
            this.PreConditionResultList = PreConditionResultList;
            this.PidInfoList = PidInfoList;
            currProcIndex = currProcessIndex;
            Precondition = preconds;
            jobcard = jobCardSession;
            // Indexing battery_test_step with currProcessIndex throws if the index is outside the
            // list, before any alert is shown.
            HeaderText = Precondition.battery_test_step[currProcIndex].step_name;

            resultalerttext = Precondition.battery_test_step[currProcIndex].description;
            // The returned Task is not awaited, so the constructor carries on while the alert is
            // open.
            Application.Current.MainPage.DisplayAlert("Alert!", resultalerttext, "Ok");
            // The PIDs always come from the first step whose step_type is "Precondition",
            // whichever step currProcIndex points at; if there is no such step or it has no PIDs,
            // PreConditionList stays null.
            var pidsList = Precondition.battery_test_step.FirstOrDefault(x => x.step_type == "Precondition");
            if (pidsList != null && pidsList.step_pid != null && pidsList.step_pid.Any())
            { PreConditionList = new ObservableCollection<StepPid>(pidsList.step_pid); }

            checklastPage();
        }
        void checklastPage()
        {
            // lastpriority becomes true only on the last step of battery_test_step, and only for
            // one of the three symptom names checked; otherwise it keeps its default false.
            // Example: with 4 steps, "Alternator Test" at index 3 gives true and index 2 leaves it
            // false.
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

        BatteryTest _BatteryTestModel;
        public BatteryTest BatteryTestModel
        {
            get { return _BatteryTestModel; }
            set { _BatteryTestModel = value; OnPropertyChanged("BatteryTestModel"); }
        }

        private bool _lastpriority;
        public bool lastpriority
        {
            get { return _lastpriority; }
            set
            {
                _lastpriority = value;
                OnPropertyChanged("lastpriority");
            }
        }

        bool mIsBtnVisible;
        public bool IsBtnVisible
        {
            get { return mIsBtnVisible; }
            set
            {
                mIsBtnVisible = value;
                OnPropertyChanged("IsBtnVisible");
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command; any error from popping the page is
        /// swallowed.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await page.Navigation.PopAsync();
                    }
                    catch (Exception p)
                    {
                    }
                });
            }
        }

        public ICommand GenerateReportCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Disposing the loading handle at the end of the using block closes the
                        // overlay, also when an exception leaves the block.
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                        {
                            // Yields for 100 ms before the work starts, so the loading overlay can
                            // appear.
                            await Task.Delay(100);
                            // Every row is given status "Ok" whatever its value, and each value is
                            // the BatteryTestModel text plus a unit suffix (CCA has none); a null
                            // BatteryTestModel throws here and ends in the alert below.
                            HistoryModel history = new HistoryModel
                            {
                                analyzer_type = "Battery Test",
                                created = DateTime.Now,
                                battery_analyzer = new List<HistoryDetailModel>
                                {
                                    new HistoryDetailModel
                                    {
                                        parameter = "Voltage", vehicle_value = BatteryTestModel.Voltage + "V", status = "Ok"
                                    },
                                    new HistoryDetailModel
                                    {
                                        parameter = "CCA", vehicle_value = BatteryTestModel.CCA, status = "Ok"
                                    },
                                    new HistoryDetailModel
                                    {
                                        parameter = "Internal Resistance", vehicle_value = BatteryTestModel.InrRes + "mOhm", status = "Ok"
                                    },
                                    new HistoryDetailModel
                                    {
                                        parameter = "SOC", vehicle_value = BatteryTestModel.SOC + "%", status = "Ok"
                                    },
                                    new HistoryDetailModel
                                    {
                                        parameter = "SOH", vehicle_value = BatteryTestModel.SOH + "%", status = "Ok"
                                    }
                                }
                            };
                            // The Test Status row is added only when BatteryStatusText has text;
                            // its status is "Ok" when BatteryStatusImage contains "right" and "Not
                            // Ok" for any other image name.
                            if (!string.IsNullOrEmpty(BatteryStatusText))
                            {
                                history.battery_analyzer.Add(new HistoryDetailModel
                                {
                                    parameter = "Test Status", vehicle_value = BatteryStatusText, status = BatteryStatusImage.Contains("right") ? "Ok" : "Not Ok"
                                });
                            }
                            // The precondition and PID lists are passed as null, so the report
                            // gets only the battery_analyzer rows built above.
                            PdfReport.PdfReport pdfReport = new PdfReport.PdfReport(history, jobcard, null, null);
                            await pdfReport.CreateReport();
                        }
                    }
                    catch (Exception p)
                    {
                        await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                    }
                });
            }
        }

        public ICommand ContinueCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                        {
                            // Clearing the flag first stops ReadParameterValues from polling while
                            // this page is being left.
                            IsReadContinue = false;
                            await Task.Delay(100);
                            // A next step exists when Count > currProcIndex + 1; for example, with
                            // 3 steps and currProcIndex 1, step 2 is opened.
                            if (Precondition.battery_test_step.Count > currProcIndex + 1)
                            {
                                // Navigation happens only for the "Battery Test" symptom; other
                                // symptom names, and step types not listed below, leave the user
                                // on this page.
                                if (Precondition.symptom_name == "Battery Test")
                                {
                                    switch (Precondition.battery_test_step[currProcIndex + 1].step_type)
                                    {
                                        case "Precondition":
                                            await page.Navigation.PushAsync(new PreconditionPage(jobcard, Precondition.symptom_name, Precondition, currProcIndex + 1));
                                            // Pushing before removing this page means the back
                                            // action from the new page skips this step, so only
                                            // one step page stays on the stack.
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
                                        case "Manual Info":
                                            await page.Navigation.PushAsync(new ManualInfo(jobcard, Precondition.symptom_name, Precondition, currProcIndex + 1));
                                            page.Navigation.RemovePage(page);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                if (Precondition.symptom_name == "Battery Test")
                                {
                                    // When no step follows, a BatteryTestPage is pushed with no
                                    // reading data, and this page stays on the stack, unlike the
                                    // pushes above.
                                    await page.Navigation.PushAsync(new BatteryTestPage(jobcard, null, null, null, Precondition, currProcIndex + 1));
                                }
                            }
                        }
                    }
                    catch (Exception r)
                    {
                        await UserDialogs.Instance.AlertAsync("Failed to continue to the next step", "Alert!");
                    }
                });
            }
        }

        /// <summary>
        /// async void: callers cannot await it or see its exceptions, and any failure, including
        /// PreConditionList being null, ends polling and shows an alert.
        /// </summary>
        async void ReadParameterValues()
        {
            try
            {
                IsReadContinue = true;
                while (IsReadContinue)
                {
                    // Each pass awaits one BatteryTest read from the platform BLE service; only
                    // the exact message "Success" counts as a good reading.
                    BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    if (BatteryTestResp.message == "Success")
                    {
                        // Entries are matched by pid_code.parameter_name; an entry with a null
                        // pid_code or an unknown name keeps its value, and CCA sets a value but
                        // leaves the unit unchanged.
                        PreConditionList.ForEach(x =>
                        {
                            double reading;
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
                                // Maximum Voltage keeps the highest reading seen; an empty value,
                                // or "ERR" left by a failed read, takes the next reading as its
                                // starting point. Readings are compared as decimal numbers.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    double storedVoltage, newVoltage;
                                    if (double.TryParse(x.current_value, out storedVoltage) && double.TryParse(BatteryTestResp.Voltage, out newVoltage))
                                    {
                                        if (storedVoltage < newVoltage)
                                            x.current_value = BatteryTestResp.Voltage;
                                    }
                                }
                                x.unit = "V";
                            }
                            else if (x.pid_code?.parameter_name == "Minimum Voltage")
                            {
                                // Minimum Voltage mirrors the maximum logic, keeping the lowest
                                // reading, with the same decimal comparison.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    double storedVoltage, newVoltage;
                                    if (double.TryParse(x.current_value, out storedVoltage) && double.TryParse(BatteryTestResp.Voltage, out newVoltage))
                                    {
                                        if (storedVoltage > newVoltage)
                                            x.current_value = BatteryTestResp.Voltage;
                                    }
                                }
                                x.unit = "V";
                            }
                            // The range check runs for every entry whose value parses, matched
                            // above or not, and both bounds count as in range. Example: with min
                            // 12 and max 13, "12.6" gets ic_true.png and "11.9" gets ic_false.png.
                            // An entry whose value does not parse keeps its previous image.
                            if (double.TryParse(x.current_value, out reading))
                            {
                                x.statusImage = reading >= x.min && reading <= x.max ? "ic_true.png" : "ic_false.png";
                            }
                        });

                    }
                    else
                    {
                        // Any message other than "Success" marks every entry as failed, with "ERR"
                        // as the value and an empty unit.
                        PreConditionList.ForEach(x =>
                        {
                            x.statusImage = "ic_false.png";
                            x.current_value = "ERR";
                            x.unit = string.Empty;
                        });
                    }
                    // Waits 500 ms between reads, so readings refresh about twice a second plus
                    // the time the BLE call takes.
                    await Task.Delay(500);
                }
            }
            catch (Exception t)
            {
                // An exception ends polling; the alert is awaited inside this async void method,
                // so no caller waits for it.
                await UserDialogs.Instance.AlertAsync("Failed to read battery values", "Alert!");
            }
        }
    }
}
