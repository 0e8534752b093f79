/*
 * Code-behind for a hub page whose buttons open the advanced diagnostic, fault list and live
 * parameter pages, or send a remote diagnostic request. The constructor stores the injected
 * dependencies and the job card session. The handlers pass these on, together with serviceFactory,
 * vdaProduct, physicalProduct and user, which the handlers use but this class does not declare.
 * The remote diagnostic handler flattens the last fault lists of four ECUs held in App.GlDTCModel
 * into DTC records and posts them with job card and contact details through ApiServices. It then
 * shows the returned case id, or the raw response, in an in-page alert panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.FaultM;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.View.AdvanceDiagnostic;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DTC = BeldaRen.Model.DTC;

namespace BeldaRen.View.BS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BsPage : BasePage
    {

        /// <summary>
        /// Passed on to the fault list and live parameter pages, and read by the remote diagnostic
        /// request. Its job_card may be null, in which case the request carries a null job card
        /// number and empty remarks.
        /// </summary>
        JobCardSession jobCardSession = null;
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Same user as the one given to the base constructor; kept here to build the contact
        /// person text, e.g. Username "name" and UserId 42 give "name ( 42 )".
        /// </summary>
        private Torronix.Apis.Security.Users.User LoginUser { get; set; }

        /// <summary>
        /// Used only by the remote diagnostic handler to post the request.
        /// </summary>
        ApiServices services;
        private BSViewModel viewModel;

        public BsPage(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader,
        ILoginStarter loginStarter, IActivityScheduler activityScheduler, 
        Factory.IServiceFactory serviceFactory, 
        Torronix.Apis.Domain.Products.Product vdaProduct, 
        Torronix.Apis.Domain.Products.Product physicalProduct, Torronix.Apis.Security.Users.User user ,JobCardSession jobCardSession):base(serviceFactory, vdaProduct,user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                // The view model is created before any handler can run.
                BindingContext = viewModel = new BSViewModel();
                this.jwtStorage = jwtStorage;
                this.deviceIdReader = deviceIdReader;
                this.jobCardSession = jobCardSession;
                this.loginStarter = loginStarter;
                this.activityScheduler = activityScheduler;
                services = new ApiServices();


                LoginUser = user;

              
            }
            catch (Exception _ex)
            {

            }
           
        }

        /// <summary>
        /// Advanced diagnostics open only when a remote host answers on port 80 within 5000 ms;
        /// otherwise an offline alert is shown and no navigation happens.
        /// </summary>
        private async void BtnAdvanceDiagnostic_Clicked(object sender, EventArgs e)
        {
            if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", port: 80, msTimeout: 5000))
            {
                await Navigation.PushAsync(new AdvanceDiagnosticPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
            }
            else
            {
                await DisplayAlert("Alert", "Device is in offline mode.", "Ok");
            }
        }
        private async void BtnFault_Clicked(object sender, EventArgs e)
        {
            // Receives the full set of dependencies, including the job card session, so that the
            // fault list can work against the same job card.
            await Navigation.PushAsync(new FaultList.FaultListPage(jwtStorage, deviceIdReader, loginStarter, activityScheduler,vdaProduct, physicalProduct, serviceFactory, user,jobCardSession));
        }
        private async void BtnLiveParameter_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ParameterListPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, jobCardSession));
        }

        /// <summary>
        /// Pops the current page without awaiting the navigation task.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
             Navigation.PopAsync();
        }

        private async void BtnRemoteDiagnostic_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Setting Working with status text and yielding for 100 ms lets the busy state be
                // drawn before the fault lists are built.
                Working = true;
                WorkingStatusText = "Reading faults ...";
                await Task.Delay(100);

                // One counter runs across all four lists in the order EMS, IECU, ACM, TGW2. With
                // two EMS faults and one IECU fault, the remarks are DTCRemark1 and DTCRemark2 for
                // EMS and DTCRemark3 for IECU.
                int i = 1;
                List<DTC> newDTC = new List<DTC>();
                for (int j = 0; j < App.GlDTCModel.Last_EmsFaultList.Count(); j++)
                {
                    // Each fault becomes one DTC: failure name as code, status, description and
                    // first occurrence time, tagged with the ECU label of its list.
                    newDTC.Add(new DTC() { DTCcode = App.GlDTCModel.Last_EmsFaultList[j].Identifier.FailureName, DTCstatus = App.GlDTCModel.Last_EmsFaultList[j].FaultStatus.Status, DTCDescription = App.GlDTCModel.Last_EmsFaultList[j].Identifier.Discription, DTCRemarks = "DTCRemark" + i, DTCEUC = "EMS", DTCRecordedTime = App.GlDTCModel.Last_EmsFaultList[j].FaultExtendedData.FirstOccurence });
                    i++;
                }
                for (int l = 0; l < App.GlDTCModel.Last_IecuFaultList.Count(); l++)
                {
                    newDTC.Add(new DTC() { DTCcode = App.GlDTCModel.Last_IecuFaultList[l].Identifier.FailureName, DTCstatus = App.GlDTCModel.Last_IecuFaultList[l].FaultStatus.Status, DTCDescription = App.GlDTCModel.Last_IecuFaultList[l].Identifier.Discription, DTCRemarks = "DTCRemark" + i, DTCEUC = "IECU", DTCRecordedTime = App.GlDTCModel.Last_IecuFaultList[l].FaultExtendedData.FirstOccurence });
                    i++;
                }
                for (int m = 0; m < App.GlDTCModel.Last_AcmFaultList.Count(); m++)
                {
                    newDTC.Add(new DTC() { DTCcode = App.GlDTCModel.Last_AcmFaultList[m].Identifier.FailureName, DTCstatus = App.GlDTCModel.Last_AcmFaultList[m].FaultStatus.Status, DTCDescription = App.GlDTCModel.Last_AcmFaultList[m].Identifier.Discription, DTCRemarks = "DTCRemark" + i, DTCEUC = "ACM", DTCRecordedTime = App.GlDTCModel.Last_AcmFaultList[m].FaultExtendedData.FirstOccurence });
                    i++;
                }
                for (int n = 0; n < App.GlDTCModel.Last_Tgw2FaultList.Count(); n++)
                {
                    newDTC.Add(new DTC() { DTCcode = App.GlDTCModel.Last_Tgw2FaultList[n].Identifier.FailureName, DTCstatus = App.GlDTCModel.Last_Tgw2FaultList[n].FaultStatus.Status, DTCDescription = App.GlDTCModel.Last_Tgw2FaultList[n].Identifier.Discription, DTCRemarks = "DTCRemark" + i, DTCEUC = "TGW2", DTCRecordedTime = App.GlDTCModel.Last_Tgw2FaultList[n].FaultExtendedData.FirstOccurence });
                    i++;
                }

                // The request carries the job card name, the contact person and App.UserContactNo.
                // The job card complaints go in as remarks, or an empty string without a job card.
                // The DTC list sits under data.
                NeedHelpPostModel Diagnosticmodel = new NeedHelpPostModel
                {
                    password = "<password>",
                    jcno = jobCardSession.job_card?.job_card_name,
                    ContactPerson = LoginUser.Username + " ( " + LoginUser.UserId + " )",
                    ContactNo = App.UserContactNo,
                    Remarks = jobCardSession.job_card != null ? jobCardSession.job_card.complaints : string.Empty,
                    data = new Data
                    {
                        DTC_details = newDTC
                    },

                };

                var jsonFltSTatus = JsonConvert.SerializeObject(Diagnosticmodel, Newtonsoft.Json.Formatting.Indented);

                // The service returns the raw response text, which is only inspected as a string
                // here.
                var result = await services.DiagnosticService(Diagnosticmodel);
                // Success is judged by the substring "Success" in the text. Only then is the text
                // parsed as dynamic JSON and its CaseId read. Otherwise the raw text, possibly
                // null or empty, is shown as the alert message.
                if (!string.IsNullOrEmpty(result) && result.Contains("Success"))
                {
                    dynamic _reponse = JsonConvert.DeserializeObject<object>(result);
                    Working = false;
                    alert.IsVisible = true;
                    txt.Text = "Case ID " + _reponse.CaseId + " has been registered.\nUptime team will connect you shortly.";
                }
                else
                {
                    Working = false;
                    alert.IsVisible = true;
                    txt.Text = result;
                }


            }
            catch (Exception ex)
            {
                // Any exception, such as a failed request or a missing fault list, clears the busy
                // state and shows a generic alert instead of the panel.
                Working = false;
                await DisplayAlert("Alert", "Unable to send diagnostic request.", "Ok");
            }
        }
        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            // Closing goes through the platform implementation of ICloseApplication resolved from
            // DependencyService.
            DependencyService.Get<ICloseApplication>().closeApplication();
            await Navigation.PushAsync(new AdvanceDiagnosticPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
           Navigation.PopAsync();

        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            // Closes the application through the platform service, without any navigation.
            DependencyService.Get<ICloseApplication>().closeApplication();
        }
        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            // Hides the result panel before returning to the previous page, so the message does
            // not stay visible if the page is shown again.
            alert.IsVisible = false;
            await Navigation.PopAsync();
        }
    }
}
