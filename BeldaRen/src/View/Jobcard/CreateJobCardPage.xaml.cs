/*
 * Lets a technician start a job card by choosing a vehicle model from a popup and entering an
 * existing job card number, which fills the vehicle fields from one of two server lookups. The
 * constructor wires in the login and service dependencies it passes on to the popup, and it
 * subscribes to the popup's "ModelName" message to receive the chosen model. When the page is
 * opened for a battery job card, it also builds preset lists of battery voltage, position,
 * standard, type and model. Every input change re-runs the same seven-part check, and Continue is
 * enabled once all fields are filled and a real model is chosen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Jobcard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateJobCardPage : BasePage
    {
        /// <summary>
        /// Filled from the second element of the "ModelName" message, while the first element goes
        /// into txtModel for display.
        /// </summary>
        public string ModelId = string.Empty;
        public string JobCardSessionId = string.Empty;
        public string SelectedModelType;
        /// <summary>
        /// Set to "udaan", "eos" or "gen" by CheckJobCardTapped, depending on which lookup filled
        /// the vehicle fields.
        /// </summary>
        public string Source = string.Empty;
        public string MacId = string.Empty;

        /// <summary>
        /// Created once per page instance and shared by both job card lookups.
        /// </summary>
        private ApiServices services;
        private IServiceFactory serviceFactory;
        private Torronix.Apis.Security.Users.User user;
        private readonly Torronix.Apis.Security.Jwt.IJwtStorage jwtStorage;
        private readonly Torronix.Apis.Security.IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly Torronix.Apis.Logging.ILog log;

        /// <summary>
        /// Fixed by the constructor argument; it decides whether the battery lists are built and
        /// whether the IsBAJobcard section is shown.
        /// </summary>
        public bool IsBA_Jobcard;
        public List<string> BattVoltageList;
        public List<string> BattPosList;
        public List<string> BattStdList;
        public List<string> BattTypeList;
        /// <summary>
        /// Each entry pairs a battery name with its CCA rating, held as a string such as "600"
        /// rather than a number.
        /// </summary>
        public List<BatteryModelList> BattNameList;
        /// <summary>
        /// The login, device, service factory and user arguments are stored only so that
        /// ClickOnModel can pass them on to the model popup.
        /// </summary>
        public CreateJobCardPage(Torronix.Apis.Security.Jwt.IJwtStorage jwtStorage, Torronix.Apis.Security.IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, IServiceFactory _serviceFactory, Torronix.Apis.Logging.ILog log, Torronix.Apis.Security.Users.User _user, string ModelType,bool isBAJobcard)
        {
            InitializeComponent();
            services = new ApiServices();
            SelectedModelType = ModelType;
            this.jwtStorage = jwtStorage;
            this.deviceIdReader = deviceIdReader;
            this.loginStarter = loginStarter;
            this.log = log;
            serviceFactory = _serviceFactory;
            user = _user;
            IsBA_Jobcard = isBAJobcard;
            // When this is false, Init is never called, so all five battery lists stay null.
            if (IsBA_Jobcard)
            {
                Init();
                IsBAJobcard.IsVisible = true;
            }
            else
            {
                IsBAJobcard.IsVisible = false;
            }
            // The message is expected to carry a two-element array, with the display text first
            // and the model id second; a shorter array would throw on arg[1].
            MessagingCenter.Subscribe<ModelListPopupPage, string[]>(this, "ModelName", (sender, arg) =>
            {
                txtModel.Text = arg[0];
                ModelId = arg[1];
                box.IsVisible = false;
                // The same check that the TextChanged handlers use, needed here because setting
                // txtModel.Text does not pass through any of those handlers.
                if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
               && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
               && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
              && !txtModel.Text.Contains("Select Model.."))
                {
                    BtnContinue.IsEnabled = true;
                }

            });

            // With no licence data, txtModel1 is shown; with licence data, it is hidden only when
            // dms_job_card is true.
            if (App.licences != null)
            {
                if (App.licences.dms_job_card)
                {
                    txtModel1.IsVisible = false;
                }
                else
                {
                    txtModel1.IsVisible = true;

                }
            }
            else
            {
                txtModel1.IsVisible = true;
            }
        }

        /// <summary>
        /// Fills the fixed battery choices, for example three voltages and two positions, with
        /// single-entry lists for standard and type.
        /// </summary>
        private void Init()
        {
            BattVoltageList = new List<string>()
            {
                "6V","12V","24V"
            };
            BattPosList = new List<string>()
            {
                "In-Vehicle","Out-Of-Vehicle"
            };
            BattStdList = new List<string>()
            {
                "CCA"
            };
            BattTypeList = new List<string>()
            {
                "Ordinary Battery"
            };
            // Seven preset models, each with its CCA value; two share a maker prefix but differ in
            // rating, such as 600 against 720.
            BattNameList = new List<BatteryModelList>()
            {
                new BatteryModelList
                {
                    CCAamps= "600",
                    Name="EXIDE MHD1200"
                },
                new BatteryModelList
                {
                    CCAamps= "720",
                    Name="EXIDE MHD1300"
                },
                new BatteryModelList
                {
                    CCAamps= "785",
                    Name="EXIDE MHD1500"
                },
                new BatteryModelList
                {
                    CCAamps= "1050",
                    Name="EXIDE MHD1800"
                },
                new BatteryModelList
                {
                    CCAamps= "580",
                    Name="Exide MF100R."
                },
                new BatteryModelList
                {
                    CCAamps= "650",
                    Name="Amron 75D31R"
                },
                 new BatteryModelList
                {
                    CCAamps= "685",
                    Name="Amron"
                }
            };
        }
        /// <summary>
        /// Shows a fixed "Access Denied" alert and changes nothing on the page.
        /// </summary>
        async void ModelTapped(object sender, EventArgs e)
        {

            await DisplayAlert("Alert", "Access Denied", "OK");

        }

        /// <summary>
        /// Opens the model picker after a one-second busy indicator; the chosen model comes back
        /// through the "ModelName" subscription, not through a return value.
        /// </summary>
        void ClickOnModel(object sender, EventArgs e)
        {
            try
            {
                // The task is started but not awaited, so the try block ends at once and the
                // finally below runs before the delay has finished.
                var t = Task.Run(async () =>
                {
                    Working = true;
                    WorkingStatusText = "Loading...";
                    await Task.Delay(1000);
                    // Showing the overlay box and pushing the popup touch the UI, so they are
                    // moved back onto the main thread from the background task.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        box.IsVisible = true;

                        PopupNavigation.PushAsync(new ModelListPopupPage(jwtStorage, deviceIdReader, loginStarter, SelectedModelType, serviceFactory, user), true);
                        Working = false;

                    });
                });
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Because this runs right after the task is queued, the box set visible later
                // inside the task stays visible until the "ModelName" handler hides it.
                Working = false;
                box.IsVisible = false;
            }
        }

        /// <summary>
        /// Looks the entered job card up on the first server and falls back to the second; the
        /// Source tag and the vehicle fields reflect whichever lookup succeeds.
        /// </summary>
        async void CheckJobCardTapped(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Loading...";
                await Task.Delay(1000);
                // All steps after the delay run inside this main-thread callback, so the catch
                // below sees only errors from the code before it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                    if (string.IsNullOrEmpty(txtModelNumber.Text))
                    {
                        await DisplayAlert("Alert", "Please Enter UDAA /EOS Jobcard No.", "Ok");
                        return;
                    }
                    // The call is awaited before Result is read and the fields are filled.
                    var response = services.CheckJobCard(App.JwtToken, txtModelNumber.Text);
                    await response;
                    // A record only counts as found when it has a non-empty Vhvin, which goes into
                    // the chassis field.
                    if (response.Result.d != null && !string.IsNullOrEmpty(response.Result.d.Vhvin))
                    {
                        txtRegNo.Text = response.Result.d.RegNo;
                        txtChassisNo.Text = response.Result.d.Vhvin;
                        txtEngineNo.Text = response.Result.d.EngNo;
                        txtVehModel.Text = response.Result.d.VehMod;
                        txtKMSCoveredNo.Text = response.Result.d.KmsCover;
                        Source = "udaan";
                    }
                    else
                    {
                        // Reached both when the first server returns no record and when its record
                        // has an empty Vhvin.
                        var eosResponse = services.CheckJobCardSecondAPI(App.JwtToken, txtModelNumber.Text);
                        await eosResponse;
                        // Only the first item of the returned list is used; this source gives no
                        // engine number, so txtEngineNo must be typed in by hand before Continue
                        // can be enabled.
                        if (eosResponse.Result != null && eosResponse.Result.Count > 0)
                        {
                            txtRegNo.Text = eosResponse.Result[0].VehicleRegisterNumber;
                            txtChassisNo.Text = eosResponse.Result[0].ChassisNo;
                            txtEngineNo.Text = string.Empty;
                            txtVehModel.Text = eosResponse.Result[0].ModelNumber;
                            // The covered distance arrives as a non-string value and is converted
                            // for the text field.
                            txtKMSCoveredNo.Text = Convert.ToString(eosResponse.Result[0].KmCovered);
                            txtRegNo.Text = eosResponse.Result[0].VehicleRegisterNumber;
                            Source = "eos";
                        }
                        else
                        {
                            // When both lookups fail, the source becomes "gen", the alert is shown
                            // and every vehicle field and the complaint text are cleared, so the
                            // check below cannot pass.
                            Source = "gen";
                            await DisplayAlert("Alert", "Invalid Job Card Number.", "Ok");
                            txtRegNo.Text = string.Empty;
                            txtChassisNo.Text = string.Empty;
                            txtEngineNo.Text = string.Empty;
                            txtVehModel.Text = string.Empty;
                            txtKMSCoveredNo.Text = string.Empty;
                            txtRegNo.Text = string.Empty;
                            txtComplaints.Text = string.Empty;
                        }
                    }
                    // After a successful lookup, the complaint text still has to be typed, so this
                    // usually passes only when the complaint was entered before the lookup.
                    if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
                   && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
                   && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
                   && !txtModel.Text.Contains("Select Model.."))
                    {
                        BtnContinue.IsEnabled = true;
                    }
                    Working = false;
                    }
                    catch (Exception)
                    {
                        Working = false;
                    }

                });
            }
            catch (Exception ex)
            {
                Working = false;
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        /// Each of these TextChanged handlers repeats the same check; each disables the button and
        /// enables it again when the check passes. Example: with all six text fields filled but txtModel still reading
        /// "Select Model..", the check fails and the button stays disabled.
        /// </summary>
        private void txtRegNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnContinue.IsEnabled = false;
            if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
               && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
               && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
              && !txtModel.Text.Contains("Select Model.."))
            {
                BtnContinue.IsEnabled = true;
            }
        }

        private void txtChassisNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnContinue.IsEnabled = false;
            if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
              && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
              && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
              && !txtModel.Text.Contains("Select Model.."))
            {
                BtnContinue.IsEnabled = true;
            }
        }

        private void txtEngineNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnContinue.IsEnabled = false;
            if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
               && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
               && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
              && !txtModel.Text.Contains("Select Model.."))
            {
                BtnContinue.IsEnabled = true;
            }
        }

        private void txtVehModel_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnContinue.IsEnabled = false;
            if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
              && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
              && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
              && !txtModel.Text.Contains("Select Model.."))
            {
                BtnContinue.IsEnabled = true;
            }
        }

        private void txtKMSCoveredNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnContinue.IsEnabled = false;
            if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
               && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
               && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
              && !txtModel.Text.Contains("Select Model.."))
            {
                BtnContinue.IsEnabled = true;
            }
        }

        private void txtComplaints_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnContinue.IsEnabled = false;
            if (!string.IsNullOrEmpty(txtRegNo.Text) && !string.IsNullOrEmpty(txtChassisNo.Text)
             && !string.IsNullOrEmpty(txtEngineNo.Text) && !string.IsNullOrEmpty(txtVehModel.Text)
             && !string.IsNullOrEmpty(txtKMSCoveredNo.Text) && !string.IsNullOrEmpty(txtComplaints.Text)
            && !txtModel.Text.Contains("Select Model.."))
            {
                BtnContinue.IsEnabled = true;
            }
        }
    }
}
