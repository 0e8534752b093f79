/*
 * Handles the events of the job card creation page. The Continue handler checks the chassis
 * number. In battery-analyser mode it also checks the battery fields, Bluetooth and location. It
 * then looks up a job card by name. If one exists, it posts a new session for it; if not, it
 * creates a job card with its session. Either path ends with one JobcardModel holding one session,
 * which is passed to the dongle connection page or the Bluetooth device list page. The tap
 * handlers open one of two popups and write the chosen value back into a battery field; PopupType
 * tells the shared list which field to fill.
 */
namespace BeldaRen.View.Jobcard
{
    using BeldaRen.Controls;
    using BeldaRen.Factory;
    using BeldaRen.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Torronix.Apis.Logging;
    using Torronix.Apis.Security;
    using Torronix.Apis.Security.Jwt;
    using Torronix.Apis.Security.Users;
    using BeldaRen.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Android.Bluetooth;
    using Android.Content;
    using Android.App;
    using BeldaRen.View.ConnectDongle;
    using BeldaRen.Model.ServerModels;
    using BeldaRen.Model;
    using BeldaRen.View.BatteryAnalyser;
    using BeldaRen.Views;

    public partial class CreateJobCardPage : BasePage
    {
        private void BtnContinue_Clicked(object sender, EventArgs e)
        {
            // Created outside the main-thread lambda and captured by it. It is filled in one of
            // the two branches below, then replaced at the end by the session that goes to the
            // next page.
            var jobCardSession = new JobCardSession();
            // The click handler returns at once, and the rest runs on the UI thread. Every failure
            // inside, including null or too-short text, ends in the catch block below, which shows
            // the exception message as an alert.
            Device.BeginInvokeOnMainThread(async () =>
            {
                
                try
                {
                    // Only the length is checked, so any 17 characters pass. The fixed length is
                    // also what makes Substring(11, 6) below valid: 11 + 6 = 17, so it takes
                    // exactly the last six characters.
                    if (txtChassisNo.Text.Length == 17)
                    {

                        // When licence data is missing, the else branch at the end only fills in
                        // the job card name and sends no request.
                        if (App.licences != null)
                        {
                            // Without the DMS job card licence, the name used for the lookup is
                            // built as ddMMyy plus the last six chassis characters. For example,
                            // chassis ABCDEFGHIJK123456 gives the date digits followed by 123456,
                            // twelve characters in all. With the licence, the user's typed name is
                            // used.
                            if (!App.licences.dms_job_card)
                            {
                                txtModelNumber.Text = DateTime.Now.ToString("dd") + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yy") + txtChassisNo.Text.Substring(11, 6);
                            }
                            // The battery fields are checked in a fixed order. The first empty one
                            // shows its alert and ends the click, so the user fixes one field per
                            // attempt.
                            if (IsBA_Jobcard)
                            {
                                if (string.IsNullOrEmpty(BattName.Text)) { await DisplayAlert("Alert", "Please select or Add Battry Name", "OK"); return; }
                                if (string.IsNullOrEmpty(BattVoltage.Text)) { await DisplayAlert("Alert", "Please select Battery Voltage", "OK"); return; }
                                if (string.IsNullOrEmpty(BattPos.Text)) { await DisplayAlert("Alert", "Please select Battery Inside or Outside Position", "OK"); return; }
                                if (string.IsNullOrEmpty(BattType.Text)) { await DisplayAlert("Alert", "Please select Battery Type", "OK"); return; }
                                if (string.IsNullOrEmpty(RatedValue.Text)) { await DisplayAlert("Alert", "Please enter rated value", "OK"); return; }

                                var btAdapter = BluetoothAdapter.DefaultAdapter;
                                var isLocationEnable = DependencyService.Get<ILocation>().IsLocationServiceEnabled();

                                // Set before the Bluetooth and location checks, so it stays "BA"
                                // even when one of those checks ends the click early.
                                App.ConnectedVia = "BA";

                                // Bluetooth is checked before location, so at most one prompt
                                // appears per click. Both branches return whatever the answer is,
                                // so after changing a setting the user must tap Continue again.
                                if (!btAdapter.IsEnabled)
                                {
                                    var answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Please Enable Bluetooth?", "Yes", "No");
                                    if (answer)
                                    {
                                        await OpenBluetoothSettings();
                                    }
                                    return;
                                }
                                else if (!isLocationEnable)
                                {
                                    var answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Please Enable Location?", "Yes", "No");
                                    if (answer)
                                    {
                                        // Opens the location settings through the platform
                                        // service, the same service that gave the enabled flag
                                        // above.
                                        DependencyService.Get<ILocation>().OpenLocationSetting();
                                    }
                                    return;
                                }
                            }
                            // The short delay yields to the UI loop, so the loading state can show
                            // before the MAC lookup and the network calls run.
                            Working = true;
                            WorkingStatusText = "Loading...";
                            await Task.Delay(100);
                            // An empty or null MAC address is sent as "NA" in both requests below.
                            MacId = DependencyService.Get<IDeviceMacAddress>().GetMacAddress();
                            MainResultClass MainCreateJobCard = new MainResultClass();
                            // Looks up job cards whose name matches the name field. A non-empty
                            // result means the job card already exists, and only a new session is
                            // created, for the first match.
                            var GettedExistJobCard = await services.GetExistJobCard(App.JwtToken, txtModelNumber.Text);
                            if (GettedExistJobCard != null && GettedExistJobCard.Any())
                            {
                                // The battery fields are sent in both modes. Outside
                                // battery-analyser mode they carry whatever the fields hold, and
                                // is_battery_analyzer marks which mode applies. The standard is
                                // always "CCA".
                                PostJobCardSession postJobCardSession = new PostJobCardSession
                                {
                                    device_mac_id = string.IsNullOrEmpty(MacId) ? "NA" : MacId,
                                    job_card = GettedExistJobCard[0].id,
                                    job_card_name = GettedExistJobCard[0].job_card_name,
                                    session_type = "regular",
                                    source = string.IsNullOrEmpty(Source) ? "gen" : Source,
                                    status = "new",
                                    vehicle_model_id = ModelId,
                                    battery_name = BattName.Text,
                                    battery_position = BattPos.Text,
                                    battery_standard = "CCA",
                                    battery_type = BattType.Text,
                                    battery_voltage = BattVoltage.Text,
                                    rated_value = RatedValue.Text,
                                    is_battery_analyzer = IsBA_Jobcard? "ACTIVE": "INACTIVE",
                                };
                                // Returns null when no session was created. That case shows an
                                // alert and ends the click without navigating.
                                var CreateSession = await services.PostJobCardSession(postJobCardSession, App.JwtToken, GettedExistJobCard[0].id);
                                if (CreateSession != null)
                                {
                                    #region Map Values to UpdateRunCardSession
                                    jobCardSession.session_id = CreateSession.session_id;
                                    jobCardSession.id = CreateSession.id;
                                    jobCardSession.status = CreateSession.status;
                                    jobCardSession.job_card_remote_session = CreateSession.job_card_remote_session;
                                    jobCardSession.automated_session = CreateSession.automated_session;
                                    jobCardSession.device = CreateSession.device;
                                    jobCardSession.device_dongle = CreateSession.device_dongle;
                                    jobCardSession.start_date = CreateSession.start_date;
                                    jobCardSession.session_type = CreateSession.session_type;
                                    jobCardSession.source = CreateSession.source;
                                    jobCardSession.user = CreateSession.user;
                                    jobCardSession.vehicle_model = CreateSession.vehicle_model;
                                    jobCardSession.end_date = CreateSession.end_date;
                                    jobCardSession.battery_name = CreateSession.battery_name;
                                    jobCardSession.battery_voltage = CreateSession.battery_voltage;
                                    jobCardSession.battery_position = CreateSession.battery_position;
                                    jobCardSession.battery_type = CreateSession.battery_type;
                                    jobCardSession.battery_standard = CreateSession.battery_standard;
                                    jobCardSession.rated_value = CreateSession.rated_value;
                                    jobCardSession.is_battery_analyzer = CreateSession.is_battery_analyzer;
                                    #endregion
                                    // Later overwritten at the common exit with the same session
                                    // id, taken from the model built below.
                                    App.SessionId = CreateSession.id;
                                    JobCard jobCard = new JobCard();
                                    // Each pass overwrites the same object, so after the loop
                                    // jobCard holds the last match's values. With a single match,
                                    // that is the card the session was posted to.
                                    foreach(var item in GettedExistJobCard)
                                    {
                                        jobCard.id = item.id;
                                        jobCard.job_card_name = item.job_card_name;
                                        jobCard.status = item.status;
                                        jobCard.fert_code = item.fert_code;
                                        jobCard.vehicle_segment = item.vehicle_segment;
                                        jobCard.vehicle_model = item.vehicle_model;
                                        jobCard.vehicle_model_id = item.vehicle_model_id;
                                        jobCard.chasis_id = item.chasis_id;
                                        jobCard.registration_no = item.registration_no;
                                        jobCard.km_covered = item.km_covered;
                                        jobCard.complaints = item.complaints;
                                        jobCard.created_by = item.created_by;
                                        jobCard.created = item.created;
                                        jobCard.modified = item.modified;
                                    }

                                    // Wraps the new session and its job card in the same shape
                                    // that SendJobCard returns. This lets the common code after
                                    // both branches read job_card_session[0] in either case.
                                    MainCreateJobCard.CreateJobcard = new JobcardModel
                                    {
                                        job_card_session = new List<JobCardSession>()
                                        {
                                            new JobCardSession
                                            {
                                                automated_session = CreateSession.automated_session,
                                                device = CreateSession.device,
                                                device_dongle = CreateSession.device_dongle,
                                                end_date = CreateSession.end_date,
                                                id = CreateSession.id,
                                                job_card_remote_session = CreateSession.job_card_remote_session,
                                                session_id = CreateSession.session_id,
                                                session_type = CreateSession.session_type,
                                                source = CreateSession.source,
                                                start_date = CreateSession.start_date,
                                                status = CreateSession.status,
                                                user = CreateSession.user,
                                                vehicle_model = CreateSession.vehicle_model,
                                                job_card = jobCard,
                                                battery_name = CreateSession.battery_name,
                                                battery_voltage = CreateSession.battery_voltage,
                                                battery_position = CreateSession.battery_position,
                                                battery_type = CreateSession.battery_type,
                                                battery_standard = CreateSession.battery_standard,
                                                rated_value = CreateSession.rated_value,
                                                is_battery_analyzer = CreateSession.is_battery_analyzer,
                                            }
                                        }
                                    };
                                }
                                else
                                {
                                    DisplayAlert("Alert", "Jobcard session not created", "OK");
                                    return;
                                }
                            }
                            else
                            {
                                // The name is rebuilt from the date and chassis here whatever the
                                // licence, so a newly created job card always gets the generated
                                // name, replacing any typed one.
                                txtModelNumber.Text = DateTime.Now.ToString("dd") + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yy") + txtChassisNo.Text.Substring(11, 6);
                                SendJobcardData jobcardData = new SendJobcardData
                                {
                                    chasis_id = txtChassisNo.Text,
                                    complaints = txtComplaints.Text,
                                    date = DateTime.Now.ToString(),
                                    engine_no = txtEngineNo.Text,
                                    km_covered = txtKMSCoveredNo.Text,
                                    vehicle_model_id = ModelId,
                                    model = txtModel.Text,
                                    VehModDes = "test",
                                    status = "new",
                                    job_card_name = txtModelNumber.Text,
                                    submodel = "Na",
                                    vehicle_segment = "Na",
                                    job_card_status = "new",
                                    device_mac_id = string.IsNullOrEmpty(MacId)? "NA" : MacId,
                                    fert_code = "1233",
                                    registration_no = txtRegNo.Text,
                                    session_type = "regular",
                                    source = string.IsNullOrEmpty(Source) ? "gen" : Source,
                                    battery_name = BattName.Text,
                                    battery_position = BattPos.Text,
                                    battery_standard = "CCA",
                                    battery_type = BattType.Text,
                                    battery_voltage = BattVoltage.Text,
                                    rated_value = RatedValue.Text,
                                    is_battery_analyzer = IsBA_Jobcard ? "ACTIVE" : "INACTIVE",
                                };
                                // The result carries either CreateJobcard, on success, or
                                // SameJobcard, when the server reports a job card with the same
                                // name. The else branch below handles the second case.
                                MainCreateJobCard = await services.SendJobCard(jobcardData);
                                if(MainCreateJobCard.CreateJobcard != null)
                                {
                                    #region Map Values to UpdateRunCardSession
                                    // Assumes the created job card has at least one session. An
                                    // empty session list throws here, and the catch shows the
                                    // message.
                                    jobCardSession.session_id = MainCreateJobCard.CreateJobcard.job_card_session[0].session_id;
                                    // In this branch both id and status come from the job card
                                    // itself, not from its session. The same choice is repeated in
                                    // the rebuilt model below.
                                    jobCardSession.id = MainCreateJobCard.CreateJobcard.id;
                                    jobCardSession.status = MainCreateJobCard.CreateJobcard.status;
                                    jobCardSession.job_card = MainCreateJobCard.CreateJobcard.job_card_session[0].job_card;
                                    jobCardSession.job_card_remote_session = MainCreateJobCard.CreateJobcard.job_card_session[0].job_card_remote_session;
                                    jobCardSession.automated_session = MainCreateJobCard.CreateJobcard.job_card_session[0].automated_session;
                                    jobCardSession.device = MainCreateJobCard.CreateJobcard.job_card_session[0].device;
                                    jobCardSession.device_dongle = MainCreateJobCard.CreateJobcard.job_card_session[0].device_dongle;
                                    jobCardSession.start_date = MainCreateJobCard.CreateJobcard.job_card_session[0].start_date;
                                    jobCardSession.session_type = MainCreateJobCard.CreateJobcard.job_card_session[0].session_type;
                                    jobCardSession.source = MainCreateJobCard.CreateJobcard.job_card_session[0].source;
                                    jobCardSession.user = MainCreateJobCard.CreateJobcard.job_card_session[0].user;
                                    jobCardSession.vehicle_model = MainCreateJobCard.CreateJobcard.job_card_session[0].vehicle_model;
                                    jobCardSession.end_date = MainCreateJobCard.CreateJobcard.job_card_session[0].end_date;
                                    jobCardSession.battery_name = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_name;
                                    jobCardSession.battery_voltage = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_voltage;
                                    jobCardSession.battery_position = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_position;
                                    jobCardSession.battery_type = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_type;
                                    jobCardSession.battery_standard = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_standard;
                                    jobCardSession.rated_value = MainCreateJobCard.CreateJobcard.job_card_session[0].rated_value;
                                    jobCardSession.is_battery_analyzer = MainCreateJobCard.CreateJobcard.job_card_session[0].is_battery_analyzer;
                                    #endregion
                                    App.SessionId = MainCreateJobCard.CreateJobcard.id;

                                    // The whole initializer runs before the assignment, so every
                                    // MainCreateJobCard.CreateJobcard read inside it still sees
                                    // the server's response. The new model keeps only the one
                                    // session, so any other job card fields from the response are
                                    // dropped.
                                    MainCreateJobCard.CreateJobcard = new JobcardModel
                                    {
                                        job_card_session = new List<JobCardSession>
                                        {
                                            new JobCardSession
                                            {
                                              automated_session = MainCreateJobCard.CreateJobcard.job_card_session[0].automated_session,
                                              device = MainCreateJobCard.CreateJobcard.job_card_session[0].device,
                                              device_dongle = MainCreateJobCard.CreateJobcard.job_card_session[0].device_dongle,
                                              end_date = MainCreateJobCard.CreateJobcard.job_card_session[0].end_date,
                                              id = MainCreateJobCard.CreateJobcard.id,
                                              job_card = MainCreateJobCard.CreateJobcard.job_card_session[0].job_card,
                                              job_card_remote_session = MainCreateJobCard.CreateJobcard.job_card_session[0].job_card_remote_session,
                                              session_id = MainCreateJobCard.CreateJobcard.job_card_session[0].session_id,
                                              session_type = MainCreateJobCard.CreateJobcard.job_card_session[0].session_type,
                                              source = MainCreateJobCard.CreateJobcard.job_card_session[0].source,
                                              start_date = MainCreateJobCard.CreateJobcard.job_card_session[0].start_date,
                                              status = MainCreateJobCard.CreateJobcard.status,
                                              user = MainCreateJobCard.CreateJobcard.job_card_session[0].user,
                                              vehicle_model = MainCreateJobCard.CreateJobcard.job_card_session[0].vehicle_model,
                                              battery_name = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_name,
                                              battery_position = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_position,
                                              battery_standard = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_standard,
                                              battery_type = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_type,
                                              battery_voltage = MainCreateJobCard.CreateJobcard.job_card_session[0].battery_voltage,
                                              rated_value = MainCreateJobCard.CreateJobcard.job_card_session[0].rated_value,
                                              is_battery_analyzer = MainCreateJobCard.CreateJobcard.job_card_session[0].is_battery_analyzer,
                                            }
                                        }
                                    };
                                }
                                else
                                {
                                    // A name clash shows the first entry of the returned job card
                                    // names and ends the click. Any other failure shows the
                                    // generic message.
                                    if(MainCreateJobCard.SameJobcard != null)
                                    {
                                        DisplayAlert("Alert", MainCreateJobCard.SameJobcard.job_card_name.FirstOrDefault(), "OK");
                                        return;
                                    }
                                    else 
                                    {
                                        DisplayAlert("Alert", "Jobcard session not created", "OK");
                                        return;
                                    }
                                }                                
                            }
                            if (MainCreateJobCard.CreateJobcard == null)
                            {
                                App.IsOffline = false;
                                DisplayAlert("Alert", "Jobcard session not created", "OK");
                            }
                            else
                            {
                                // In the new job card branch, this session id equals the job
                                // card's id, because the rebuilt session copied CreateJobcard.id.
                                App.SessionId = MainCreateJobCard.CreateJobcard.job_card_session[0].id;
                                App.IsOffline = false;
                                // The next page receives this session object, not the
                                // jobCardSession filled field by field above.
                                jobCardSession = MainCreateJobCard.CreateJobcard.job_card_session[0];

                                // Without battery-analyser mode, the flow connects a dongle, which
                                // needs the full set of services. In battery-analyser mode, it
                                // goes to the Bluetooth device list with only the JWT storage,
                                // user and session.
                                if (!IsBA_Jobcard)
                                {
                                    await Navigation.PushAsync(new ConnectDonglePage(jwtStorage, deviceIdReader, loginStarter, serviceFactory, log, user, jobCardSession));
                                }
                                else
                                {
                                    await Navigation.PushAsync(new BluetoothDevicesListPage(jwtStorage, user, jobCardSession));
                                }
                            }
                            // The finally block clears this flag too, including on the early
                            // returns above, which skip this line.
                            Working = false;

                        }
                        else
                        {
                            // Only fills in the generated name when licence data is missing; the
                            // click ends without any request or navigation.
                            txtModelNumber.Text = DateTime.Now.ToString("dd") + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yy") + txtChassisNo.Text.Substring(11, 6);
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert", "You must enter 17 digit chassis number", "OK");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the flow ends here. The raw exception message is shown, and
                    // the loading flag is cleared.
                    await DisplayAlert("Alert", ex.Message, "OK");
                    Working = false;
                }
                finally
                {
                    Working = false;
                }
            });
        }
        /// <summary>
        /// Holds the battery field that the shared list popup fills. It is set by the voltage,
        /// position and type handlers and read by TapGestureRecognizer_Tapped. The name popup has
        /// its own list and does not use it.
        /// </summary>
        private string PopupType { get; set; }
        /// <summary>
        /// Shows the battery-name popup and hides the shared one. It locks RatedValue, because
        /// picking a listed battery fills the rated value from that battery's CCA amps. Adding a
        /// custom name unlocks it again.
        /// </summary>
        private void BatteryNameTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PopupTitle.Text = "Battery Name";
                PopupNameList.ItemsSource = BattNameList;
                IsNamePopUpVisible.IsVisible = true;
                IsPopUpVisible.IsVisible = false;
                RatedValue.IsEnabled = false;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Points the shared popup at the voltage list and records "BattVoltage", so the next pick
        /// writes into BattVoltage.
        /// </summary>
        private void BatteryVoltageTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PopupTitle_.Text = "Battery Voltage";
                PopupType = "BattVoltage";
                PopupList.ItemsSource = BattVoltageList;
                IsNamePopUpVisible.IsVisible = false;
                IsPopUpVisible.IsVisible = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Points the shared popup at the position list and records "BattPos" as the field the next
        /// pick fills.
        /// </summary>
        private void BatteryPositionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PopupTitle_.Text = "Battery Position";
                PopupType = "BattPos";
                PopupList.ItemsSource = BattPosList;
                IsNamePopUpVisible.IsVisible = false;
                IsPopUpVisible.IsVisible = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Points the shared popup at the type list and records "BattType" as the field the next
        /// pick fills.
        /// </summary>
        private void BatteryTypeTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PopupTitle_.Text = "Battery Type";
                PopupType = "BattType";
                PopupList.ItemsSource = BattTypeList;
                IsNamePopUpVisible.IsVisible = false;
                IsPopUpVisible.IsVisible = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when an entry in the battery-name list is tapped. The tapped Grid's BindingContext
        /// is the chosen BatteryModelList, whose Name and CCAamps fill the name and rated value.
        /// Any other sender or binding leaves the fields and popups unchanged.
        /// </summary>
        private void TestStandardTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var Data = sender as Grid;
                if (Data != null)
                {
                    BatteryModelList Modeldata = Data.BindingContext as BatteryModelList;
                    if (Modeldata != null)
                    {
                        BattName.Text = Modeldata.Name;
                        RatedValue.Text = Modeldata.CCAamps;
                        RatedValue.IsEnabled = false;
                        IsNamePopUpVisible.IsVisible = false;
                        IsPopUpVisible.IsVisible = false;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Hides both popups without changing any field, so earlier selections stay as they were.
        /// </summary>
        private void ClosePopup_Clicked(object sender, EventArgs e)
        {
            IsNamePopUpVisible.IsVisible = false;
            IsPopUpVisible.IsVisible = false;
        }

        /// <summary>
        /// Takes a typed battery name that is not in the list. The other battery fields are
        /// cleared, because they may belong to an earlier listed battery. RatedValue is unlocked,
        /// since no list entry supplies a CCA value.
        /// </summary>
        private void AddotherBatteryName_Tapped(object sender, EventArgs e)
        {
            try
            {
                BattName.Text = NewBatteryName.Text;
                BattVoltage.Text = "";
                RatedValue.Text = "";
                BattPos.Text = "";
                BattType.Text = "";
                RatedValue.IsEnabled = true;

                IsNamePopUpVisible.IsVisible = false;
                IsPopUpVisible.IsVisible = false;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs when an entry in the shared list popup is tapped; each entry's BindingContext is a
        /// plain string. A PopupType that matches no case writes nothing, but the popups still
        /// close.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var Data = sender as Grid;
                if (Data != null)
                {
                    string Modeldata = Data.BindingContext as string;
                    if (Modeldata != null)
                    {
                        switch (PopupType)
                        {
                            case "BattVoltage":
                                BattVoltage.Text = Modeldata;
                                break;
                            case "BattPos":
                                BattPos.Text = Modeldata;
                                break;
                            case "BattType":
                                BattType.Text = Modeldata;
                                break;
                        }
                        IsNamePopUpVisible.IsVisible = false;
                        IsPopUpVisible.IsVisible = false;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the Android Bluetooth settings screen. The NewTask flag is needed because the
        /// activity is started from the application context, not from an activity. There is no
        /// await, so the task is already complete when the method returns.
        /// </summary>
        private async Task OpenBluetoothSettings()
        {
            var intent = new Intent();
            intent.SetAction(global::Android.Provider.Settings.ActionBluetoothSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }
    }
}
