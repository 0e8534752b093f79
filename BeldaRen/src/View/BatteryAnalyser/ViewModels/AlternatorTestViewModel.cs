/*
 * Runs one step of a battery analyser procedure on a page. The constructor reads the current
 * step's name and description, shows the description in an alert, turns earlier precondition and
 * PID readings into server rows, and flags whether this is the last step. TestCommand runs a
 * two-phase charging test through the Bluetooth interface, stores the raw result in preferences,
 * posts it with those rows to the server, and then shows either the continue button or the
 * last-page state. ContinueCommand chooses the next page from the next step's type and puts it in
 * place of this page, while GenerateReportCommand builds a PDF from the latest readings.
 * ReadParameterValues polls battery readings every half second while IsReadContinue is true, and
 * each command clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.PdfReport;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Button = Xamarin.Forms.Button;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    /// <summary>
    /// View model for a result step. Each public property raises OnPropertyChanged with its own
    /// name, so the bound page refreshes when a value is set through the property.
    /// </summary>
    public class AlternatorTestViewModel : BaseViewModel
    {
        /// <summary>
        /// Created in the constructor and used only to post the alternator result rows in
        /// TestCommand.
        /// </summary>
        private ApiServices apiServices;
        /// <summary>
        /// Holds the latest reading from the polling loop and is overwritten on every pass.
        /// </summary>
        private BatteryTest BatteryTestResp;
        /// <summary>
        /// Readings from earlier steps, kept as given so GenerateReportCommand can pass them to the
        /// PDF report.
        /// </summary>
        private ObservableCollection<StepPid> PreConditionResultList;
        private ObservableCollection<StepPid> PidInfoList;
        /// <summary>
        /// Server-format rows built once by GetPrecondPayload in the constructor; TestCommand sends
        /// them as the precondition and pid_info of its payload.
        /// </summary>
        private List<BatteryAnalyzer> PreConditions;
        private List<BatteryAnalyzer> PidInfos;
        /// <summary>
        /// Carries the symptom name and the ordered step list; currProcIndex indexes into its
        /// battery_test_step.
        /// </summary>
        private BAPreCondResult Precondition;
        /// <summary>
        /// Public backing property; assigning it directly skips the change notification that
        /// HeaderText raises.
        /// </summary>
        public string _HeaderText { get; set; }

        public string HeaderText
        {
            get { return _HeaderText; }
            set
            {
                _HeaderText = value;
                OnPropertyChanged("HeaderText");
            }
        }

        /// <summary>
        /// Zero-based index of the step this page shows; the next page is always opened with this
        /// value plus one.
        /// </summary>
        private int currProcIndex;
        public bool _btncontvisibility { get; set; }

        /// <summary>
        /// Becomes true only after a successful server post on a page that is not the last.
        /// </summary>
        public bool btncontvisibility
        {
            get { return _btncontvisibility; }
            set
            {
                _btncontvisibility = value;
                OnPropertyChanged("btncontvisibility");
            }
        }

        public string _resultalerttext { get; set; }

        public string resultalerttext
        {
            get { return _resultalerttext; }
            set
            {
                _resultalerttext = value;
                OnPropertyChanged("resultalerttext");
            }
        }

        private ObservableCollection<StepPid> mPreConditionList;

        /// <summary>
        /// Holds the parameters of the first step whose type is "Precondition", not those of the
        /// current step. It stays null when no such step exists or that step has no parameters.
        /// </summary>
        public ObservableCollection<StepPid> PreConditionList
        {
            get => mPreConditionList;
            set
            {
                mPreConditionList = value;
                OnPropertyChanged("PreConditionList");
            }
        }

        /// <summary>
        /// Loop condition for ReadParameterValues. It is a plain field with no notification, and
        /// every command sets it to false before doing its work.
        /// </summary>
        public bool IsReadContinue;
        private bool _lastpage;
        private JobCardSession jobcard;

        /// <summary>
        /// Set to true only in TestCommand, after a successful post when lastpriority is already
        /// set, and never set back to false here.
        /// </summary>
        public bool lastpage
        {
            get { return _lastpage; }
            set
            {
                _lastpage = value;
                OnPropertyChanged("lastpage");
            }
        }

        /// <summary>
        /// Precondition must be non-null and currProcessIndex must be a valid index into its
        /// battery_test_step, or the indexing below throws. The two reading lists may be null,
        /// because GetPrecondPayload treats null as empty.
        /// </summary>
        public AlternatorTestViewModel(Page page, JobCardSession jobCardSession,
            ObservableCollection<StepPid> PreConditionResultList,
            ObservableCollection<StepPid> PidInfoList, BAPreCondResult preconds, int currProcessIndex) : base(page)
        {
            this.PreConditionResultList = PreConditionResultList;
            this.PidInfoList = PidInfoList;
            // The "--" placeholders show until a successful charging test replaces the whole
            // model, so a report made before that shows "--V" and "--mV".
            AlternatorTestModel = new AlternatorTest();
            AlternatorTestModel.UnLoadedVoltage = "--";
            AlternatorTestModel.LoadedVoltage = "--";
            AlternatorTestModel.RippelVoltage = "--";
            apiServices = new ApiServices();
            currProcIndex = currProcessIndex;
            Precondition = preconds;
            jobcard = jobCardSession;
            HeaderText = Precondition.battery_test_step[currProcIndex].step_name;
            resultalerttext = Precondition.battery_test_step[currProcIndex].description;
            // Example: with steps Manual Info, Precondition, PID and Result, this picks the second
            // step whatever the current index is.
            var procedures = Precondition.battery_test_step.FirstOrDefault(x => x.step_type == "Precondition");
            btncontvisibility = false;
            if (procedures != null && procedures.step_pid != null && procedures.step_pid.Any())
            {
                PreConditionList =
                    new ObservableCollection<StepPid>(procedures.step_pid);
            }

            // The alert is not awaited, so the constructor carries on while it is still on screen.
            Application.Current.MainPage.DisplayAlert("Alert!", resultalerttext, "Ok");
            // This must run before TestCommand, because it fills PreConditions and PidInfos for
            // the server payload.
            GetPrecondPayload(PreConditionResultList, PidInfoList);
            checklastPage();
        }

        /// <summary>
        /// Sets lastpriority when the current index is the final step for a Battery, Alternator or
        /// Starter Test. Example: with four steps, index 3 sets it and indexes 0 to 2 leave it
        /// unchanged. Other symptom names never set it, and nothing here clears it.
        /// </summary>
        private void checklastPage()
        {
            if (Precondition.symptom_name == "Battery Test")
            {
                if (currProcIndex == Precondition.battery_test_step.Count - 1)
                {
                    lastpriority = true;
                }
            }

            if (Precondition.symptom_name == "Alternator Test")
            {
                if (currProcIndex == Precondition.battery_test_step.Count - 1)
                {
                    lastpriority = true;
                }
            }

            if (Precondition.symptom_name == "Starter Test")
            {
                if (currProcIndex == Precondition.battery_test_step.Count - 1)
                {
                    lastpriority = true;
                }
            }
        }

        private AlternatorTest _AlternatorTestModel;

        /// <summary>
        /// Replaced as a whole by the ChargingTest02 result, so one notification refreshes every
        /// bound voltage field.
        /// </summary>
        public AlternatorTest AlternatorTestModel
        {
            get { return _AlternatorTestModel; }
            set
            {
                _AlternatorTestModel = value;
                OnPropertyChanged("AlternatorTestModel");
            }
        }

        /// <summary>
        /// Raised with null sender and arguments as soon as a successful reading arrives, before
        /// the server post.
        /// </summary>
        public event EventHandler ProcessCompleted;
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

        private bool mIsBtnVisible;

        /// <summary>
        /// Set to true after a successful post and never cleared here; it also gates the lastpage
        /// decision in TestCommand.
        /// </summary>
        public bool IsBtnVisible
        {
            get => mIsBtnVisible;
            set
            {
                mIsBtnVisible = value;
                OnPropertyChanged("IsBtnVisible");
            }
        }

        #region Commands

        /// <summary>
        /// The expression body builds a new Command every time the property is read. The flow is:
        /// first test call, RPM prompt, loading dialog, second test call, storing and checking the
        /// result, then the server post.
        /// </summary>
        public System.Windows.Input.ICommand TestCommand =>
            new Command(async (arg) =>
            {
                try
                {
                    // ChargingTest01 returns a status string. Only the exact value "Success" goes
                    // on; any other string is shown as the alert text.
                    var resp = await DependencyService.Get<IBleFunctions>().ChargingTest01();
                    if (resp == "Success")
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            "Please increase the engine RPM to 2500, and keep it for 10 seconds, then click yes to continue",
                            "Alert!", "Ok");
                        // The loading dialog appears after the prompt is dismissed, and the
                        // finally block hides it on every exit path, including exceptions.
                        UserDialogs.Instance.ShowLoading("Keep it for 10 seconds...");
                        await System.Threading.Tasks.Task.Delay(200);
                        var chargingTestResult = await DependencyService.Get<IBleFunctions>().ChargingTest02();
                        // The result is serialized and stored before its message is checked, so a
                        // failed result also replaces the stored data.
                        var responseData = JsonConvert.SerializeObject(chargingTestResult);
                        Preferences.Set("alternaterresultdata",responseData);
                        // The test result must read "Success" with a capital S, while the server
                        // reply below is compared with lower-case "success"; both comparisons are
                        // exact.
                        if (chargingTestResult.message == "Success")
                        {
                            AlternatorTestModel = chargingTestResult;
                            ProcessCompleted?.Invoke(null, null);
                            // The three measurement rows always carry status "Ok", with a unit
                            // appended to the raw text. Example: LoadedVoltage "13.9" becomes
                            // "13.9V" and RippelVoltage "45" becomes "45mV".
                            var payload = new BatteryAnalyzerPostModel
                            {
                                analyzer_type = "Alternator Test",
                                pid_info = PidInfos,
                                precondition = PreConditions,
                                battery_analyzer = new List<BatteryAnalyzer>
                                {
                                    new BatteryAnalyzer
                                    {
                                        parameter = "Loaded Voltage",
                                        vehicle_value = AlternatorTestModel.LoadedVoltage + "V",
                                        status = "Ok"
                                    },
                                    new BatteryAnalyzer
                                    {
                                        parameter = "Unloaded Voltage",
                                        vehicle_value = AlternatorTestModel.UnLoadedVoltage + "V",
                                        status = "Ok"
                                    },
                                    new BatteryAnalyzer
                                    {
                                        parameter = "Ripple Voltage",
                                        vehicle_value = AlternatorTestModel.RippelVoltage + "mV",
                                        status = "Ok"
                                    }
                                }
                            };
                            // The status row is added only when there is status text. Its status
                            // is "Ok" when the text contains "Normal" with that exact case, so
                            // "Charging Normal" gives Ok and "Low Charging" gives Not Ok.
                            if (!string.IsNullOrEmpty(AlternatorTestModel.AlternatorStatusTxt))
                            {
                                payload.battery_analyzer.Add(new BatteryAnalyzer
                                {
                                    parameter = "Test Status",
                                    vehicle_value = AlternatorTestModel.AlternatorStatusTxt,
                                    status = AlternatorTestModel.AlternatorStatusTxt.Contains("Normal") ? "Ok" : "Not Ok"
                                });
                            }

                            var serverResp = await apiServices.SendBatteryAnalyzerData(payload, App.SessionId);
                            if (serverResp.message == "success")
                            {
                                IsBtnVisible = true;
                                // IsBtnVisible has just been set to true, so in practice lastpage
                                // follows lastpriority here.
                                if (IsBtnVisible && lastpriority == true)
                                {
                                    lastpage = true;
                                }

                                // Only one of the two end states can show: the continue button on
                                // a middle step, or the last-page state on the final one.
                                if (lastpage == false)
                                {
                                    btncontvisibility = true;
                                }
                                else
                                {
                                    btncontvisibility = false;
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.Alert("Error while sending data to server\n" + serverResp.message,
                                    "Alert!", "Ok");
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.Alert(chargingTestResult.message, "Alert!",
                                "Ok");
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(resp, "Alert!", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any awaited call ends the command and shows its message.
                    UserDialogs.Instance.Alert(ex.Message, "Alert!", "Ok");
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            });

        /// <summary>
        /// Stops the polling loop before leaving, so that loop does not keep polling after this
        /// page is popped.
        /// </summary>
        public System.Windows.Input.ICommand OkCommand =>
            new Command(async () =>
            {
                try
                {
                    IsReadContinue = false;
                    await page.Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                }
            });

        /// <summary>
        /// Uses the current AlternatorTestModel, so the report shows the last successful test or
        /// the "--" placeholders.
        /// </summary>
        public System.Windows.Input.ICommand GenerateReportCommand =>
            new Command(async () =>
            {
                try
                {
                    // Disposing the Loading handle when the block ends closes the dialog, whether
                    // the report succeeds or throws.
                    using (UserDialogs.Instance.Loading("Loading..."))
                    {
                        IsReadContinue = false;
                        // The awaited delay hands control back to the UI thread for 100 ms before
                        // the report is built.
                        await System.Threading.Tasks.Task.Delay(100);
                        // Builds the same rows as the server payload in the history format,
                        // stamped with the local time.
                        var payload = new HistoryModel
                        {
                            analyzer_type = "Alternator Test",
                            created = DateTime.Now,
                            battery_analyzer = new List<HistoryDetailModel>
                            {
                                new HistoryDetailModel
                                {
                                    parameter = "Loaded Voltage",
                                    vehicle_value = AlternatorTestModel.LoadedVoltage + "V",
                                    status = "Ok"
                                },
                                new HistoryDetailModel
                                {
                                    parameter = "Unloaded Voltage",
                                    vehicle_value = AlternatorTestModel.UnLoadedVoltage + "V",
                                    status = "Ok"
                                },
                                new HistoryDetailModel
                                {
                                    parameter = "Ripple Voltage",
                                    vehicle_value = AlternatorTestModel.RippelVoltage + "mV",
                                    status = "Ok"
                                }
                            }
                        };
                        if (!string.IsNullOrEmpty(AlternatorTestModel.AlternatorStatusTxt))
                        {
                            payload.battery_analyzer.Add(new HistoryDetailModel
                            {
                                parameter = "Test Status",
                                vehicle_value = AlternatorTestModel.AlternatorStatusTxt,
                                status = AlternatorTestModel.AlternatorStatusTxt.Contains("Normal") ? "Ok" : "Not Ok"
                            });
                        }

                        // The report gets the original StepPid lists passed to the constructor,
                        // not the server rows built from them.
                        var pdfReport =
                            new PdfReport.PdfReport(payload, jobcard, PreConditionResultList, PidInfoList);
                        await pdfReport.CreateReport();
                    }
                }
                catch (Exception ex)
                {
                    // Every failure shows the same fixed message, so the exception text is not
                    // shown to the user.
                    await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                }
            });


        /// <summary>
        /// Moves forward only for the Alternator Test symptom. Example: with five steps at index 2,
        /// it reads the type of step 3, pushes the matching page and removes this one, so Back
        /// skips it. A step type other than the four handled opens nothing.
        /// </summary>
        public System.Windows.Input.ICommand ContinueCommand =>
            new Command(async () =>
            {
                try
                {
                    using (UserDialogs.Instance.Loading("Loading..."))
                    {
                        IsReadContinue = false;
                        await System.Threading.Tasks.Task.Delay(100);
                        if (Precondition.battery_test_step.Count > currProcIndex + 1)
                        {
                            if (Precondition.symptom_name == "Alternator Test")
                            {
                                var type = Precondition.battery_test_step[currProcIndex + 1].step_type;
                                if (type == "Manual Info")
                                {
                                    await page.Navigation.PushAsync(new ManualInfo(jobcard, Precondition.symptom_name,
                                        Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                }
                                else if (type == "Precondition")
                                {
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard,
                                        Precondition.symptom_name, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                }
                                else if (type == "Result")
                                {
                                    // Another result step opens a fresh alternator page with null
                                    // reading lists, so that page posts empty precondition and PID
                                    // lists.
                                    await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null,
                                        null, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                }
                                else if (type == "PID")
                                {
                                    // The PID page gets an empty string, the precondition object
                                    // twice, and the parameter list of the first precondition
                                    // step.
                                    await page.Navigation.PushAsync(new PidInfoPage(jobcard, "", Precondition,
                                        PreConditionList, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                }
                            }
                        }
                        else if (Precondition.symptom_name == "Alternator Test")
                        {
                            // When there is no further step, the page is pushed with currProcIndex
                            // + 1, which equals the step count, and this page stays on the stack.
                            await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null, null,
                                Precondition, currProcIndex + 1));
                        }
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert(ex.Message, "Alert!", "Ok");
                }
            });

        #endregion


        #region Methods

        /// <summary>
        /// Polls the battery reading every half second while IsReadContinue is true. Because the
        /// method is async void, its caller cannot await it, and an exception anywhere, such as a
        /// null PreConditionList, ends the polling.
        /// </summary>
        private async void ReadParameterValues()
        {
            try
            {
                IsReadContinue = true;
                while (IsReadContinue)
                {
                    BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    if (BatteryTestResp.message == "Success")
                    {
                        // ForEach is the Xamarin.Forms.Internals extension on the collection. Rows
                        // are matched by parameter name, and a row with no pid_code matches no
                        // branch and keeps its value.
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
                                // CCA takes the reading but leaves the row's unit as it was.
                                x.current_value = BatteryTestResp.CCA;
                            }
                            else if (x.pid_code?.parameter_name == "Maximum Voltage")
                            {
                                // Maximum Voltage keeps the largest reading seen so far. The first
                                // reading, or the first after a failed read, seeds it, and a later
                                // one replaces it only when both values parse as numbers and the
                                // new value is larger.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    if (double.TryParse(x.current_value, out var storedVoltage))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, out var newVoltage))
                                        {
                                            if (storedVoltage < newVoltage)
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
                                // Minimum Voltage mirrors the maximum: it is seeded by the first
                                // reading, or the first after a failed read, and lowered only when
                                // both values parse as numbers and the new value is smaller.
                                if (string.IsNullOrEmpty(x.current_value) || !double.TryParse(x.current_value, out _))
                                {
                                    x.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    if (double.TryParse(x.current_value, out var storedVoltage))
                                    {
                                        if (double.TryParse(BatteryTestResp.Voltage, out var newVoltage))
                                        {
                                            if (storedVoltage > newVoltage)
                                            {
                                                x.current_value = BatteryTestResp.Voltage;
                                            }
                                        }
                                    }
                                }

                                x.unit = "V";
                            }

                            // Any row whose value parses as a number gets its status image
                            // recalculated on every pass, with inclusive limits. Example: with min
                            // 12.0 and max 14.5, a reading of 13.2 gives ic_true and 14.6 gives
                            // ic_false. A value that does not parse keeps its previous image.
                            if (double.TryParse(x.current_value,
                                out double reading))
                            {
                                if (reading >= x.min && reading <= x.max)
                                    x.statusImage = "ic_true.png";
                                else
                                    x.statusImage = "ic_false.png";
                            }
                        });
                    }
                    else
                    {
                        // A failed read marks every row as "ERR", so the next successful read sets
                        // the maximum and minimum voltage rows afresh.
                        PreConditionList.ForEach(x =>
                        {
                            x.statusImage = "ic_false.png";
                            x.current_value = "ERR";
                            x.unit = string.Empty;
                        });
                    }

                    // The flag is checked only at the top of the loop, so a pass that has started
                    // still runs to the end after the flag is cleared.
                    await System.Threading.Tasks.Task.Delay(500);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Turns each StepPid into a server row: the description becomes the parameter, value and
        /// unit are joined, and the status image decides Ok or Not Ok. Example: "12.6" with "V" and
        /// ic_true gives "12.6V", Ok. A null or empty list gives an empty row list.
        /// </summary>
        private void GetPrecondPayload(ObservableCollection<StepPid> PreConditionResultList,
            ObservableCollection<StepPid> PidInfoList)
        {
            try
            {
                PreConditions = new List<BatteryAnalyzer>();
                if (PreConditionResultList != null && PreConditionResultList.Any())
                {
                    foreach (var item in PreConditionResultList)
                    {
                        PreConditions.Add(new BatteryAnalyzer
                        {
                            parameter = item.description,
                            vehicle_value = item.current_value + item.unit,
                            status = item.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        });
                    }
                }

                PidInfos = new List<BatteryAnalyzer>();
                if (PidInfoList != null && PidInfoList.Any())
                {
                    foreach (var item in PidInfoList)
                    {
                        PidInfos.Add(new BatteryAnalyzer
                        {
                            parameter = item.description,
                            vehicle_value = item.current_value + item.unit,
                            status = item.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
