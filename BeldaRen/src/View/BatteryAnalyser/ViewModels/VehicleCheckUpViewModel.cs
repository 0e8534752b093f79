/*
 * Backs a vehicle check-up screen whose commands each open a follow-up page for one job card. On
 * construction it reads a locally saved JSON list of test definitions and keeps only those whose
 * battery voltage equals the job card's. Later commands search that filtered list by symptom name.
 * The starter, alternator and battery commands copy the definitions with each one's steps sorted
 * by priority, let the type of the first step choose the next page, and then remove this page from
 * the navigation stack. Every command shows a loading overlay, waits briefly and swallows any
 * exception, so a failure ends with no navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.View.BatteryAnalyser;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class VehicleCheckUpViewModel : BaseViewModel
    {
        /// <summary>
        /// Test definitions matching the job card's battery voltage. The list starts empty and
        /// stays empty when nothing is saved, the JSON fails to parse or no voltage matches, so
        /// every name lookup below then misses.
        /// </summary>
        List<BAPreCondResult> PreconditionList;
        public bool IsReadContinue;
        BatteryTest BatteryTestResp;
        BAPreCondResult Preconds;
        ObservableCollection<StepPid> mPreConditionList;
        JobCardSession jobcard;

        /// <summary>
        /// PID entries from the first PID step of the selected test. The setter raises a change
        /// notification so bound views refresh whenever a command replaces the collection.
        /// </summary>
        public ObservableCollection<StepPid> PreConditionsteppidList
        {
            get
            {
                return mPreConditionList;
            }
            set
            {
                mPreConditionList = value;
                OnPropertyChanged("PreConditionsteppidList");
            }
        }


        /// <summary>
        /// The commands navigate through page, so this view model must be created by the page it
        /// serves.
        /// </summary>
        public VehicleCheckUpViewModel(Page page, JobCardSession jobCardSession)
            : base(page)
        {
            PreconditionList = new List<BAPreCondResult>();
            jobcard = jobCardSession;

            // This must run after jobcard is assigned, because the filter reads
            // jobcard.battery_voltage; with jobcard still null the lookup would throw, the catch
            // would swallow it and the list would stay empty.
            GetPrecondionData();
        }

        /// <summary>
        /// Loads definitions synchronously from local storage through the platform's ISaveLocalData
        /// service. Any failure, whether from a missing service, invalid JSON or a null results
        /// list, is caught and leaves PreconditionList unchanged, so the screen still opens without
        /// definitions.
        /// </summary>
        private void GetPrecondionData()
        {
            try
            {
                var result = DependencyService.Get<ISaveLocalData>().GetData("BAPrecondition_LocalList");
                if( !string.IsNullOrEmpty( result ) )
                {
                    var Preconditions = JsonConvert.DeserializeObject<BAPreCondModel>(result);
                    if (Preconditions != null && Preconditions.results.Any())
                    {
                        // Compares voltages with ==. For example, if two of five saved definitions
                        // carry the job card's voltage, the result is a two-item list and the
                        // other three are never offered.
                        PreconditionList = Preconditions.results.Where(x => x.battery_voltage == jobcard.battery_voltage).ToList();
                   
                    }
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Each read of this property builds a new Command, so a binding gets a fresh instance
        /// every time it reads the property.
        /// </summary>
        public ICommand VehicleCheckUpCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))  //This is to show loading dilaog
                    {
                        try
                        {
                            // The short delay gives the loading overlay time to appear before the
                            // next page is built and pushed.
                            await Task.Delay(200);

                            // This pushes the page unconditionally, with no definition lookup.
                            await page.Navigation.PushAsync( new VehicleHealthTestPage(jobcard) );
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
            }
        }


        public ICommand HistoryCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))  //This is to show loading dilaog
                    {
                        try
                        {
                            await Task.Delay(200);



                            await page.Navigation.PushAsync(new HistoryPage(jobcard));
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
            }
        }


        public ICommand WaveFromVehicleCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))  //This is to show loading dilaog
                    {
                        try
                        {
                            await Task.Delay(200);

                            // The step index starts at 0 so the next page begins with the
                            // definition's first step.
                            var TestStepCount = 0;
                            if (PreconditionList != null && PreconditionList.Any())
                            {
                                // Matching needs an exact, case-sensitive symptom name, so any
                                // difference in the stored name falls through to the direct value
                                // page.
                                var type = PreconditionList.FirstOrDefault(x => x.symptom_name == "Wave From Vehicle");

                                if (type != null)
                                {
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard, "Wave From Vehicle", type, TestStepCount));
                                }
                                else
                                {
                                    // Without a matching definition, the Precondition page is
                                    // skipped and the value page opens with no extra data.
                                    await page.Navigation.PushAsync(new WaveFromVehicleValuePage(jobcard, null,null));
                                }
                            }
                            else
                            {
                                await page.Navigation.PushAsync( new WaveFromVehicleValuePage(jobcard, null, null ) );
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
            }
        }


        public ICommand StartMotorTestCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))  //This is to show loading dilaog
                    {
                        try
                        {
                            await Task.Delay(200);

                            var TestStepCount = 0;

                            List<BAPreCondResult> SelectTest = new List<BAPreCondResult>();

                            // Copies each definition into a new object whose steps are sorted by
                            // step_priority, leaving PreconditionList in its stored order. For
                            // example, steps with priorities 3, 1 and 2 become 1, 2 and 3, so the
                            // priority-1 step decides the first page. OrderBy is stable, so steps
                            // with equal priority keep their stored order.
                            for (int count = 0; count < PreconditionList.Count; count++)
                            {
                                SelectTest.Add(new BAPreCondResult
                                {
                                    id = PreconditionList[count].id,
                                    battery_voltage = PreconditionList[count].battery_voltage,
                                    status = PreconditionList[count].status,
                                    symptom_name = PreconditionList[count].symptom_name,
                                    battery_test_step = PreconditionList[count].battery_test_step.OrderBy(x => x.step_priority).ToList()
                                });
                            }
                            Console.WriteLine(SelectTest);
                            // When no "Starter Test" definition matches, type is null and the user
                            // is told that the test is not available.
                            var type = SelectTest.FirstOrDefault(x => x.symptom_name == "Starter Test");
                            if (type == null)
                            {
                                // Hides the loading overlay first so the alert is not shown behind
                                // the black mask.
                                dialog.Dispose();
                                await UserDialogs.Instance.AlertAsync("Starter Test is not available for this battery voltage.");
                                return;
                            }

                            // The step list is built but only its first element is read below.
                            ObservableCollection<BatteryTestStep> step = new ObservableCollection<BatteryTestStep>();

                            foreach (var item in type.battery_test_step)
                            {
                                step.Add(item);
                            }
                            // This lookup cannot return null here, because type was found by the
                            // same name, so the first match in PreconditionList is the original of
                            // that copy. It finds the first PID step in stored order, not in
                            // priority order.
                            var dd = PreconditionList.FirstOrDefault(x => x.symptom_name == "Starter Test").battery_test_step.FirstOrDefault(x => x.step_type == "PID");
                            if (dd != null)
                            {
                                if (dd.step_pid != null && dd.step_pid.Any())
                                {
                                    // The PID list is replaced only when a PID step with entries
                                    // exists; otherwise it keeps whatever an earlier command set.
                                    PreConditionsteppidList = new ObservableCollection<StepPid>(dd.step_pid);
                                }
                            }
                            // If the definition has no steps, FirstOrDefault returns null, and
                            // reading step_type throws into the catch, so nothing opens. A step
                            // type that matches none of the four cases also leaves the user on
                            // this page.
                            switch (step.FirstOrDefault().step_type)
                            {
                                case "Manual Info":
                                    await page.Navigation.PushAsync(new ManualInfo(jobcard, "Starter Test", type, TestStepCount));
                                    // Removing this page after the push means going back from the
                                    // test page skips the check-up screen.
                                    page.Navigation.RemovePage(page);
                                    break;

                                case "Precondition":
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard, "Starter Test", type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                case "Result":
                                    // A definition that starts with its Result step opens the
                                    // starter result page directly, with the two optional
                                    // arguments set to null.
                                    await page.Navigation.PushAsync(new StarterMotorTestPage(jobcard, null, null, type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                case "PID":
                                    // The starter command passes null for the PID list even though
                                    // PreConditionsteppidList may have just been filled.
                                    await page.Navigation.PushAsync(new PidInfoPage(jobcard, null, null, null, type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                default:
                                    break;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same flow as the starter command with the name Alternator Test; only the
        /// Result page and the PID argument differ.
        /// </summary>
        public ICommand AlternatorTestCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))  //This is to show loading dilaog
                    {
                        try
                        {
                            await Task.Delay(200);

                            List<BAPreCondResult> SelectTest = new List<BAPreCondResult>(); 
                            for (int COUNT = 0; COUNT < PreconditionList.Count; COUNT++)
                            {
                                SelectTest.Add(new BAPreCondResult
                                {
                                    id = PreconditionList[COUNT].id,
                                    battery_voltage = PreconditionList[COUNT].battery_voltage,
                                    status = PreconditionList[COUNT].status,
                                    symptom_name = PreconditionList[COUNT].symptom_name,
                                    battery_test_step = PreconditionList[COUNT].battery_test_step.OrderBy(x => x.step_priority).ToList()
                                });
                            }
                            Console.WriteLine(SelectTest);
                            var TestStepCount = 0;
                            // When no "Alternator Test" definition matches, type is null and the
                            // user is told that the test is not available.
                            var type = SelectTest.FirstOrDefault(x => x.symptom_name == "Alternator Test");
                            if (type == null)
                            {
                                dialog.Dispose();
                                await UserDialogs.Instance.AlertAsync("Alternator Test is not available for this battery voltage.");
                                return;
                            }

                            ObservableCollection<BatteryTestStep> step = new ObservableCollection<BatteryTestStep>();

                            foreach (var item in type.battery_test_step)
                            {
                                step.Add(item);
                            }
                            // As in the starter command, the name already matched in SelectTest,
                            // so this lookup finds the same definition, and the PID step is taken
                            // in stored order.
                            var dd = PreconditionList.FirstOrDefault(x => x.symptom_name == "Alternator Test").battery_test_step.FirstOrDefault(x => x.step_type == "PID");
                            if (dd != null)
                            {
                                if (dd.step_pid != null && dd.step_pid.Any())

                                {
                                    PreConditionsteppidList = new ObservableCollection<StepPid>(dd.step_pid);
                                }
                            }
                            switch (step.FirstOrDefault().step_type)
                            {
                                case "Manual Info":
                                    await page.Navigation.PushAsync(new ManualInfo(jobcard, "Alternator Test", type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                case "Precondition":
                                    await page.Navigation.PushAsync(new PreconditionPage(jobcard, "Alternator Test", type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                case "Result":
                                    await page.Navigation.PushAsync(new AlternatorTestPage(jobcard, null, null, type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                case "PID":
                                    // Unlike the other two test commands, this one passes the PID
                                    // entries collected above to the PID page.
                                    await page.Navigation.PushAsync(new PidInfoPage(jobcard, null, null, PreConditionsteppidList, type, TestStepCount));
                                    page.Navigation.RemovePage(page);
                                    break;

                                default:
                                    break;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same ordering and first-step dispatch with the name Battery Test, but looks
        /// up no PID entries.
        /// </summary>
        public ICommand BatteryTestCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    // Runs the whole flow on the main thread, since the overlay, the alert and the
                    // navigation calls all touch the UI.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        try
                        {
                            using (var dialog = UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))  //This is to show loading dilaog
                            {
                                await Task.Delay(200);
                                List<BAPreCondResult> SelectTest = new List<BAPreCondResult>();
                                for (int COUNT = 0; COUNT < PreconditionList.Count; COUNT++)
                                {
                                    SelectTest.Add(new BAPreCondResult
                                    {
                                        id = PreconditionList[COUNT].id,
                                        battery_voltage = PreconditionList[COUNT].battery_voltage,
                                        status = PreconditionList[COUNT].status,
                                        symptom_name = PreconditionList[COUNT].symptom_name,
                                        battery_test_step = PreconditionList[COUNT].battery_test_step.OrderBy(x => x.step_priority).ToList()
                                    });

                                }
                                Console.WriteLine(SelectTest);
                                var TestStepCount = 0;
                                // When no "Battery Test" definition matches, type is null and the
                                // user is told that the test is not available.
                                var type = SelectTest.FirstOrDefault(x => x.symptom_name == "Battery Test");
                                if (type == null)
                                {
                                    // The overlay is hidden before the alert appears, as in the
                                    // other test commands.
                                    dialog.Dispose();
                                    await UserDialogs.Instance.AlertAsync("Battery Test is not available for this battery voltage.");
                                    return;
                                }

                                ObservableCollection<BatteryTestStep> step = new ObservableCollection<BatteryTestStep>();

                                foreach (var item in type.battery_test_step)
                                {
                                    step.Add(item);
                                }

                                // As in the other test commands, an empty step list or an unknown
                                // step type leaves the user on this page without a message.
                                switch (step.FirstOrDefault().step_type)
                                {
                                    case "Manual Info":
                                        await page.Navigation.PushAsync(new ManualInfo(jobcard, "Battery Test", type, TestStepCount));
                                        page.Navigation.RemovePage(page);
                                        break;

                                    case "Precondition":
                                        await page.Navigation.PushAsync(new PreconditionPage(jobcard, "Battery Test", type, TestStepCount));
                                        page.Navigation.RemovePage(page);
                                        break;

                                    case "Result":
                                        // BatteryTestPage takes three leading optional arguments,
                                        // and all three are null when the first step is a Result
                                        // step.
                                        await page.Navigation.PushAsync(new BatteryTestPage(jobcard, null, null, null, type, TestStepCount));
                                        page.Navigation.RemovePage(page);
                                        break;
                                    case "PID":
                                        // No PID entries are gathered for the battery test, so the
                                        // PID page receives null for the list.
                                        await page.Navigation.PushAsync(new PidInfoPage(jobcard, null, null, null, type, TestStepCount));
                                        page.Navigation.RemovePage(page);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    });
                });
            }
        }

    }
}
