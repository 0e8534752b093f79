/*
 * Drives a page that shows live readings of one step's parameters during a battery, alternator or
 * starter test, and moves on through that test's ordered step list. The constructor takes the step
 * at the given index, shows its description, copies its pid rows into MainPreConditionList and
 * starts ReadParameterValues. That loop polls the BLE analyzer every half second and writes a
 * value, a unit and a pass or fail image into each row until IsReadContinue is cleared. The Ok,
 * Continue and report commands each clear that flag first. Continue opens the page for the next
 * step's type, and the report command builds a HistoryModel from results saved in Preferences and
 * hands it to PdfReport together with the live rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.PdfReport;
using BeldaRen.ViewModels;

using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    /// <summary>
    /// One instance serves one step of the sequence: Precondition holds the symptom and its steps,
    /// and currProcIndex picks the step this page shows.
    /// </summary>
    public class PidInfoViewModel : BaseViewModel
    {

        /// <summary>
        /// Read only by GoToLastPage, where it selects which result page to open.
        /// </summary>
        private string nextPageName;
        /// <summary>
        /// Holds symptom_name, which selects the branch in every command, and battery_test_step,
        /// the ordered steps that currProcIndex indexes into.
        /// </summary>
        private BAPreCondResult Precondition;
        /// <summary>
        /// The loop checks this only at the top of each pass. After a command clears it, a read
        /// already in flight still finishes, updates the rows and waits out its delay before the
        /// loop exits.
        /// </summary>
        public bool IsReadContinue;
        /// <summary>
        /// The most recent analyzer reply, overwritten on every pass and passed on by GoToLastPage
        /// when opening the battery result page.
        /// </summary>
        private BatteryTest BatteryTestResp;
        /// <summary>
        /// Results gathered by earlier precondition steps; this class never changes them and only
        /// hands them to the report and to the next pages.
        /// </summary>
        private ObservableCollection<StepPid> PreConditionResultList;
        /// <summary>
        /// Set to the same collection instance as MainPreConditionList, so the report built later
        /// sees the values from the last read.
        /// </summary>
        ObservableCollection<StepPid> PidInfoList;
        /// <summary>
        /// Zero-based position of this page's step; the next step is at currProcIndex + 1.
        /// </summary>
        int currProcIndex;
        private BatteryTest _BatteryTestModel;


        private AlternatorTest _AlternatorTestModel;

        JobCardSession jobcard;

        private ObservableCollection<StepPid> mPreConditionList;
        private bool _lastpriority;

        public string BatteryStatusText { get; set; }
        public string BatteryStatusImage { get; set; }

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
                OnPropertyChanged("HeaderText");
            }
        }
        

        public BatteryTest BatteryTestModel
        {
            get
            {
                return _BatteryTestModel;
            }
            set
            {
                this._BatteryTestModel = value;
                OnPropertyChanged("BatteryTestModel");
            }
        }

        public AlternatorTest AlternatorTestModel
        {
            get
            {
                return _AlternatorTestModel;
            }
            set
            {
                this._AlternatorTestModel = value;
                OnPropertyChanged("AlternatorTestModel");
            }
        }


        public PidInfoViewModel(Page page, JobCardSession jobCardSession, string nextPageName,BAPreCondResult Precondition,
ObservableCollection<StepPid> PreConditionResultList, BAPreCondResult Preconditions, int currProcessIndex) : base(page)
        {
            this.nextPageName = nextPageName;
            this.Precondition = Preconditions;
            this.PreConditionResultList = PreConditionResultList;
            currProcIndex = currProcessIndex;
            // The result models start with dash placeholders so bound labels show a dash instead
            // of a blank until real values arrive.
            AlternatorTestModel = new AlternatorTest();
            AlternatorTestModel.UnLoadedVoltage = "--";
            AlternatorTestModel.LoadedVoltage = "--";
            AlternatorTestModel.RippelVoltage = "-";
            jobcard = jobCardSession;
            BatteryTestModel = new BatteryTest();
            BatteryTestModel.MinVolt = "--"; 
            BatteryTestModel.MaxVolt = "--";
            // The header is the current step's name; an index outside battery_test_step throws
            // here, before any polling starts.
            HeaderText = Preconditions.battery_test_step[currProcIndex].step_name;
            // Must run after Precondition and currProcIndex are assigned, because it compares the
            // index with the step count.
            checklastPage();
            // The first PID step is loaded on a worker thread, and the read loop is started on the
            // main thread because ReadParameterValues updates bound properties. The loop goes
            // through MainPreConditionList, which stays null when no PID step has pids; the first
            // pass then throws, the catch shows an alert and polling ends.
            Task.Run(async () =>
            {
                // The description and pid list come from the step that currProcIndex points at.
                var firstPreConditionList = Preconditions.battery_test_step[currProcIndex];
                if (firstPreConditionList != null && firstPreConditionList.step_pid != null && firstPreConditionList.step_pid.Any())
                {
                    Discription = firstPreConditionList.description;
                    MainPreConditionList = new ObservableCollection<StepPid>(firstPreConditionList.step_pid);
                    PidInfoList = MainPreConditionList;
                    if (!string.IsNullOrEmpty(Discription))
                    {
                        // The alert is not awaited, so reading starts while the description dialog
                        // is still open.
                        UserDialogs.Instance.AlertAsync(Discription, "Info:", "Ok");
                    }
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // PreConditionList is bound to the view, so it is assigned through the
                        // main-thread dispatch rather than directly from the worker task.
                        PreConditionList = new ObservableCollection<StepPid>();
                        PreConditionList = MainPreConditionList;
                    });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReadParameterValues();
                });
            });
        }

        /// <summary>
        /// Sets lastpriority only when the step is the last one, for example index 3 of 4 steps,
        /// and only for the three known symptom names. Any other name leaves it false.
        /// </summary>
        private void checklastPage()
        {
            if (Precondition.symptom_name == "Battery Test")
            {
                if (currProcIndex == (Precondition.battery_test_step.Count - 1))
                {
                    lastpriority = true;
                }
            }
            else if (Precondition.symptom_name == "Alternator Test")
            {
                if (currProcIndex == (Precondition.battery_test_step.Count - 1))
                {
                    lastpriority = true;
                }
            }
            else if (Precondition.symptom_name == "Starter Test")
            {
                if (currProcIndex == (Precondition.battery_test_step.Count - 1))
                {
                    lastpriority = true;
                }
            }
        }

        /// <summary>
        /// The collection the view binds to; its setter always raises a change notice, including
        /// when the same instance is assigned again.
        /// </summary>
        public ObservableCollection<StepPid> PreConditionList
        {
            get { return mPreConditionList; }
            set
            {
                mPreConditionList = value;
                OnPropertyChanged("PreConditionList");
            }
        }
        /// <summary>
        /// The rows the read loop writes into in place; assigning it raises no notice, so the view
        /// follows it through PreConditionList.
        /// </summary>
        public ObservableCollection<StepPid> MainPreConditionList { get; set; }
        /// <summary>
        /// Bound flag that is true only on the final step of the sequence; checklastPage sets it
        /// once in the constructor.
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
                OnPropertyChanged("lastpriority");
            }
        }
        private string mDiscription;
        public string Discription
        {
            get { return mDiscription; }
            set
            {
                mDiscription = value;
                OnPropertyChanged("Discription");
            }
        }
        /// <summary>
        /// The expression body builds a new Command each time the property is read. Polling is
        /// stopped before popping, and any navigation error is swallowed.
        /// </summary>
        public ICommand OkCommand => new Command(async () =>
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
        /// Stops polling, then opens the page for the next step while the loading overlay is shown.
        /// </summary>
        public ICommand ContinueCommand => new Command(async () =>
        {
            try
            {
                IsReadContinue = false;
                using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Clear))
                {
                    // With 5 steps and currProcIndex 3, step 4 exists and its step_type picks the
                    // page. At index 4, no step follows and the else branch opens the symptom's
                    // result page.
                    if (Precondition.battery_test_step.Count > currProcIndex+1)
                    {
                        if (Precondition.symptom_name == "Battery Test")
                        {

                            // A step_type that matches none of the four cases opens nothing, and
                            // the page stays put with polling already stopped.
                            switch (Precondition.battery_test_step[currProcIndex + 1].step_type)
                            {
                                case "Manual Info":
                                    await page.Navigation.PushAsync(new ManualInfo(jobcard,
    Precondition.symptom_name, Precondition, currProcIndex+1));
                                    // The current page is removed after the push, so going back
                                    // from the new page skips this one.
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "Precondition":
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard,
    Precondition.symptom_name, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "Result":
                                    await page.Navigation.PushAsync(new BatteryTestPage(jobcard, null,
    null, null, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "PID":
                                    await page.Navigation.PushAsync(new PidInfoPage(jobcard, null,
    null, null, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                            }
                        }
                        else if (Precondition.symptom_name == "Alternator Test")
                        {

                            switch (Precondition.battery_test_step[currProcIndex + 1].step_type)
                            {
                                case "Manual Info":
                                    await page.Navigation.PushAsync(new ManualInfo(jobcard,
    Precondition.symptom_name, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "Precondition":
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard,
    Precondition.symptom_name, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "Result":
                                    await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null,
    null, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "PID":
                                    await page.Navigation.PushAsync(new PidInfoPage(jobcard, null,
    null, null, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                    break;
                            }
                        }
                        else if (Precondition.symptom_name == "Starter Test")
                        {

                            switch (Precondition.battery_test_step[currProcIndex + 1].step_type)
                            {
                                case "Manual Info":
                                    await page.Navigation.PushAsync(new ManualInfo(jobcard,
    Precondition.symptom_name, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "Precondition":
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard,
    Precondition.symptom_name, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "Result":
                                    await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, null,
    null, Precondition, currProcIndex + 1));
                                    page.Navigation.RemovePage(page);
                                    break;
                                case "PID":
                                    await page.Navigation.PushAsync(new PidInfoPage(jobcard, null,
    null, null, Precondition, currProcIndex+1));
                                    page.Navigation.RemovePage(page);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Unlike the branch above, this path pushes the result page without
                        // removing the current page, and it passes an index equal to the step
                        // count.
                        if (Precondition.symptom_name == "Battery Test")
                        {
                            await page.Navigation.PushAsync(new BatteryTestPage(jobcard, null,
null, null, Precondition, currProcIndex+1));
                        }
                        else if (Precondition.symptom_name == "Alternator Test")
                        {
                            await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null,
null, Precondition, currProcIndex+1));
                        }
                        else if (Precondition.symptom_name == "Starter Test")
                        {
                            await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, null,
null, Precondition, currProcIndex+1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while navigating is shown to the user with the exception's own
                // message.
                await UserDialogs.Instance.AlertAsync(ex.Message, "Alert!");
            }
        });
        /// <summary>
        /// The reading loop behind the page. It is async void, so its errors never reach the caller
        /// and are handled only by the catch below.
        /// </summary>
        private async void ReadParameterValues()
        {
            try
            {
                IsReadContinue = true;
                while (IsReadContinue)
                {
                    // The BLE implementation is resolved through DependencyService on every pass;
                    // each reply replaces the one kept from the previous pass.
                    BatteryTestResp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    // Only the exact message "Success" counts as a good read; any other text goes
                    // to the failure branch.
                    if (BatteryTestResp.message == "Success")
                    {
                        // Each row is matched by its pid_code's parameter_name. A row with a null
                        // pid_code or an unknown name gets no new value, but its status is still
                        // re-checked below.
                        foreach (var item in MainPreConditionList)
                        {
                            if (item.pid_code?.parameter_name == "SOH")
                            {
                                item.current_value = BatteryTestResp.SOH;
                                item.unit = "%";
                            }
                            else if (item.pid_code?.parameter_name == "SOC")
                            {
                                item.current_value = BatteryTestResp.SOC;
                                item.unit = "%";
                            }
                            else if (item.pid_code?.parameter_name == "Internal Resistance")
                            {
                                item.current_value = BatteryTestResp.InrRes;
                                item.unit = "mOhm";
                            }
                            else if (item.pid_code?.parameter_name == "Voltage")
                            {
                                item.current_value = BatteryTestResp.Voltage;
                                item.unit = "V";
                            }
                            else if (item.pid_code?.parameter_name == "CCA")
                            {
                                // CCA gets no unit assignment, so its unit keeps whatever it last
                                // held, for example the empty string left by a failed read.
                                item.current_value = BatteryTestResp.CCA;
                            }
                            else if (item.pid_code?.parameter_name == "Maximum Voltage")
                            {
                                // The first reading, or one that replaces a non-numeric value,
                                // seeds the peak. After that it only rises: reads of 12.1, 12.6
                                // and 12.3 leave 12.6. A new reading that does not parse leaves
                                // the stored peak alone.
                                if (string.IsNullOrEmpty(item.current_value) || !double.TryParse(item.current_value, out _))
                                {
                                    item.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    double prev;
                                    double current;
                                    if (double.TryParse(item.current_value, out prev) && double.TryParse(BatteryTestResp.Voltage, out current))
                                    {
                                        if (prev<current)
                                        {
                                            item.current_value = BatteryTestResp.Voltage;
                                        }
                                    }
                                }
                                item.unit = "V";
                            }
                            else if (item.pid_code?.parameter_name == "Minimum Voltage")
                            {
                                // Minimum Voltage mirrors the maximum: reads of 12.4, 11.8 and
                                // 12.1 leave 11.8. A value that does not parse, such as "ERR" left
                                // by a failed read, is replaced by the next good read.
                                if (string.IsNullOrEmpty(item.current_value) || !double.TryParse(item.current_value, out _))
                                {
                                    item.current_value = BatteryTestResp.Voltage;
                                }
                                else
                                {
                                    double prev;
                                    double current;
                                    if (double.TryParse(item.current_value, out prev) && double.TryParse(BatteryTestResp.Voltage, out current))
                                    {
                                        if (prev > current)
                                        {
                                            item.current_value = BatteryTestResp.Voltage;
                                        }
                                    }
                                }
                                item.unit = "V";
                            }
                            // The pass or fail image is recomputed for every row whose value
                            // parses as a number. Values that do not parse keep their previous
                            // image.
                            double result;
                            if (double.TryParse(item.current_value, out result))
                            {
                                // Both bounds are inclusive. With min 12 and max 14, readings of
                                // 12 and 14 pass, and 11.9 fails.
                                item.statusImage = (result >= item.min && result <= item.max) ? "ic_true.png" : "ic_false.png";
                            }

                        }
                    }
                    else
                    {
                        // A reply whose message is anything but "Success" marks every row failed
                        // and overwrites its value with "ERR". That also wipes any tracked peak or
                        // lowest voltage, and the next good read seeds the peak rows again.
                        MainPreConditionList.ForEach(x=> {
                        x.statusImage = "ic_false.png";
                            x.current_value = "ERR";
                            x.unit =string.Empty;
                        });
                    }
                    // Paces the polling to roughly one read every half second plus the time the
                    // BLE call takes.
                    await Task.Delay(500);
                    // The rows were changed in place, so the bound property is reassigned. The
                    // empty collection in between means the view receives a different instance
                    // before the shared list comes back.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        PreConditionList = new ObservableCollection<StepPid>();
                        PreConditionList = MainPreConditionList;
                    });

                }
            }
            catch (Exception ect)
            {
                // Any exception, such as a null reply or a null MainPreConditionList, ends the
                // loop for good; only this generic alert is shown.
                await UserDialogs.Instance.AlertAsync("Failed to read parameter values", "Alert!");
            }
        }

        /// <summary>
        /// Stops polling and builds a PDF report for the current symptom. Each branch reads the
        /// result that its own test page stored in Preferences under a fixed key.
        /// </summary>
        public ICommand GenerateReportCommand => new Command(async () =>
        {
            IsReadContinue = false;
            if (Precondition.symptom_name == "Alternator Test")
            {
                // The flag lets the alert below run after the using block has closed the loading
                // overlay, so the overlay does not cover the alert.
                var reportFailed = 0;
                try
                {
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Clear))
                    {
                        // Waits 100 ms with the loading overlay showing before the report work
                        // starts.
                        await Task.Delay(100);


                        // If this key was never stored, the empty default is deserialized. Any
                        // exception from that or from a later step is caught and ends in the
                        // failure alert.
                        var alternateTestResp = Preferences.Get("alternaterresultdata", "");
                        var AlternatorTest = JsonConvert.DeserializeObject<AlternatorTest>(alternateTestResp);
                        // The measured rows always carry status "Ok", and units are appended to
                        // the stored strings, so a LoadedVoltage of "13.9" becomes "13.9V".
                        HistoryModel data = new HistoryModel()
                        {
                            analyzer_type = "Alternator Test",
                            created = DateTime.Now,
                            battery_analyzer = new List<HistoryDetailModel>() {
                                new HistoryDetailModel {
                                    parameter ="Loaded Voltage",
                                    vehicle_value = AlternatorTest.LoadedVoltage+"V",
                                    status ="Ok"
                                },
                               new HistoryDetailModel {
                                     parameter ="Unloaded Voltage",
                                    vehicle_value =AlternatorTest.UnLoadedVoltage + "V",
                                    status ="Ok"
                                },
                           new HistoryDetailModel {
                                     parameter ="Ripple Voltage",
                                    vehicle_value =AlternatorTest.RippelVoltage + "mV",
                                    status ="Ok"
                                }
                            }
                        };

                        // The extra status row is added only when a status text exists.
                        // The status text is taken from the object read from Preferences.
                        if (!string.IsNullOrEmpty(AlternatorTest.AlternatorStatusTxt))
                        {
                            data.battery_analyzer.Add(new HistoryDetailModel
                            {
                                parameter = "Test Status",
                                vehicle_value = AlternatorTest.AlternatorStatusTxt,
                                status = AlternatorTest.AlternatorStatusTxt.Contains("Normal")? "Ok" : "Not Ok"
                            });
                        }
                     // confugure pdf to make pdf
                    PdfReport.PdfReport pdf = new PdfReport.PdfReport(data,jobcard,PreConditionResultList,PidInfoList);
                        // The report receives the earlier precondition results and the live pid
                        // rows, which hold the values from the last read before polling stopped.
                        await pdf.CreateReport();
                    }
                }
                catch (Exception ex)
                {
                    reportFailed = 1;
                }
                // Shown only after a caught failure, once the overlay is gone; a successful report
                // shows nothing here.
                if (reportFailed == 1)
                {
                    await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                }
            }
            else if (Precondition.symptom_name == "Battery Test")
            {

                var reportFailed = 0;
                try
                {
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Clear))
                    {
                        await Task.Delay(100);

                        // Reads the battery result saved under its own key, which is also parsed a
                        // second time as a JObject. Malformed JSON makes either call throw into
                        // the catch.
                        var batteryTestResp = Preferences.Get("batteryresultdata", "");
                        var BatteryTest = JsonConvert.DeserializeObject<BatteryTest>(batteryTestResp);

                        var details = Newtonsoft.Json.Linq.JObject.Parse(batteryTestResp);
                        HistoryModel data = new HistoryModel()
                        {
                            analyzer_type = "Battery Test",
                            created= DateTime.Now,
                            battery_analyzer = new List<HistoryDetailModel>() {
                                new HistoryDetailModel {
                                    parameter ="Voltage",
                                    vehicle_value = BatteryTest.Voltage+"V",
                                    status ="Ok"
                                },
                                new HistoryDetailModel {
                                    parameter ="CCA",
                                    vehicle_value = BatteryTest.CCA,
                                    status ="Ok"
                                },
                                new HistoryDetailModel {
                                    parameter ="Internal Resistance",
                                    vehicle_value = BatteryTest.InrRes + "mOhm",
                                    status ="Ok"
                                },
                                new HistoryDetailModel {
                                    parameter ="SOC",
                                    vehicle_value = BatteryTest.SOC+ "%",
                                    status ="Ok"
                                },
                                new HistoryDetailModel {
                                    parameter ="SOH",
                                    vehicle_value = BatteryTest.SOH + "%",
                                    status ="Ok"
                                }
                            }
                        };

                        // The status row uses this view model's BatteryStatusText and
                        // BatteryStatusImage, not the stored result. The status is "Ok" when the
                        // image name contains "right".
                        if (!string.IsNullOrEmpty(this.BatteryStatusText))
                        {
                            data.battery_analyzer.Add(new HistoryDetailModel
                            {
                                parameter = "Test Status",
                                vehicle_value = this.BatteryStatusText,
                                status = BatteryStatusImage.Contains("right")? "Ok" : "Not Ok"
                            });
                        }
                        // confugure pdf to make pdf
                        PdfReport.PdfReport pdf = new PdfReport.PdfReport(data,jobcard,PreConditionResultList,PidInfoList);
                        await pdf.CreateReport();
                    }
                }
                catch (Exception ex)
                {
                    reportFailed = 1;
                }
                if (reportFailed == 1)
                {
                    await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                }
            }
            else if (Precondition.symptom_name == "Starter Test")
            {
                var reportFailed = 0;
                try
                {
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Clear))
                    {
                        await Task.Delay(100);
                       // The starter result is stored as a whole post model, and its
                       // battery_analyzer rows are read by position.
                       var dd= Newtonsoft.Json.JsonConvert.DeserializeObject<BatteryAnalyzerPostModel>(Preferences.Get("starterresultdata", ""));

                        HistoryModel data = new HistoryModel()
                        {
                            analyzer_type = "Starter Motor Test",
                            created = DateTime.Now,
                            battery_analyzer = new List<HistoryDetailModel>() {
                                new HistoryDetailModel {
                                    // Row 0 is taken as the minimum voltage and row 1 as the
                                    // maximum. Fewer than two stored rows throws and ends in the
                                    // failure alert.
                                    parameter ="Minimum Voltage",
                                    vehicle_value = dd.battery_analyzer[0].vehicle_value+"V",
                                    status ="Ok"
                                },
                                new HistoryDetailModel {
                                    parameter ="Maximum Voltage",
                                    vehicle_value = dd.battery_analyzer[1].vehicle_value+"V",
                                    status ="Ok"
                                },
                            }
                        };
                        // confugure pdf to make pdf
                        PdfReport.PdfReport pdf = new PdfReport.PdfReport(data,jobcard,PreConditionResultList,PidInfoList);
                        await pdf.CreateReport();
                    }
                }
                catch (Exception ex)
                {
                    reportFailed = 1;
                }
                if (reportFailed == 1)
                {
                    await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                }
            }
        });

        /// <summary>
        /// Opens the result page named by nextPageName, passing the current index unchanged along
        /// with both row lists; a name that matches no case opens nothing.
        /// </summary>
        private async Task GoToLastPage()
        {
            switch (nextPageName)
            {
                case "Wave From Vehicle":
                    await page.Navigation.PushAsync(new WaveFromVehicleValuePage(jobcard, PreConditionResultList, MainPreConditionList
                        ));
                    break;
                case "Starter Motor Test":
                    await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard,
                        PreConditionResultList, MainPreConditionList, Precondition, currProcIndex
                        ));
                    break;
                case "Alternator Test":
                    await page.Navigation.PushAsync(new AlternatorTestPage(jobcard,
                        PreConditionResultList, MainPreConditionList, Precondition, currProcIndex
                        ));
                    break;
                case "Battery Test":
                    // Only the battery result page also receives the last analyzer reply kept by
                    // the read loop.
                    await page.Navigation.PushAsync(new BatteryTestPage(jobcard, BatteryTestResp,
                        PreConditionResultList, MainPreConditionList,Precondition,currProcIndex
                        ));
                    break;
            }
        }
    }
}
