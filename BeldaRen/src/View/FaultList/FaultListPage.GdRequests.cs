/*
 * Requests author data for a fault when its button is tapped and opens an InfoPage with the
 * result. GdBtn_Clicked takes the FaultModel from the button, builds a lit-data key from the
 * selected model and the fault's ECU name, and reads locally stored GD data through the
 * IGdLocalFile dependency service. It passes these to GetGdauthor. For one build value,
 * GetGdauthor posts a hand-built JSON body through HttpClientGd, checks the reply with GetPCode
 * and FaultdataA, and parses it. For every other build it hands the call to
 * WebService.GetGdauthor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.Bs6FaulDes;
using BeldaRen.Model.FaultM;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.View.GdAuthor;
using BeldaRen.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Domain.Workflows;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductHistory;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Path = System.IO.Path;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// Page-level flags that FaultdataA sets back to false at the start of every parameter
        /// read.
        /// </summary>
        private bool success, failure, normalcompleted;

        /// <summary>
        /// Working is set before the one-second delay, so the busy state and status text are
        /// already set while the request runs. Every exit from the main-thread block clears
        /// Working.
        /// </summary>
        private async void GdBtn_Clicked(object sender, EventArgs e)
        {
            Working = true;
            WorkingStatusText = "GD in process...";
            await Task.Delay(1000);
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The cast needs the tapped control to be a Button whose BindingContext is a
                // FaultModel. It runs before the try block.
                FaultModel fault = (FaultModel)(((Button)sender).BindingContext);
                string ecuName = GetECU(fault.NodeId.Id);
                // For example, model "M1" and ECU "EMS" give "M1_NA_NA_EMS".
                string litdata = App.SelectedModel + "_NA_NA_" + ecuName;

                // Blocking on Result waits for the stored data. A null or empty value stops the
                // flow with an alert before any request is made.
                var gd_data = DependencyService.Get<IGdLocalFile>().GetGdData();
                if(string.IsNullOrEmpty(gd_data.Result))
                {
                    UserDialogs.Instance.Alert("Please update Gd Data from menu", "Alert", "OK");
                    Working = false;
                    return;
                }

                try
                {
                // Any exception from the request or the page push is caught here, and the handler
                // still goes on to clear Working.
                var gd_model = await GetGdauthor(App.JwtToken, fault.Identifier.FailureName, litdata, gd_data.Result);
                // A null model pushes no page.
                if(gd_model != null)
                {
                    await Navigation.PushAsync(new InfoPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, User, gd_model
                    , fault.Identifier.Discription, fault.Identifier.FailureName));
                }
                }
                catch (Exception)
                {
                }
                Working = false;
            });                              
        }
        #region API Calls
        public async Task<GdMainModel> GetGdauthor(string token, string fcode, string LitData, string GdData)
        {
            // This branch runs only when the current build string equals "90".
            if (VersionTracking.CurrentBuild == "90")
            {
                // The token is cleared first, so on this path the body's jwtToken field is always
                // an empty JSON string.
                token = string.Empty;
                HttpClientGd httpobj = new HttpClientGd();
                string authorlink = App.GetAuthorByFailureCodeUrl;
                // JsonConvert.ToString quotes and escapes each value, and a null becomes "". For
                // example, fcode P0100 starts the body as {"failureCode": "P0100",
                string requestBody = "{\"failureCode\": " + JsonConvert.ToString(fcode ?? "") + ",";
                requestBody = requestBody + "\"litData\": " + JsonConvert.ToString(LitData ?? "") + ",";
                requestBody = requestBody + "\"gdData\": " + JsonConvert.ToString(GdData ?? "") + ",";
                requestBody = requestBody + "\"jwtToken\": " + JsonConvert.ToString(token ?? "") + "}";
                var json = await httpobj.QueryPostNormal(requestBody, authorlink);
                GdMainModel main = new GdMainModel();
                // If the reply is empty, the method returns a new, unfilled GdMainModel rather
                // than null.
                if (!string.IsNullOrEmpty(json.ToString()))
                {
                    int pCodeResult = await GetPCode(json.ToString(), requestBody, "GetAuthorByFailureCode");
                    // The reply is mapped into the model only when GetPCode returns 1.
                    if (pCodeResult == 1)
                    {
                        string model = App.SelectedModel;
                        string PCode = await WebService.GetPcode(ServiceFactory.Account.AccountId, physicalProduct.SerialNumber, "01010101010101", physicalProduct.PartNumber);
                        var faultData = await FaultdataA(fcode, PCode);
                        var data = JObject.Parse(json.ToString());
                        // Newtonsoft matches the JSON property names to the GdMainModel members.
                        main = data.ToObject<GdMainModel>();
                    }
                }
                return main;
            }
            // Other builds keep the caller's token and also pass vdaProduct.Model.
            return await WebService.GetGdauthor(token, fcode, LitData, GdData, vdaProduct.Model);
        }
        #endregion

        #region Api call
        /// <summary>
        /// Reads the DeactivationReason parameter for the given fault code through ServiceFactory.
        /// It returns the PCode it was given, or an empty string if any step throws.
        /// </summary>
        public async Task<string> FaultdataA(string fcodeExt, string PCode)
        {
            try
            {
                FaultCode fault = new FaultCode() { FaultCodeId = fcodeExt };
                CancellationTokenAdapter ct = new CancellationTokenAdapter();
                success = false; failure = false; normalcompleted = false;
                IEnumerable<string> list = new List<string> { "DeactivationReason" };
                // Only the DeactivationReason parameter is requested, keyed by the product's
                // production number.
                var r = await ServiceFactory.GetParametersAsync(vdaProduct.Model.ProductionNumber, fault, list, ReadOptions.AfterClearConfirmedDtcs, ct.Token, ReadOptions.ReviewDetails, DeliveryDetails.HumanAndMachine, ReadOptions.SystemRegistered, 65535, "W");
                foreach (var x in r.Result.Values)
                {
                    if (x.ParameterId.Id == "DeactivationReason")
                    {
                        if (Convert.ToString(x.Value) == "02")
                        {
                            // Last throws when a parameter has no activities. That exception lands
                            // in the catch below, which returns an empty string.
                            string[] subs = x.Activities.Values.Last().ActivityId.Id.Split(',');
                            if (subs.Count() > 0)
                            {
                                if (subs.Contains(x.ParameterId.Node.NodeId.Id))
                                {
                                }
                            }
                        }
                        else
                        {
                            string[] subs = x.Activities.Values.Last().ActivityId.Id.Split(',');
                            if (subs.Count() > 0)
                            {
                                if (!subs.Contains(x.ParameterId.Node.NodeId.Id))
                                {
                                }
                            }
                        }
                    }
                }
               return PCode;
            }
            catch(Exception e)
            {
                return await Task.FromResult("");
            }
        }
        /// <summary>
        /// Parses the server reply as a GdMainModel and sorts it by its message text.
        /// </summary>
        private async Task<int> GetPCode(string json, string inputjason, string execution)
        {
            var data = JObject.Parse(json);
            DemoDataService serv = new DemoDataService();

            bool shouldDialogDisplay;
            string pCode;
                GdMainModel gdobj = data.ToObject<GdMainModel>();
                // The message is compared exactly, case and spacing included.
                if (gdobj.message == "Invalid PCode please check")
                {
                    shouldDialogDisplay = true;
                    pCode = gdobj.data;
                }
                else
                {
                    shouldDialogDisplay = false;
                    pCode = "";
                    inputjason = "";
                }

            return 1;
        }
        #endregion
        private async void AcmBtn_Clicked(object sender, EventArgs e)
        {
            
               
        }
    }
}
