/*
 * Lets the user type up to ten parameter codes with optional descriptions, reads those parameters
 * from the vehicle, and hands the results, sorted by ECU, to the page that shows live parameters.
 * Pressing Continue runs AddParameter to gather the entered codes, then ReadParametersFromVehicle,
 * which runs a ParameterReader on a background thread and blocks there until the reader completes
 * or fails. The results are grouped by source node and kept only for nodes the physical product
 * has. Each is turned into a ParameterDetailModel that joins the user's description with the unit
 * from the reply. The filled LiveParameterModel is published through MessagingCenter under
 * "live_parameter" and the page is popped.
 */
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Model.LiveParameter;
using BeldaRen.Model.WriteParameter;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddParameterPage : BasePage
    {
        /// <summary>
        /// Set once in the constructor and handed to every ParameterReader built in
        /// ReadParametersFromVehicle.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// The codes to read, in box order. AddParameter fills it and it is passed to the reader.
        /// </summary>
        List<string> parameter_list = new List<string>();
        /// <summary>
        /// Pairs each entered code with its description. Continue looks entries up by pid to label
        /// each result.
        /// </summary>
        List<AddParameterModel> manual_parameter_list = new List<AddParameterModel>();
 
       
        /// <summary>
        /// One instance for the page's lifetime. Each press of Continue replaces its four lists and
        /// sends it again.
        /// </summary>
        LiveParameterModel liveParameterModel = new LiveParameterModel();
        /// <summary>
        /// Results for each ECU, filled by the switch in btnContinue_Clicked and then assigned to
        /// the matching property of liveParameterModel.
        /// </summary>
        List<ParameterDetailModel> ems_parameter_list = new List<ParameterDetailModel>();
        List<ParameterDetailModel> iecu_parameter_list = new List<ParameterDetailModel>();
        List<ParameterDetailModel> acm_parameter_list = new List<ParameterDetailModel>();
        List<ParameterDetailModel> tgw2_parameter_list = new List<ParameterDetailModel>();
        /// <summary>
        /// Passes the services, products and user to BasePage. physicalProduct, used later to
        /// filter results by node, comes from there.
        /// </summary>
        public AddParameterPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                this.activityScheduler = activityScheduler;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void btnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Shows the busy state while the read runs. Both the success path and the catch
                // block clear it again.
                Working = true;
                WorkingStatusText = "Reading parameters...";
                // New lists rather than Clear, so the lists held by the model from an earlier send
                // are not emptied.
                ems_parameter_list = new List<ParameterDetailModel>();
                iecu_parameter_list = new List<ParameterDetailModel>();
                acm_parameter_list = new List<ParameterDetailModel>();
                tgw2_parameter_list = new List<ParameterDetailModel>();
                AddParameter();
                // The await returns to this handler only after the background read has finished.
                // An error from the reader comes back here as an exception and is caught below.
                var parameters = await ReadParametersFromVehicle(parameter_list);
                // Round-trips the results through JSON to read them as WriteParameterModel
                // objects, whose Value.Unit is used below. Entries are matched back by
                // ParameterCode, and FirstOrDefault takes the first on a duplicate code.
                var parameter_data = JsonConvert.DeserializeObject<List<WriteParameterModel>>(JsonConvert.SerializeObject(parameters));
                // Groups by the id of each result's first source node. For example, two results
                // from "(1.1.0)" and one from "(2.1.0)" give two groups holding two results and
                // one.
                var group = parameters.GroupBy(u => u.SourceNodes[0].Id)
                   .Select(grp => new { GroupID = grp.Key, ParameterList = grp.ToList() })
                   .ToList();
                // Drops any group whose node id matches none of the physical product's nodes, so
                // only ECUs the connected product has reach the switch.
                group = group.Where(x => physicalProduct.Nodes.Any(remove_data => remove_data.NodeId.Id == x.GroupID)).ToList();
                foreach (var item in group)
                {
                    string data = item.GroupID;
                    // Maps each literal node id to the ECU label written into ECUType and to the
                    // list it fills.
                    switch (data)
                    {
                        case "(1.1.0)":
                            foreach (Parameter results in item.ParameterList)
                            {
                               
                                var value = parameter_data.FirstOrDefault(x => x.ParameterCode == results.ParameterCode);
                                var descs = manual_parameter_list.FirstOrDefault(x => x.pid == results.ParameterCode);
                                // Description comes from the user's box, and Unit from the vehicle
                                // reply. Every entry starts selected, with empty KeyName and
                                // ModelType.
                                ems_parameter_list.Add(new ParameterDetailModel() { Description = descs.description, ECUType = "EMS", IsSelected = true, KeyName = "", ModelType = "", ParametersID = results.ParameterCode, Unit = value.Value.Unit });
                            }
                            break;
                        case "(6.2.0)":
                            foreach (Parameter results in item.ParameterList)
                            {

                                var value = parameter_data.FirstOrDefault(x => x.ParameterCode == results.ParameterCode);
                                var descs = manual_parameter_list.FirstOrDefault(x => x.pid == results.ParameterCode);
                                iecu_parameter_list.Add(new ParameterDetailModel() { Description = descs.description, ECUType = "IECU", IsSelected = true, KeyName = "", ModelType = "", ParametersID = results.ParameterCode, Unit = value.Value.Unit });
                            }
                            break;
                        case "(2.1.0)":
                            foreach (Parameter results in item.ParameterList)
                            {

                                var value = parameter_data.FirstOrDefault(x => x.ParameterCode == results.ParameterCode);
                                var descs = manual_parameter_list.FirstOrDefault(x => x.pid == results.ParameterCode);
                                acm_parameter_list.Add(new ParameterDetailModel() { Description = descs.description, ECUType = "ACM", IsSelected = true, KeyName = "", ModelType = "", ParametersID = results.ParameterCode, Unit = value.Value.Unit });
                            }
                            break;
                        case "(12.1.0)":
                            foreach (Parameter results in item.ParameterList)
                            {
                                    var value = parameter_data.FirstOrDefault(x => x.ParameterCode == results.ParameterCode);
                                    var descs = manual_parameter_list.FirstOrDefault(x => x.pid == results.ParameterCode);
                                    tgw2_parameter_list.Add(new ParameterDetailModel() { Description = descs.description, ECUType = "TGW2", IsSelected = true, KeyName = "", ModelType = "", ParametersID = results.ParameterCode, Unit = value.Value.Unit });
                            }
                            break;
                        // Results from any other node are dropped, even if that node passed the
                        // product filter above.
                        default:
                           break;
                           
                    }
                 
                 }
                // The lists are fields; they are replaced at the start of each press of Continue,
                // so only the results of this read are sent.
                liveParameterModel.EMS = ems_parameter_list;
                // TGW receives the list built from the "(12.1.0)" group, labelled TGW2.
                liveParameterModel.IECU = iecu_parameter_list;
                liveParameterModel.ACM = acm_parameter_list;
                liveParameterModel.TGW = tgw2_parameter_list;
                //Send Value In LiveParameter Page
                MessagingCenter.Send<AddParameterPage, LiveParameterModel>(this, "live_parameter", liveParameterModel);
                // Cleared before popping so the busy state does not stay set on this page
                // instance.
                Working = false;
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Any exception from reading, grouping or lookups ends here. The page stays open
                // so the entries can be edited and Continue pressed again.
                Working = false;
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
      /// <summary>
      /// Reads the ten code and description boxes in order and skips any box whose code is empty or
      /// null. For example, code "A" with an empty description, box 2 empty, and code "B" with
      /// description "boost" give codes ["A","B"]. The pairs are (A, "Description not entered") and
      /// (B, "boost").
      /// </summary>
      public void AddParameter()
        {
            // The same block is repeated for each of the ten boxes. The two lists are cleared
            // first, so each press of Continue sends only the codes now in the boxes.
            parameter_list.Clear();
            manual_parameter_list.Clear();
            // A description without a code is ignored, because the whole block depends on the code
            // box.
            if (!string.IsNullOrEmpty(pid_1.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_1.Text);
                data.pid = pid_1.Text;
                if (!string.IsNullOrEmpty(desc_1.Text))
                {
                    data.description = desc_1.Text;
                }
                else
                {
                    // The fallback text later becomes the Description shown for this parameter.
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_2.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_2.Text);
                data.pid = pid_2.Text;
                if (!string.IsNullOrEmpty(desc_2.Text))
                {
                    data.description = desc_2.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_3.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_3.Text);
                data.pid = pid_3.Text;
                if (!string.IsNullOrEmpty(desc_3.Text))
                {
                    data.description = desc_3.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_4.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_4.Text);
                data.pid = pid_4.Text;
                if (!string.IsNullOrEmpty(desc_4.Text))
                {
                    data.description = desc_4.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_5.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_5.Text);
                data.pid = pid_5.Text;
                if (!string.IsNullOrEmpty(desc_5.Text))
                {
                    data.description = desc_5.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_6.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_6.Text);
                data.pid = pid_6.Text;
                if (!string.IsNullOrEmpty(desc_6.Text))
                {
                    data.description = desc_6.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_7.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_7.Text);
                data.pid=pid_7.Text;
                if (!string.IsNullOrEmpty(desc_7.Text))
                {
                    data.description = desc_7.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_8.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_8.Text);
                data.pid = pid_8.Text;
                if (!string.IsNullOrEmpty(desc_8.Text))
                {
                    data.description = desc_8.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_9.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_9.Text);
                data.pid = pid_9.Text;
                if (!string.IsNullOrEmpty(desc_9.Text))
                {
                    data.description = desc_9.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
            if (!string.IsNullOrEmpty(pid_10.Text))
            {
                AddParameterModel data = new AddParameterModel();
                parameter_list.Add(pid_10.Text);
                data.pid = pid_10.Text;
                if (!string.IsNullOrEmpty(desc_10.Text))
                {
                    data.description = desc_10.Text;
                }
                else
                {
                    data.description = "Description not entered";
                }
                manual_parameter_list.Add(data);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread because it blocks on a wait handle until the reader
        /// finishes. Blocking the UI thread like that would freeze the page. The task yields every
        /// result received, or faults with the recorded error.
        /// </summary>
        private Task<List<Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                List<Parameter> parameters = new List<Parameter>();
                // The second argument is a fixed string passed as is. ParameterProperties.All asks
                // for every property of each parameter, which gives the Value and Unit used by the
                // caller.
                ParameterReader parameterReader = new ParameterReader(activityScheduler, "XW000002", ServiceFactory.Log, parametersToRead, ParameterProperties.All);

                Exception exception = null;
                // Starts unsignalled, so WaitOne below returns only after the error or completion
                // callback has set it.
                AutoResetEvent autoReset = new AutoResetEvent(false);

                // Subscribing before ExecuteAsync lets the handlers see responses from the moment
                // reading starts. The closures write into the local parameters list and exception
                // variable.
                parameterReader.Observable.Subscribe(
                    r =>
                    {
                        // A warning only records its error and does not stop the read. A later
                        // warning overwrites an earlier one, and the error is thrown only after
                        // completion.
                        if (r is WarningResponse)
                        {
                            exception = ((WarningResponse)r).Error;
                        }
                        else if (r is ParameterReaderResponseBase)
                        {
                            // Results can arrive over several responses and are appended in
                            // arrival order.
                            parameters.AddRange(((ParameterReaderResponseBase)r).ParameterResults);
                        }
                    },
                    ex =>
                    {
                        // The error callback records the exception and releases the wait.
                        exception = ex;
                        autoReset.Set();
                    },
                    () => autoReset.Set()
                );

                parameterReader.ExecuteAsync();

                // Waits with no timeout until one of the two callbacks signals.
                autoReset.WaitOne();

                // If any warning or error was recorded, the whole read fails and the results
                // collected so far are discarded.
                if (exception != null)
                {
                    // Throwing inside Task.Run faults the task, and the caller's await rethrows
                    // it.
                    throw exception;
                }

                return parameters;
            });
        }
        /// <summary>
        /// Leaves without reading or sending a message, so the page underneath receives no new
        /// parameters.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
