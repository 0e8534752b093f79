/*
 * Button handlers for a diagnostics page, forming one part of a partial class. The
 * remote-diagnostic path reads the last fault lists of four units from App.GlDTCModel and merges
 * them into one list of DTC records. It wraps that list with job-card and login details in a
 * NeedHelpPostModel, posts it through services, and shows the reply in the shared alert panel. A
 * second path shows alert1, then BtnOk1_Clicked looks for a free online expert and files a remote
 * job card for the current jobCardSession. The other handlers pop or push pages, disconnect the
 * BLE link after a confirmation, or close the app, and the handlers share Working, alert, alert1
 * and txt as the busy flag and message area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeldaRen;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.FaultM;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.View.AdvanceDiagnostic;
using BeldaRen.View.BatteryAnalyser;
using BeldaRen.Views;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Torronix.Apis.Domain;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS
{
    public partial class BS6Page : BasePage
    {
        private async void BtnRemoteDiagnostic_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The busy state and status text are set before the 100 ms delay, which yields to
                // the UI so the indicator can appear before the fault lists are read and posted.
                Working = true;
                WorkingStatusText = "Reading faults ...";
                await System.Threading.Tasks.Task.Delay(100);

                Console.WriteLine(EmsFaultList);
                Console.WriteLine(iecuFaultList);
                Console.WriteLine(AcmFaultList);


                // The counter i is shared by all four loops and never reset. With 2 EMS faults and
                // 1 IECU fault, the remarks run DTCRemark1, DTCRemark2, DTCRemark3 across the
                // lists.
                int i = 1;
                List<DTC> dtc_details = new List<DTC>();

                // Each loop copies one fault list, in the fixed order EMS, IECU, ACM, TGW2, and
                // tags every entry with its unit in DTCEUC. Code and description come from the
                // fault's Identifier, status from FaultStatus, and the recorded time from the
                // first occurrence in FaultExtendedData.
                for (int j = 0; j < App.GlDTCModel.Last_EmsFaultList.Count(); j++)
                {
                    dtc_details.Add(new DTC()
                    {
                        DTCcode = App.GlDTCModel.Last_EmsFaultList[j].Identifier.FailureName,
                        DTCstatus = App.GlDTCModel.Last_EmsFaultList[j].FaultStatus.Status,
                        DTCDescription = App.GlDTCModel.Last_EmsFaultList[j].Identifier.Discription,
                        DTCRemarks = "DTCRemark" + i,
                        DTCEUC = "EMS",
                        DTCRecordedTime = App.GlDTCModel.Last_EmsFaultList[j].FaultExtendedData.FirstOccurence

                    });
                    i++;
                }
                for (int j = 0; j < App.GlDTCModel.Last_IecuFaultList.Count(); j++)
                {
                    dtc_details.Add(new DTC()
                    {
                        DTCcode = App.GlDTCModel.Last_IecuFaultList[j].Identifier.FailureName,
                        DTCstatus = App.GlDTCModel.Last_IecuFaultList[j].FaultStatus.Status,
                        DTCDescription = App.GlDTCModel.Last_IecuFaultList[j].Identifier.Discription,
                        DTCRemarks = "DTCRemark" + i,
                        DTCEUC = "IECU",
                        DTCRecordedTime = App.GlDTCModel.Last_IecuFaultList[j].FaultExtendedData.FirstOccurence

                    });
                    i++;
                }
                for (int j = 0; j < App.GlDTCModel.Last_AcmFaultList.Count(); j++)
                {
                    dtc_details.Add(new DTC()
                    {
                        DTCcode = App.GlDTCModel.Last_AcmFaultList[j].Identifier.FailureName,
                        DTCstatus = App.GlDTCModel.Last_AcmFaultList[j].FaultStatus.Status,
                        DTCDescription = App.GlDTCModel.Last_AcmFaultList[j].Identifier.Discription,
                        DTCRemarks = "DTCRemark" + i,
                        DTCEUC = "ACM",
                        DTCRecordedTime = App.GlDTCModel.Last_AcmFaultList[j].FaultExtendedData.FirstOccurence
                    });
                    i++;
                }
                for (int j = 0; j < App.GlDTCModel.Last_Tgw2FaultList.Count(); j++)
                {
                    dtc_details.Add(new DTC()
                    {
                        DTCcode = App.GlDTCModel.Last_Tgw2FaultList[j].Identifier.FailureName,
                        DTCstatus = App.GlDTCModel.Last_Tgw2FaultList[j].FaultStatus.Status,
                        DTCDescription = App.GlDTCModel.Last_Tgw2FaultList[j].Identifier.Discription,
                        DTCRemarks = "DTCRemark" + i,
                        DTCEUC = "TGW2",
                        DTCRecordedTime = App.GlDTCModel.Last_Tgw2FaultList[j].FaultExtendedData.FirstOccurence
                    });
                    i++;
                }

                // A missing job card gives a null jcno but an empty Remarks string, because the
                // two fields handle null differently. The contact person is built as the username
                // followed by the user id in brackets, e.g. "name ( 42 )".
                NeedHelpPostModel needHelpPostModel = new NeedHelpPostModel()
                {
                    password = "<password>",
                    jcno = jobCardSession.job_card?.job_card_name, 
                    ContactPerson = LoginUser.Username + " ( " + LoginUser.UserId + " )", 
                    ContactNo = App.UserContactNo,
                    Remarks = jobCardSession.job_card != null ? jobCardSession.job_card.complaints : string.Empty,
                    data = new Data()
                    {
                        DTC_details = dtc_details
                    }
                };

                string needHelpPostModelJson = JsonConvert.SerializeObject(needHelpPostModel, Newtonsoft.Json.Formatting.Indented);

                // The service returns the raw reply text, which decides which message the alert
                // shows.
                var CreateMessage = await services.DiagnosticService(needHelpPostModel);
                // A reply counts as success only if it is non-empty and contains the text
                // "Success"; anything else, including null or empty, goes to the else branch.
                if (!string.IsNullOrEmpty(CreateMessage) && CreateMessage.Contains("Success"))
                {
                    // The success reply is parsed as JSON to read CaseId. Text that contains
                    // "Success" but is not valid JSON makes the parser throw, and the catch below
                    // shows the generic message instead.
                    dynamic dynamicObjectFromCreateMessage = JsonConvert.DeserializeObject<dynamic>(CreateMessage);
                    Working = false;
                    alert.IsVisible = true;
                    txt.Text = "Case ID " + dynamicObjectFromCreateMessage.CaseId + " has been registered.\n" +
                    "Uptime team will connect you shortly.";
                }
                else
                {
                    Working = false;
                    alert.IsVisible = true;
                    // On failure the reply text is shown exactly as received, so an empty reply
                    // leaves the alert with no text.
                    txt.Text = CreateMessage;
                }
            }
            catch (Exception ex)
            {
                // Any failure clears the busy state and shows an alert telling the user the case
                // was not registered.
                Working = false;
                alert.IsVisible = true;
                txt.Text = "Case could not be registered, please try again.";
            }
        }

        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Pops the current page off the navigation stack.
            Navigation.PopAsync();
        }
        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<ICloseApplication>().closeApplication();
            await Navigation.PushAsync(
                    new AdvanceDiagnosticPage(
                        activityScheduler,
                        ServiceFactory, 
                        vdaProduct, 
                        physicalProduct, 
                        User
                ));
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            DependencyService.Get<ICloseApplication>().closeApplication();
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            // Only a connection through "BA" asks for confirmation and drops the BLE link; any
            // other connection type simply returns one page.
            if (App.ConnectedVia != "BA")
            {
                await Navigation.PopAsync();

            }
            else
            {
                var answer = await UserDialogs.Instance.ConfirmAsync("Do you want to exit this Session?", "Alert", "Ok", "Cancel");
                if (answer)
                {
                    using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                    {
                        DependencyService.Get<IBleFunctions>().Disconnect();
                        // Removing the page just below this one and then popping returns two
                        // levels. For a stack [A, B, this], B is removed and the pop lands on A.
                        // The stack must hold at least two pages here, or the index goes below
                        // zero. The loading dialog stays up until the pop completes, because the
                        // using block disposes it afterwards.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        await Navigation.PopAsync();

                    }
                }
            }
        }
        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            // Hides only the alert panel; the busy flag is left as it is.
            alert.IsVisible = false;
            return;
        }

        private async void BtnOk1_Clicked(object sender, EventArgs e)
        {
            // Both panels are hidden and the page is marked busy before the expert lookup, which
            // is authorised with App.JwtToken.
            Working = true;
            alert.IsVisible = false;
            alert1.IsVisible = false;
            // A null reply clears the busy state and shows an alert.
            OnlineExpertModel onlineExpertModel = await services.GetOnlineExpert(App.JwtToken);
            if (onlineExpertModel != null)
            {
                // An empty result list reports that no expert was found.
                if (onlineExpertModel != null && onlineExpertModel.results.Any())
                {
                    // The first expert whose status contains "free", ignoring case, is chosen, so
                    // "Free" or "FREE now" both match. Later free experts are not considered.
                    ExpertModel expertModel = onlineExpertModel.results.FirstOrDefault(X => X.status.ToLower().Contains("free"));
                    if (expertModel != null)
                    {
                        // The session id is stored globally before the request. It is sent both
                        // inside the model and as the second argument, while both status fields
                        // copy the session's own status and request_status starts false.
                        App.SessionId = jobCardSession.id;
                        RemoteJobCardModel remoteJobCardModel = new RemoteJobCardModel
                        {
                            expert_user = expertModel.id,
                            job_card_session = jobCardSession.id,
                            remote_session_status = jobCardSession.status,
                            status = jobCardSession.status,
                            request_status = false
                        };

                        // The request is awaited, like the other calls on this page.
                        var CreateMessage = await services.CreateRemoteJobCard(remoteJobCardModel, App.SessionId);
                        // A null reply is reported as a failure. Only the exact text "Already
                        // Exist" counts as a repeat. Any other status is reported as a newly
                        // created case.
                        if (CreateMessage == null)
                        {
                            Working = false;
                            alert.IsVisible = true;
                            txt.Text = "Case could not be created, please try again.";
                        }
                        else if (CreateMessage.status == "Already Exist")
                        {
                            Working = false;
                            alert.IsVisible = true;
                            txt.Text = "Your case is already registered, Uptime team will call you soon…";
                        }
                        else
                        {
                            Working = false;
                            alert.IsVisible = true;
                            txt.Text = "Your case has been created, Uptime team will call you soon…";
                        }
                    }
                    else
                    {
                        // Experts were returned, but none had a free status.
                        Working = false;
                        alert.IsVisible = true;
                        txt.Text = "Expert not online." ;
                    }
                }
                else
                {
                    Working = false;
                    alert.IsVisible = true;
                    txt.Text = "Expert not found.";
                }
            }
            else
            {
                Working = false;
                alert.IsVisible = true;
                txt.Text = "Expert service not reachable, please try again.";
            }
        }

        private async void BtnCancel1_Clicked(object sender, EventArgs e)
        {
            // Closes the confirmation panel without sending any request.
            alert1.IsVisible = false;
            return;
        }
        private async void Disconnect_Clicked(object sender, EventArgs e)
        {
            // Does the same as the "BA" branch of BackClicked but never checks the connection
            // type. It asks first, then disconnects and returns two pages while the loading dialog
            // is shown.
            var answer = await UserDialogs.Instance.ConfirmAsync("Do you want to exit this Session?", "Alert", "Ok", "Cancel");
            if (answer)
            {
                using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                {
                    DependencyService.Get<IBleFunctions>().Disconnect();
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    await Navigation.PopAsync();

                }
            }
        }
        private async void BtnVehiclePara_Clicked(object sender, EventArgs e)
        {
            // The loading dialog covers the 200 ms delay and the push of VehicleParameterPage for
            // the current session. Any exception ends the handler quietly, and the using block
            // still dismisses the dialog.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
            {
                try
                {
                    await Task.Delay(200);
                    await Navigation.PushAsync(new VehicleParameterPage(jobCardSession));
                }
                catch (Exception)
                {

                }
            }

        }

        private async void BtnVehicleCheckup_Clicked(object sender, EventArgs e)
        {
          
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
            {
                try
                {
                    await Task.Delay(200);
                    // Works like BtnVehiclePara_Clicked but opens VehicleCheckUpPage for the same
                    // jobCardSession.
                    await Navigation.PushAsync(new VehicleCheckUpPage(jobCardSession));
                }
                catch (Exception)
                {

                }
            }
        }
        private void BtnRemote_Clicked(object sender, EventArgs e)
        {
            // Only shows the confirmation panel. BtnOk1_Clicked or BtnCancel1_Clicked hides it
            // again, and only BtnOk1_Clicked goes on to contact the expert service.
            alert1.IsVisible = true;
        }
    }
}
