/*
 * Connects to a vehicle interface at the given IP address, identifies the vehicle and opens the
 * next page. With internet access it gets an activity scheduler from the service factory, reads
 * the vehicle's nodes and compares their chassis numbers. It then either fetches product data and
 * opens the read-data page, or opens a chassis selection page. Without internet it reads a cached
 * model list from preferences, connects through the IConnectionRP dependency service and sets flow
 * control for each ECU. Progress is shown by switching loader, text and image controls stage by
 * stage, and any exception ends in the on-page alert.
 */
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.DifferentChassis;
using BeldaRen.View.BS;
using BeldaRen.View.Node;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Configuration;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.Security;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.ServicesGateway.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLStorage;
using log4net.Core;
using System.Reactive.Linq;
namespace BeldaRen.View.ConnectDongle
{
    public partial class ConnectDonglePage : BasePage
    {
        #region Variable Declaration
        /// <summary>
        /// Treats two DisDongleModel items as equal when their SerialNumber values are equal; the
        /// hash uses the same field, so equal items hash alike, and SerialNumber must be non-null
        /// for GetHashCode to succeed.
        /// </summary>
        private class ItemEqualityComparer : IEqualityComparer<DisDongleModel>
        {
            public bool Equals(DisDongleModel x, DisDongleModel y)
            {
                return x.SerialNumber == y.SerialNumber;
            }

            public int GetHashCode(DisDongleModel obj)
            {
                return obj.SerialNumber.GetHashCode();
            }
        }
        #endregion
        #region Constructor
        #endregion
        #region Methods
        /// <summary>
        /// Predicate that matches a model result by the job card's parent model name, the same test
        /// the offline lookup in Connect writes inline as a lambda.
        /// </summary>
        bool FindModel(AllModelResult x)
        {
            return x.name == jobCardSession.vehicle_model.parent.name;
        }
        private async Task Connect(string ipAddress)
        {
            // Stays empty on the online path, so the offline check near the end passes only when
            // ConnectDevice returned exactly "Dongle connected".
            string connectionStatus = string.Empty;
            try
            {
                GrdLoader.IsVisible = true;
                loaderConnect.IsVisible = true;
                txtConnect.IsVisible = true;
                txtConnect.Text = "Connecting to Vocom II (" + ipAddress + ").";
                // Network access is checked again at each later stage, so the online or offline
                // choice is made separately each time.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    activityScheduler = await ServiceFactory.GetActivityScheduler(ipAddress);
                }
                else
                {
                    var model = Preferences.Get("ModelList", "");
                    if (!string.IsNullOrEmpty(model))
                    {
                        var modelInfo = JsonConvert.DeserializeObject<AllModelsRoot>(model);
                        if (modelInfo != null)
                        {
                            // Takes the first cached model whose name equals the job card's parent
                            // model, then its first sub-model's ECUs; if any step is missing, the
                            // null-conditional chain yields null and no connection is attempted.
                            var ecuList = modelInfo.results.Where(x => x.name == jobCardSession.vehicle_model.parent.name).FirstOrDefault()?.sub_models.FirstOrDefault()?.ecus.ToList();
                            if(ecuList != null)
                            {
                                // The dongle is opened with the protocol of the first ECU only;
                                // later ECUs reuse that connection.
                                connectionStatus = await DependencyService.Get<IConnectionRP>().ConnectDevice(ipAddress, ecuList.FirstOrDefault()?.protocol.name);
                                if(connectionStatus== "Dongle connected")
                                {
                                    // Flow control is set once per ECU from its transmit and
                                    // receive headers and protocol, and only after an exact
                                    // "Dongle connected" reply.
                                    foreach (var item in ecuList)
                                    {
                                        await DependencyService.Get<IConnectionRP>().SetFlowcontrol(item.tx_header, item.rx_header, item.protocol.name);
                                        // Spaces the calls half a second apart, so four ECUs add
                                        // two seconds before identification starts.
                                        await Task.Delay(500);
                                    }
                                }
                            }
                           
                        }
                    }
                }

                // The connect stage is shown as done before the offline status is examined; an
                // offline failure is reported later through the "Dongle not connecting." alert.
                loaderConnect.IsVisible = false;
                txtConnect.Text = "Connected to Vocom II (" + ipAddress + ").";
                imgConnect.IsVisible = true;
                loaderIdentify.IsVisible = true;
                txtIdentify.Text = "Identifying vehicle at Vocom II (" + ipAddress + ").";
                txtIdentify.IsVisible = true;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    physicalProduct = await IdentifyVehicle();
                    var data = JsonConvert.SerializeObject(physicalProduct);
                    // One row per node is built for the chassis selection page; a node without a
                    // chassis id gets the text "No chassis id found" and an empty series, and
                    // every row's name comes from GetECU on the node id.
                    var chassisRows = new List<DifferentChassisModel>();
                    foreach (var item in physicalProduct.Nodes)
                    {
                        var nodeList = new DifferentChassisModel();
                        if (item.ProductId.ChassisId == null)
                        {
                            nodeList.Name = GetECU(item.NodeId.Id);
                            nodeList.ProductId.ChassisId.ChassisNumber = "No chassis id found";
                            nodeList.ProductId.ChassisId.ChassisSeries = "";
                        }
                        else
                        {
                            nodeList.ProductId.ChassisId.ChassisNumber = item.ProductId.ChassisId.ChassisNumber;
                            nodeList.ProductId.ChassisId.ChassisSeries = item.ProductId.ChassisId.ChassisSeries;
                            nodeList.Name = GetECU(item.NodeId.Id);
                        }

                        chassisRows.Add(nodeList);
                    }
                    // With more than one node, IsMatch records whether every node shares the first
                    // node's chassis number; any node without a chassis id makes it false. For
                    // example, chassis numbers 123, 123 and 456 give true, true, then false, and
                    // the inner loop stops.
                    if (physicalProduct.Nodes.Count > 1)
                    {
                        foreach (var node in physicalProduct.Nodes)
                        {
                            var first = physicalProduct.Nodes.FirstOrDefault(x => x.ProductId.ChassisId == null);
                            foreach (var itemNode in physicalProduct.Nodes)
                            {
                                if (itemNode.ProductId.ChassisId == null)
                                {
                                    IsMatch = false;
                                    break;
                                }
                                else
                                {
                                    if (node.ProductId.ChassisId == null || itemNode.ProductId.ChassisId == null)
                                    {
                                        IsMatch = false;
                                        break;
                                    }
                                    else
                                    {

                                        if (node.ProductId.ChassisId.ChassisNumber == itemNode.ProductId.ChassisId.ChassisNumber)
                                        {
                                            IsMatch = true;

                                        }
                                        else
                                        {
                                            IsMatch = false;
                                            break;
                                        }
                                    }

                                }

                            }
                            // Ends the outer loop after its first pass, so only the first node
                            // serves as the reference for the comparison.
                            break;

                        }
                        // IsMatch is a page field, but with more than one node the inner loop
                        // always assigns it before this test, so no earlier value carries over.
                        if (IsMatch)
                        {
                            loaderIdentify.IsVisible = false;
                            txtIdentify.Text = "Identified vehicle at Vocom II (" + ipAddress + ").";
                            imgIdentify.IsVisible = true;
                            loaderCentral.IsVisible = true;
                            txtCentral.Text = $"Retrieving product data for {physicalProduct.Nodes[0].ProductId.ChassisId} from central systems...";
                            txtCentral.IsVisible = true;
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                // Fetches the product from central systems by the first node's
                                // chassis id, filtered to software content; without internet
                                // vdaProduct keeps its current value.
                                vdaProduct = await ServiceFactory.ProductService.GetProduct(physicalProduct.Nodes[0].ProductId.ChassisId, Torronix.Apis.Nams.ProductConfiguration.ContentFilterType.Software);
                            }
                            var firstNode = physicalProduct.Nodes.FirstOrDefault();
                            // Stores the chassis as series and number joined by a hyphen, e.g.
                            // series "A" and number "123" give "A-123".
                            App.ChessisNumber = firstNode.ProductId.ChassisId.ChassisSeries + "-" + firstNode.ProductId.ChassisId.ChassisNumber;
                            loaderCentral.IsVisible = false;
                            txtCentral.Text = $"Retrieved product data for {physicalProduct.Nodes[0].ProductId.ChassisId} from central systems...";
                            imgCentral.IsVisible = true;
                            await Navigation.PushAsync(new ReadDataFromVehiclePage(this.jwtStorage, deviceIdReader, loginStarter, vdaProduct, physicalProduct, activityScheduler, ServiceFactory, User, this.IpAddress, jobCardSession));

                        }
                        else
                        {
                            loaderIdentify.IsVisible = false;
                            txtIdentify.Text = "Identified vehicle at (" + ipAddress + ").";
                            imgIdentify.IsVisible = true;
                            // The chassis page receives the per-node rows and null in place of a
                            // central product, since no product has been fetched on this path.
                            await Navigation.PushAsync(new ChassesIdPage(this.jwtStorage, deviceIdReader, loginStarter, chassisRows
                            , null, physicalProduct, activityScheduler, ServiceFactory, User, this.IpAddress, jobCardSession));
                        }
                    }
                    else
                    {
                        // Here there is at most one node; the code indexes Nodes[0] and reads its
                        // chassis id, so no nodes or a missing chassis id throws and the catch
                        // shows the alert.
                        loaderIdentify.IsVisible = false;
                        txtIdentify.Text = "Identified vehicle at Vocom II (" + ipAddress + ").";
                        imgIdentify.IsVisible = true;
                        loaderCentral.IsVisible = true;
                        txtCentral.Text = $"Retrieving product data for {physicalProduct.Nodes[0].ProductId.ChassisId} from central systems...";
                        txtCentral.IsVisible = true;
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            vdaProduct = await ServiceFactory.ProductService.GetProduct(physicalProduct.Nodes[0].ProductId.ChassisId, Torronix.Apis.Nams.ProductConfiguration.ContentFilterType.Software);
                        }
                        var firstNode = physicalProduct.Nodes.FirstOrDefault();
                        App.ChessisNumber = firstNode.ProductId.ChassisId.ChassisSeries + "-" + firstNode.ProductId.ChassisId.ChassisNumber;
                        loaderCentral.IsVisible = false;
                        txtCentral.Text = $"Retrieved product data for {physicalProduct.Nodes[0].ProductId.ChassisId} from central systems...";
                        imgCentral.IsVisible = true;
                        await Navigation.PushAsync(new ReadDataFromVehiclePage(this.jwtStorage, deviceIdReader, loginStarter, vdaProduct, physicalProduct, activityScheduler, ServiceFactory, User, this.IpAddress, jobCardSession));


                    }
                }
                else
                {
                    // Offline, no identification or central lookup runs; the read-data page is
                    // opened with whatever vdaProduct and physicalProduct the page already holds,
                    // and the chassis is recorded as "-".
                    if (connectionStatus == "Dongle connected")
                    {
                        App.ChessisNumber = "-";
                        loaderCentral.IsVisible = false;
                        txtCentral.Text = "";
                        imgCentral.IsVisible = true;
                        await Navigation.PushAsync(new ReadDataFromVehiclePage(this.jwtStorage, deviceIdReader, loginStarter, vdaProduct, physicalProduct, activityScheduler, ServiceFactory, User, this.IpAddress, jobCardSession));
                    }
                    else
                    {
                        await DisplayAlert("Error", "Dongle not connecting.", "OK");
                    }

                }
            }
            catch (Exception ex)
            {
                // Logging and disposal run only with internet, the only path on which the
                // scheduler is requested; the null-conditional covers a failure before it was
                // assigned.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    ServiceFactory.Log.Error(ex.ToString());
                    activityScheduler?.Dispose();
                }
                alert.IsVisible = true;
                // Shows the innermost exception's message from GetRootException, followed by a
                // reminder about the ignition key position.
                txt.Text = "Unable to connect to " + ipAddress + ". \n\n " + ex.GetRootException().Message + " \n Kindly check ignition key position must be in ON position.";
            }
        }
        #endregion
    }
}
