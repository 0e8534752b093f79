/*
 * Reads the current fault codes from the vehicle, turns them into display rows for four
 * control-unit lists on the fault page, and uploads a summary of them. GetFaultListAsync picks a
 * local DTC description file by App.Bs, awaits ReadFaultsFromVehicle, copies the result into
 * FaultModel objects grouped by node ID, then walks physicalProduct.Nodes and fills the list for
 * each of the four node IDs it handles. Each fault row gets a code string, formatted dates and
 * count, a description from the local file, and text and colour for its status and lamp, and is
 * also added to UploadDTCList. After the loop the rows are uploaded when online and cached in
 * App.GlDTCModel, and the page's busy flag and popup are cleared.
 */
using Acr.UserDialogs;
using BeldaRen.Model;
using BeldaRen.Model.FaultM;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it, and any exception inside is
        /// handled by its own catch block. It shares state with the rest of the page through
        /// LocalDtcList, nodeList, UploadDTCList, Working and the named list and grid controls.
        /// </summary>
        private async void GetFaultListAsync()
        {
            try
            {
                // There is one list per handled node. A node with no faults keeps its empty list,
                // and that empty list is what gets cached in App.GlDTCModel at the end.
                List<FaultModel> emsItemSource = new List<FaultModel>();
                List<FaultModel> iecuItemSource = new List<FaultModel>();
                List<FaultModel> acmItemSource = new List<FaultModel>();
                List<FaultModel> tgw2ItemSource = new List<FaultModel>();
                // Each reading uploads only the faults it found.
                UploadDTCList.dtc = new List<DtcListModel>();
                // The local description file is chosen by App.Bs. For any other value of App.Bs,
                // LocalDtcList keeps whatever it held before this call.
                if (App.Bs == "BS6")
                {
                    LocalDtcList = services.ReadDtcList("MDE_BS6_DTC List.txt");
                }
                else if (App.Bs == "BS4")
                {
                    LocalDtcList = services.ReadDtcList("MDE_BS4_DTC_List.txt");
                }

                // The vehicle read is awaited before anything on the page changes, and every later
                // step works on its result.
                var Faults = await ReadFaultsFromVehicle();
                // The JSON round trip turns the returned faults into new FaultModel objects, so
                // the display fields set below are written on these copies and not on Faults. The
                // copies are then grouped by NodeId.Id, each group holding the node ID as GroupID
                // and that node's faults as CustomerList.
                var g = JsonConvert.DeserializeObject<List<FaultModel>>(JsonConvert.SerializeObject(Faults)).GroupBy(u => u.NodeId.Id).Select(grp => new { GroupID = grp.Key, CustomerList = grp.ToList() }).ToList();

                // Only nodes of the connected product are visited. Among them only the four IDs in
                // the switch do anything, because the switch has no default case and skips every
                // other ID.
                foreach (var item in physicalProduct.Nodes)
                {
                    switch (item.NodeId.Id)
                    {
                        // The four cases repeat the same steps with different controls. Each takes
                        // the node's group, fills its rows, shows the list, adds the rows to the
                        // upload and records the node ID. When there is no group, it shows the
                        // node's message grid instead.
                        case "(1.1.0)":
                            // FirstOrDefault returns null when the vehicle reported no fault for
                            // this node, which selects the else branch.
                            var result = g.FirstOrDefault(x => x.GroupID == item.NodeId.Id);
                            if (result != null)
                            {
                                emsItemSource = result.CustomerList;
                                // With faults present, the list is shown and both the message grid
                                // and the whitespace grid are hidden.
                                EmsfaultList.IsVisible = true;
                                grdEmsSms.IsVisible = false;
                                grdEmsWhiteSpace.IsVisible = false;
                                // Each fault in the group is filled in place. The fields written
                                // here are the ones the bound list and the upload read.
                                foreach (FaultModel emsItem in emsItemSource)
                                {
                                    // The code string is the component display value, a dash, the
                                    // category, then the subtype in uppercase hex without padding.
                                    // For example, display value "ABC", a category printing as "1"
                                    // and subtype 26 give "ABC-11A". The description lookup below
                                    // matches against this exact string.
                                    emsItem.Identifier.FailureName = string.Format("{0}-{1}{2}", emsItem.Identifier.FailureComponentIdentifierDisplayValue, emsItem.Identifier.FailureCategory, emsItem.Identifier.FailureSubType.ToString("X"));
                                    // The dd-MM-yyyy pattern gives a two-digit day, a two-digit
                                    // month and a four-digit year. When a date or the count is
                                    // null, the ?. operator leaves the matching Identifier field
                                    // null.
                                    emsItem.Identifier.FirstOccurence = emsItem.FaultExtendedData.FirstOccurence?.ToString("dd-MM-yyyy");
                                    emsItem.Identifier.LastOccurence = emsItem.FaultExtendedData.LastOccurence?.ToString("dd-MM-yyyy");
                                    emsItem.Identifier.OccurenceCount = emsItem.FaultExtendedData.OccurenceCount?.ToString();

                                    // The first entry in the local file whose DTCCode equals the
                                    // built code supplies the description. The comparison is exact
                                    // and case-sensitive, so the file's codes must use the same
                                    // form and uppercase hex.
                                    var faultDiscription = LocalDtcList.DTCList.FirstOrDefault(x => x.DTCCode == emsItem.Identifier.FailureName);
                                    if (faultDiscription == null)
                                    {
                                        // A code absent from the local file still appears in the
                                        // list and is still uploaded, with this fixed text as its
                                        // description.
                                        emsItem.Identifier.Discription = "Desscription not found";
                                    }
                                    else
                                    {
                                        emsItem.Identifier.Discription = faultDiscription.DTCDescription;
                                    }
                                    // Red marks an active fault and green an inactive one. The
                                    // Status text set here is also the first word of the upload
                                    // status.
                                    if (emsItem.FaultStatus.IsActive)
                                    {
                                        emsItem.FaultStatus.StatusColor = "#FF0000";
                                        emsItem.FaultStatus.Status = "Active";
                                    }
                                    else
                                    {
                                        emsItem.FaultStatus.StatusColor = "#00FF00";
                                        emsItem.FaultStatus.Status = "Inactive";
                                    }

                                    // The lamp text and colour follow IsWarningIndicatorRequested
                                    // separately from IsActive, so a row can be inactive with its
                                    // lamp on.
                                    if (emsItem.FaultStatus.IsWarningIndicatorRequested)
                                    {
                                        emsItem.FaultStatus.LampStatus = "LampOn";
                                        emsItem.FaultStatus.LampColor = "#FF0000";
                                    }
                                    else
                                    {
                                        emsItem.FaultStatus.LampStatus = "LampOff";
                                        emsItem.FaultStatus.LampColor = "#00FF00";
                                    }
                                }
                                // ItemsSource is set only after every row in the group has all its
                                // display fields filled.
                                EmsfaultList.ItemsSource = emsItemSource;
                                foreach (var emsItem in emsItemSource)
                                {
                                    // The upload status is Status and LampStatus joined by a
                                    // space, for example "Active LampOn". dtc_record is always 0.
                                    UploadDTCList.dtc.Add(new DtcListModel() { description = emsItem.Identifier.Discription, dtc_record = 0, status = emsItem.FaultStatus.Status + " " + emsItem.FaultStatus.LampStatus, value = emsItem.Identifier.FailureName });
                                }
                                // The NodeId object is taken from the original Faults, not from
                                // the copies, and appended to nodeList. This method never clears
                                // nodeList, so entries added before this call stay in it.
                                var emsNodeId = Faults.FirstOrDefault(x => x.NodeId.Id == item.NodeId.Id).NodeId;
                                nodeList.Add(emsNodeId);
                            }
                            else
                            {
                                // Without faults, the list is hidden and the message grid is shown
                                // in its place.
                                EmsfaultList.IsVisible = false;
                                grdEmsSms.IsVisible = true;
                                grdEmsWhiteSpace.IsVisible = false;
                            }

                            break;
                        // Same steps as the first case, applied to the IecufaultList, IecuFaultSms
                        // and grdIECUWhiteSpace controls.
                        case "(6.2.0)":
                            var iecuResult = g.FirstOrDefault(x => x.GroupID == item.NodeId.Id);
                            if (iecuResult != null)
                            {
                                iecuItemSource = iecuResult.CustomerList;

                                IecufaultList.IsVisible = true;
                                IecuFaultSms.IsVisible = false;
                                grdIECUWhiteSpace.IsVisible = false;
                                // Each row is filled in place before IecufaultList is bound,
                                // exactly as for the first node.
                                foreach (FaultModel iecuItem in iecuItemSource)
                                {
                                    iecuItem.Identifier.FailureName = string.Format("{0}-{1}{2}", iecuItem.Identifier.FailureComponentIdentifierDisplayValue, iecuItem.Identifier.FailureCategory, iecuItem.Identifier.FailureSubType.ToString("X"));
                                    iecuItem.Identifier.FirstOccurence = iecuItem.FaultExtendedData.FirstOccurence?.ToString("dd-MM-yyyy");
                                    iecuItem.Identifier.LastOccurence = iecuItem.FaultExtendedData.LastOccurence?.ToString("dd-MM-yyyy");
                                    iecuItem.Identifier.OccurenceCount = iecuItem.FaultExtendedData.OccurenceCount?.ToString();

                                    var faultDiscription = LocalDtcList.DTCList.FirstOrDefault(x => x.DTCCode == iecuItem.Identifier.FailureName);
                                    if (faultDiscription == null)
                                    {
                                        iecuItem.Identifier.Discription = "Desscription not found";
                                    }
                                    else
                                    {
                                        iecuItem.Identifier.Discription = faultDiscription.DTCDescription;
                                    }
                                    if (iecuItem.FaultStatus.IsActive)
                                    {
                                        iecuItem.FaultStatus.StatusColor = "#FF0000";
                                        iecuItem.FaultStatus.Status = "Active";
                                    }
                                    else
                                    {
                                        iecuItem.FaultStatus.StatusColor = "#00FF00";
                                        iecuItem.FaultStatus.Status = "Inactive";
                                    }

                                    if (iecuItem.FaultStatus.IsWarningIndicatorRequested)
                                    {
                                        iecuItem.FaultStatus.LampStatus = "LampOn";
                                        iecuItem.FaultStatus.LampColor = "#FF0000";
                                    }
                                    else
                                    {
                                        iecuItem.FaultStatus.LampStatus = "LampOff";
                                        iecuItem.FaultStatus.LampColor = "#00FF00";
                                    }
                                }
                                IecufaultList.ItemsSource = iecuItemSource;
                                foreach (var iecuItem in iecuItemSource)
                                {
                                    // Rows from every handled node go into the single
                                    // UploadDTCList.dtc list, in the order the nodes appear in
                                    // physicalProduct.Nodes.
                                    UploadDTCList.dtc.Add(new DtcListModel() { description = iecuItem.Identifier.Discription, dtc_record = 0, status = iecuItem.FaultStatus.Status + " " + iecuItem.FaultStatus.LampStatus, value = iecuItem.Identifier.FailureName });
                                }
                                var iecuNodeId = Faults.FirstOrDefault(x => x.NodeId.Id == item.NodeId.Id).NodeId;
                                nodeList.Add(iecuNodeId);
                            }
                            else
                            {
                                IecufaultList.IsVisible = false;
                                IecuFaultSms.IsVisible = true;
                                grdIECUWhiteSpace.IsVisible = false;
                            }

                            break;
                        // Same steps again, applied to the AcmfaultList, grdACMSms and
                        // grdACMWhiteSpace controls.
                        case "(2.1.0)":
                            var acmResult = g.FirstOrDefault(x => x.GroupID == item.NodeId.Id);
                            if (acmResult != null)
                            {
                                acmItemSource = acmResult.CustomerList;
                                AcmfaultList.IsVisible = true;
                                grdACMSms.IsVisible = false;
                                grdACMWhiteSpace.IsVisible = false;
                                // Here too the code string, dates, description and colours are set
                                // on each row before the list is bound.
                                foreach (FaultModel acmItem in acmItemSource)
                                {
                                    acmItem.Identifier.FailureName = string.Format("{0}-{1}{2}", acmItem.Identifier.FailureComponentIdentifierDisplayValue, acmItem.Identifier.FailureCategory, acmItem.Identifier.FailureSubType.ToString("X"));
                                    acmItem.Identifier.FirstOccurence = acmItem.FaultExtendedData.FirstOccurence?.ToString("dd-MM-yyyy");
                                    acmItem.Identifier.LastOccurence = acmItem.FaultExtendedData.LastOccurence?.ToString("dd-MM-yyyy");
                                    acmItem.Identifier.OccurenceCount = acmItem.FaultExtendedData.OccurenceCount?.ToString();


                                    var faultDiscription = LocalDtcList.DTCList.FirstOrDefault(x => x.DTCCode == acmItem.Identifier.FailureName);
                                    if (faultDiscription == null)
                                    {
                                        acmItem.Identifier.Discription = "Desscription not found";
                                    }
                                    else
                                    {
                                        acmItem.Identifier.Discription = faultDiscription.DTCDescription;
                                    }

                                    if (acmItem.FaultStatus.IsActive)
                                    {
                                        acmItem.FaultStatus.StatusColor = "#FF0000";
                                        acmItem.FaultStatus.Status = "Active";
                                    }
                                    else
                                    {
                                        acmItem.FaultStatus.StatusColor = "#00FF00";
                                        acmItem.FaultStatus.Status = "Inactive";
                                    }
                                    if (acmItem.FaultStatus.IsWarningIndicatorRequested)
                                    {
                                        acmItem.FaultStatus.LampStatus = "LampOn";
                                        acmItem.FaultStatus.LampColor = "#FF0000";
                                    }
                                    else
                                    {
                                        acmItem.FaultStatus.LampStatus = "LampOff";
                                        acmItem.FaultStatus.LampColor = "#00FF00";
                                    }

                                }
                                AcmfaultList.ItemsSource = acmItemSource;
                                foreach (var acmItem in acmItemSource)
                                {
                                    UploadDTCList.dtc.Add(new DtcListModel() { description = acmItem.Identifier.Discription, dtc_record = 0, status = acmItem.FaultStatus.Status + " " + acmItem.FaultStatus.LampStatus, value = acmItem.Identifier.FailureName });
                                }
                                var acmNodeId = Faults.FirstOrDefault(x => x.NodeId.Id == item.NodeId.Id).NodeId;
                                nodeList.Add(acmNodeId);
                            }
                            else
                            {
                                AcmfaultList.IsVisible = false;
                                grdACMSms.IsVisible = true;
                                grdACMWhiteSpace.IsVisible = false;
                            }
                            break;
                        // The last handled node follows the same steps, applied to the
                        // Tgw2faultList, grdTgw2Sms and grdTGW2WhiteSpace controls.
                        case "(12.1.0)":
                            var tgw2Result = g.FirstOrDefault(x => x.GroupID == item.NodeId.Id);
                            if (tgw2Result != null)
                            {
                                tgw2ItemSource = tgw2Result.CustomerList;
                                Tgw2faultList.IsVisible = true;
                                grdTgw2Sms.IsVisible = false;
                                grdTGW2WhiteSpace.IsVisible = false;
                                // These rows are filled the same way, so a code missing from the
                                // local file gets the fixed description text here as well.
                                foreach (FaultModel tgw2Item in tgw2ItemSource)
                                {
                                    tgw2Item.Identifier.FailureName = string.Format("{0}-{1}{2}", tgw2Item.Identifier.FailureComponentIdentifierDisplayValue, tgw2Item.Identifier.FailureCategory, tgw2Item.Identifier.FailureSubType.ToString("X"));
                                    tgw2Item.Identifier.FirstOccurence = tgw2Item.FaultExtendedData.FirstOccurence?.ToString("dd-MM-yyyy");
                                    tgw2Item.Identifier.LastOccurence = tgw2Item.FaultExtendedData.LastOccurence?.ToString("dd-MM-yyyy");
                                    tgw2Item.Identifier.OccurenceCount = tgw2Item.FaultExtendedData.OccurenceCount?.ToString();

                                    var faultDiscription = LocalDtcList.DTCList.FirstOrDefault(x => x.DTCCode == tgw2Item.Identifier.FailureName);
                                    if (faultDiscription == null)
                                    {
                                        tgw2Item.Identifier.Discription = "Desscription not found";
                                    }
                                    else
                                    {
                                        tgw2Item.Identifier.Discription = faultDiscription.DTCDescription;
                                    }
                                    if (tgw2Item.FaultStatus.IsActive)
                                    {
                                        tgw2Item.FaultStatus.StatusColor = "#FF0000";
                                        tgw2Item.FaultStatus.Status = "Active";
                                    }
                                    else
                                    {
                                        tgw2Item.FaultStatus.StatusColor = "#00FF00";
                                        tgw2Item.FaultStatus.Status = "Inactive";
                                    }

                                    if (tgw2Item.FaultStatus.IsWarningIndicatorRequested)
                                    {
                                        tgw2Item.FaultStatus.LampStatus = "LampOn";
                                        tgw2Item.FaultStatus.LampColor = "#FF0000";
                                    }
                                    else
                                    {
                                        tgw2Item.FaultStatus.LampStatus = "LampOff";
                                        tgw2Item.FaultStatus.LampColor = "#00FF00";
                                    }
                                }
                                Tgw2faultList.ItemsSource = tgw2ItemSource;
                                foreach (var tgw2Item in tgw2ItemSource)
                                {
                                    UploadDTCList.dtc.Add(new DtcListModel() { description = tgw2Item.Identifier.Discription, dtc_record = 0, status = tgw2Item.FaultStatus.Status + " " + tgw2Item.FaultStatus.LampStatus, value = tgw2Item.Identifier.FailureName });
                                }
                                var tgw2NodeId = Faults.FirstOrDefault(x => x.NodeId.Id == item.NodeId.Id).NodeId;
                                nodeList.Add(tgw2NodeId);
                            }
                            else
                            {
                                // When this node has no faults, its list is hidden and the message
                                // grid is shown, as in the other cases.
                                Tgw2faultList.IsVisible = false;
                                grdTgw2Sms.IsVisible = true;
                                grdTGW2WhiteSpace.IsVisible = false;
                            }
                            break;
                    }
                }
                //Uploading DTC records
                if (UploadDTCList.dtc.Count > 0 && !App.IsOffline)
                {
                    // The upload runs only when at least one fault row was collected and
                    // App.IsOffline is false. If it throws, the catch shows the error and the
                    // caching steps below are skipped, though the lists already bound stay on the
                    // page.
                    await apiServices.UploadingDTCRecords(UploadDTCList, App.SessionId);
                }
                // This point is reached only when the whole reading succeeded. The whitespace
                // grids are hidden for all four nodes, including any node that was not in
                // physicalProduct.Nodes and so was never touched in the loop.
                Working = false;
                grdEmsWhiteSpace.IsVisible = false;
                grdIECUWhiteSpace.IsVisible = false;
                grdACMWhiteSpace.IsVisible = false;
                grdTGW2WhiteSpace.IsVisible = false;
                // The cached lists are the same objects bound as ItemsSource, or the empty lists
                // for nodes without faults.
                App.GlDTCModel.Last_EmsFaultList = emsItemSource;
                App.GlDTCModel.Last_IecuFaultList = iecuItemSource;
                App.GlDTCModel.Last_AcmFaultList = acmItemSource;
                App.GlDTCModel.Last_Tgw2FaultList = tgw2ItemSource;
                // Setting the locals to null leaves the cache and the bound page lists intact,
                // because both still refer to the list objects.
                emsItemSource = null;
                iecuItemSource = null;
                acmItemSource = null;
                tgw2ItemSource = null;

            }
            catch (Exception e)
            {
                // A failure from reading, formatting or uploading ends here, and its message is
                // shown to the user.
                Working = false;
                // DisplayAlert is not awaited, so the finally block runs and closes the popup
                // while the alert is still open.
                DisplayAlert("Error", e.Message, "OK");
            }
            finally
            {

                // Working is reset here as well, so it is false on every path out of the method,
                // and the loader that FaultButton_OnClicked opened is closed.
                Working = false;
                // Checking the stack first means nothing is popped when no popup is open. When
                // popups are open, only the top one is removed.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAsync();
            }

        }


      
    }
}
