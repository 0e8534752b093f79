/*
 * Handles the fault-list page's buttons: clearing and re-reading fault codes, requesting a PDF
 * report and navigating back or home. With internet access, clearing goes through a
 * scheduler-based FaultClearer for the selected ECU and then re-reads the faults; without it,
 * clearing and refreshing go through the RP1210 routines instead. The report flow builds a model
 * JSON from the stored model list, asks for two confirmations, posts the JSON to a proxy endpoint
 * and saves the returned bytes as a PDF that is then opened. Handlers flip the shared Working and
 * WorkingStatusText values around each long operation to drive the page's busy display.
 */
using BeldaRen.Model;
using BeldaRen.Model.FaultM;
using BeldaRen.Services;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using System.Threading;
using System.Reactive.Linq;
using Torronix.Apis.Domain.Products;
using BeldaRen.Model.ServerModels;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Newtonsoft.Json;
using System.Net.Http;
using RestSharp;
using Rg.Plugins.Popup.Services;
using BeldaRen.Localisation;
using Acr.UserDialogs;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// Replaced on each report download, so only the most recent client and request are kept.
        /// </summary>
        private RestClient client;
        private RestRequest request;
        /// <summary>
        /// Model record matched in GdClicked; it is serialized into both the report request body
        /// and the author lookup.
        /// </summary>
        private object vinMetadata;
        /// <summary>
        /// ECU configuration code sent as pCode and embedded in the report file name; when empty,
        /// the file name loses all its '&amp;' separators.
        /// </summary>
        private string ecu_configuration;
        private string startEngineHours;
        /// <summary>
        /// Set to true once the user accepts the first report prompt.
        /// </summary>
        private bool activityValue;
        private bool fault_button_display;

        private IUserDialogs Dlg => UserDialogs.Instance;

        /// <summary>
        /// Appends a star-sized column to the tab grid and puts a red TGW2 tile in that new last
        /// column on row 0, so it lands after any tabs already added. The tile shares tab_gesture
        /// with the other tabs, and its ClassId "TGW2" identifies it to that handler.
        /// </summary>
        public void create_tgw2_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), });

                Label tgw2Label = new Label { Text = "TGW2", TextColor = Color.FromHex("#FFF"), Style = (Style)Application.Current.Resources["labelStyleHC"] };
                tgw2_grid = new Grid { BackgroundColor = Color.FromHex("#EE3A43"), Opacity = opacity, ClassId = "TGW2" };
                this.tgw2_grid.Children.Add(tgw2Label);

                var count = grd_tab.ColumnDefinitions.Count - 1;
                grd_tab.Children.Add(tgw2_grid, count, 0);
                tgw2_grid.GestureRecognizers.Add(tab_gesture);
                tgw2_grid_permitted = true;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Each list property raises a change notification only on assignment, so bound views
        /// refresh only when a new list is assigned; changing an existing list's contents raises no
        /// notification.
        /// </summary>
        public List<FaultModel> EmsFaultList
        {
            get { return emsFaultList; }
            set { emsFaultList = value; OnPropertyChanged("EmsFaultList"); }
        }

        public List<FaultModel> IecuFaultList
        {
            get { return iecuFaultList; }
            set { iecuFaultList = value; OnPropertyChanged("IecuFaultList"); }
        }

        public List<FaultModel> AcmFaultList
        {
            get { return acmFaultList; }
            set { acmFaultList = value; OnPropertyChanged("AcmFaultList"); }
        }

        public List<FaultModel> Tgw2FaultList
        {
            get { return tgw2FaultList; }
            set { tgw2FaultList = value; OnPropertyChanged("Tgw2FaultList"); }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void ClearFaultClicked(object sender, EventArgs e)
        {
            // The work starts on the thread pool but is immediately marshalled back to the main
            // thread, because it updates page state and shows alerts.
            Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        this.Working = true;
                        this.WorkingStatusText = "Clearing faults...";
                        // A fixed 3.5-second pause happens before either clearing path runs.
                        await Task.Delay(3500);
                        // Without internet the clear goes through RP1210 only; the scheduler
                        // clear, the server report and the re-read happen only on the online path.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            await ClearRP1210();
                        }
                        else
                        {
                            await ClearAllFaults();
                            ClearDtc objClearDtc = new ClearDtc
                            {
                                session = App.SessionId,
                                status = "pass"
                            };
                            // The clear result is posted to the server only when the app is not in
                            // offline mode, and that call is not awaited.
                            if (!App.IsOffline)
                            {
                                apiServices.ClearDtc(objClearDtc, App.SessionId);
                            }
                            await DisplayAlert("Faults cleared", "All faults have been cleared.", "OK");
                            // Re-reads faults right after clearing so the list shows what remains.
                            FaultButton_OnClicked(string.Format("Reading faults from {0}...", physicalProduct.ProductId.ChassisId));
                        }
                        this.Working = false;
                        this.WorkingStatusText = "";


                    }
                    catch (Exception ex)
                    {
                        this.Working = false;
                        DisplayAlert("Error", ex.Message, "OK");
                    }
                });
            });
        }

        /// <summary>
        /// Runs the scheduler clear on a pool thread and blocks that thread until the clearer
        /// reports an error or completes, or until 200 seconds pass. A stored error is rethrown,
        /// which faults the returned Task. On a timeout the Task completes with no error.
        /// </summary>
        private Task ClearAllFaults()
        {
            Exception exception = null;
            return Task.Run(() =>
            {
                // Only nodes whose Id equals SelectedECU are targeted; if none match, the clearer
                // gets an empty list.
                var TargetedNodeIds = nodeList.Where(x => x.Id == SelectedECU).ToList();
                #region Using Schedulers
                FaultClearer faultClearer = new FaultClearer(activityScheduler, ServiceFactory.Log, TargetedNodeIds, 15000);

                var ts = new ManualResetEvent(false);
                faultClearer.Observable.Subscribe(x => { },
                    x =>
                    {
                        exception = x;
                        ts.Set();
                        return;
                    },
                    () =>
                    {
                        // Completion clears the busy flag here, before the calling handler also
                        // resets it.
                        Working = false;
                        ts.Set();
                        return;
                    });
                faultClearer.ExecuteAsync();

                // The return value of WaitOne is ignored, so reaching the timeout looks the same
                // as success.
                ts.WaitOne(200000);
                if (exception != null) throw exception;
                #endregion
            });
        }

        /// <summary>
        /// Offline, faults are read over RP1210 and any error simply ends the busy state. Online,
        /// the normal fault read is started with the chassis id in its status text.
        /// </summary>
        private async void RefreshClicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                try
                {
                    this.Working = true;
                    this.WorkingStatusText = "Reading faults ...";
                    await RefreshRP1210();
                    this.Working = false;
                    this.WorkingStatusText = "";
                }
                catch (Exception ex)
                {
                    this.Working = false;
                    this.WorkingStatusText = "";
                }
            }
            else
            {
                FaultButton_OnClicked(string.Format("Reading faults from {0}...", physicalProduct.ProductId.ChassisId));
            }
        }
        private void GdClicked(object sender, EventArgs e)
        {
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        BeldaRen.Model.ServerModels.GdMainModel gd = null;
                        // The vehicle's model record in the stored model list.
                        vinMetadata = JsonConvert.DeserializeObject<BeldaRen.ViewModels.AllModelsRoot>(Preferences.Get("ModelList", "")).results.FirstOrDefault(FindModel);
                        var model = JsonConvert.SerializeObject(vinMetadata);

                        var jsons = "{\"gdId\":0,\"pCode\":\"" + ecu_configuration + "\",\"model\":" + model +
                                    ",\"status\":\"false\",\"modifyDtm\":\"2021-01-11T10:15:18.312Z\",\"md5Hash\":\"string\",\"azureurl\":\"string\",\"author\":\"string\"}";
                        gd = await GetGdauthor(App.JwtToken, ecu_configuration, model, jsons);
                        var gdMainList = new List<GdMainModel>();
                        gdMainList.Add(gd);

                        // File name layout: author&configuration&engine hours&timestamp&ALLG. For
                        // example, author "A", configuration "C1", hours "120" and a given time
                        // give "A&C1&120&<time>&ALLG". A null author contributes an empty segment.
                        var filenamestr = gd?.author + "&" + ecu_configuration + "&" + startEngineHours + "&" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&ALLG";
                        if (string.IsNullOrEmpty(ecu_configuration))
                        {
                            filenamestr = filenamestr.Replace("&", "");
                        }
                        var message = await App.Current.MainPage.DisplayAlert("🔴Important Message:", LocalizationResourceManager.Instance["fl00"], "OK", "Cancel");
                        if (message)
                        {
                            activityValue = true;
                            // When the fault button's text differs from the fl01 string, the
                            // datalogging button is given the fl01 text, the fl04 confirmation is
                            // shown without awaiting it, and the button text is then set to fl02.
                            if (BtnFault.Text.ToUpper() != LocalizationResourceManager.Instance["fl01"])
                            {
                                fault_button_display = true;
                                btnDatalogging.Text = LocalizationResourceManager.Instance["fl01"];
                                Dlg.ConfirmAsync(LocalizationResourceManager.Instance["fl04"]);
                                fault_button_display = false;
                                btnDatalogging.Text = LocalizationResourceManager.Instance["fl02"];

                            }
                            // A second confirmation decides whether the report is actually
                            // downloaded; cancelling either prompt ends the flow with nothing
                            // saved.
                            var servicemessage = await App.Current.MainPage.DisplayAlert("🔴Important Message:", LocalizationResourceManager.Instance["fl06"], "OK", "Cancel");
                            if (servicemessage)
                            {

                                client = new RestClient((Environment.GetEnvironmentVariable("BELDAREN_GDPROXY_URL") ?? "https://gdproxy.example/gd-proxy-api/v1/") + "pdfdownload?filename=" + filenamestr);
                                client.Timeout = -1;
                                request = new RestRequest(Method.POST);
                                request.AddParameter("application/json", model, ParameterType.RequestBody);
                                // The POST runs synchronously on this pool thread, and the busy
                                // indicator is set only after the response has arrived.
                                IRestResponse response = client.Execute(request);
                                Working = true;
                                WorkingStatusText = "Generating report...";

                                // The raw response body is written as-is as the PDF.
                                var jsonBytes = response.RawBytes;
                                await ExportPDF(filenamestr, jsonBytes);
                                Working = false;
                                WorkingStatusText = "";
                            }
                        }



                    }
                    catch (Exception)
                    {
                        Working = false;
                        Dlg.Alert(LocalizationResourceManager.Instance["df27"]);
                    }

                });
            }
            catch (Exception)
            {
                Working = false;
            }

        }
        /// <summary>
        /// Saves the downloaded report as fileName + ".pdf" where the platform's IFile service
        /// points and opens it in an app that shows PDFs.
        /// </summary>
        private async Task ExportPDF(string fileName, byte[] pdfBytes)
        {
            var filePath = await DependencyService.Get<BeldaRen.Interfaces.IFile>().GetLocalPath(fileName + ".pdf");
            System.IO.File.WriteAllBytes(filePath, pdfBytes);
            await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(filePath) });
        }

        /// <summary>
        /// Maps a node id string to its tab name, for example "(6.2.0)" to "IECU"; any unlisted id
        /// returns an empty string.
        /// </summary>
        public string GetECU(string Id)
        {
            string ecu = string.Empty;
            switch (Id)
            {
                case "(1.1.0)":
                    ecu = "EMS";
                    break;
                case "(6.2.0)":
                    ecu = "IECU";
                    break;
                case "(2.1.0)":
                    ecu = "ACM";
                    break;
                case "(12.1.0)":
                    ecu = "TGW2";
                    break;
                default:
                    break;
            }
            return ecu;
        }

        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once, removing the page directly beneath this one so the
            // following pop goes back two levels.
            for (var i = 1; i < 2; i++)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
