/*
 * Lets the user request a remote diagnostic session with a chosen expert for the job card session
 * passed in. Tapping an expert's button builds a RemoteJobCardModel from that expert and the
 * session, and sends it through ApiServices. If the server reports that the request already
 * exists, it is updated instead. The busy state is cleared and a confirmation alert is shown, and
 * dismissing the alert or pressing back or exit pops the page.
 */
using System;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.RemoteDiagnostic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteDiagnosticPage : BasePage
    {
        /// <summary>
        /// Supplies the id and status that every request is built from.
        /// </summary>
        private JobCardSession jobCardSession;
        RemoteDiagnosticViewModel viewModel;
        ApiServices services;

        public RemoteDiagnosticPage(JobCardSession jobCardSession)
        {
            InitializeComponent();
            services = new ApiServices();
            this.jobCardSession = jobCardSession;
            BindingContext = viewModel = new RemoteDiagnosticViewModel();
        }

        async void ButtonYes_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "In process";
                // Awaiting here hands control back to the UI loop for 200 ms before the request is
                // queued on the main thread.
                await System.Threading.Tasks.Task.Delay(200);
                Device.BeginInvokeOnMainThread(async () =>
                {
                  try
                  {
                    // The tapped button's binding context is its expert row, and any other context
                    // ends the handler.
                    var user = (sender as Button).BindingContext as ExpertModel;
                    if (user == null)
                        return;

                    // The global session id is set before the call and also passed as its
                    // argument.
                    App.SessionId = jobCardSession.id;

                    var remoteJobCard = new RemoteJobCardModel() { expert_user = user.id, job_card_session = jobCardSession.id, remote_session_status = jobCardSession.status, status = jobCardSession.status, request_status = false};

                    var response = await services.CreateRemoteJobCard(remoteJobCard, App.SessionId);

                    if (response.status == "Already Exist")
                    {
                        // The id of the existing request is read from the first non_field_errors
                        // entry and used to update that request.
                        var res_id = response.badRequestResponseModel.non_field_errors[0].remote_session_id;
                        if (await services.UpdateRemoteJobCard(remoteJobCard, App.SessionId, res_id) == null)
                        {
                            Working = false;
                            return;
                        }
                    }

                    Working = false;
                    // Reached after a new request is created or an existing one is updated.
                    alert.IsVisible = true;
                    txt.Text = "Your request has been submitted sucessfully.\n\nKindly open AnyDesk in your device and wait for call from Uptime center.";
                  }
                  catch (Exception)
                  {
                    // Any exception only clears the busy state, so no alert appears.
                    Working = false;
                  }
                });
            }
            catch (Exception ex)
            {
                Working = false;
            }
        }

        async void BtnOk_Clicked(object sender, EventArgs e)
        {
            alert.IsVisible = false;
            await Navigation.PopAsync();
        }

        void BackClicked(System.Object sender, System.EventArgs e)
        {
            // Back and exit both pop the page without awaiting.
            Navigation.PopAsync();
        }

        void BtnExitClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
