/*
 * Compares the expected nodes of vdaProduct with the nodes read through VehicleNode, and fills
 * per-node row lists and correct or wrong icons for display under PickerParent. The vehicle read
 * is awaited once. Both sides are then serialized and read back into physicalNodeClass and
 * centralNodeClass, and the grids of an earlier run are removed before any new grid is added. Each
 * expected node chooses its target list through the shared NodeRepresentName field, and every
 * vehicle node is then checked against it. The fields IsMatch and FirstTimeMatch carry match state
 * from the module loop to the icon updates.
 */
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {

        /// <summary>
        /// Rebuilds the comparison view. The outer loop walks the expected nodes from vdaProduct.
        /// For each one, the inner loop walks every node read from the vehicle. Rows go into the
        /// per-node lists IECU_List, EMS_Part_Number_List, ACM_List and TGW2_List, which this
        /// method only adds to and removes from and never clears.
        /// </summary>
        public async Task NodeCompareMethode()
        {
            // The vehicle read sits inside this try. If VehicleNode fails, the alert at the end of
            // the method appears and the grids of the previous run stay under PickerParent,
            // because their removal comes after the read.
            try
            {
                // The read is awaited here, and its nodes are kept in a finished task, whose Result
                // is read below without blocking and is what the serialized copy below carries.
                Task<List<Torronix.Apis.Domain.Products.Node>> VehicleProductItems = Task.FromResult(await VehicleNode());
                // vdaProduct must hold the expected configuration before this method is called,
                // since its Nodes list drives the outer loop. When the method starts on the UI
                // thread, the code after the await above resumes there, because that await keeps
                // the default context capture, and the view changes below depend on that.
                Torronix.Apis.Domain.Products.Product productItem = vdaProduct; ;

                // The two JSON strings are only read back into the fields below. No other step in
                // this method uses them, and the comparison itself works on
                // VehicleProductItems.Result and productItem directly.
                var stringvehicleenginedata = JsonConvert.SerializeObject(VehicleProductItems);
                // The expected product is serialized as it stands. The object read back from this
                // text is a separate copy, so changes made through centralNodeClass do not reach
                // vdaProduct or productItem.
                var stringlocalenginedata = JsonConvert.SerializeObject(productItem);

                // physicalNodeClass is only assigned here and not read again in this method. With
                // Json.NET's default settings, JSON members that have no matching member in
                // PhysicalNodeClass are ignored rather than raising an error.
                physicalNodeClass = JsonConvert.DeserializeObject<PhysicalNodeClass>(stringvehicleenginedata);
                // centralNodeClass gets the same kind of round trip. It runs before the grids are
                // removed, so a deserialization error here also leaves the previous grids in place
                // when the final catch shows the alert.
                centralNodeClass = JsonConvert.DeserializeObject<CentralNodeClass>(stringlocalenginedata);

                // Grids from an earlier run are removed first, so that repeated calls do not stack
                // duplicate node views.
                if (PickerParent.Children.Count > 0)
                {
                    // This inner try covers only the removal. A failure here therefore never
                    // reaches the outer catch, and the node loop below still runs on whatever
                    // children remain.
                    try
                    {
                        // The children are copied to a list first, because removing from Children
                        // while enumerating it would throw.
                        var childlist = PickerParent.Children.ToList();
                        // The loop walks the snapshot from ToList. With three old grids it calls
                        // Remove three times, and Children is empty afterwards.
                        foreach (var itemchild in childlist)
                        {
                            // After the last removal, PickerParent holds only the grids that the
                            // node loop below adds, in the order the cases below run.
                            PickerParent.Children.Remove(itemchild);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only shown to the user, and the comparison still
                        // continues. DisplayAlert is not awaited.
                        DisplayAlert("Alert", $"{ex.Message}\n\n\n{ex.StackTrace}", "Ok");
                    }

                }

                // NodeRepresentName is set by this switch and selects which list and grid every
                // later switch in this pass writes to. Unknown ids become "NA", and those later
                // switches then add nothing.
                foreach (var item_central_node in productItem.Nodes)
                {
                    // Ids are compared as exact strings, parentheses included, so "(1.1.0)"
                    // selects EMS while "1.1.0" or "(1.1.1)" falls to the default. The same four
                    // ids appear in the unexpected-node switch and the icon switch below. A new
                    // node kind therefore needs a case there, in this switch and in every switch
                    // on NodeRepresentName.
                    switch (item_central_node.NodeId.Id)
                    {
                        case "(1.1.0)":
                            NodeRepresentName = "EMS";
                            // The view is built before its grid is added, so PickerParent receives
                            // whatever EMS_grd holds once CreateEMSView returns. The other three
                            // cases follow the same order.
                            CreateEMSView();
                            // Grids for expected nodes are appended in the order of
                            // productItem.Nodes, so the expected configuration sets their order
                            // among the children of PickerParent.
                            PickerParent.Children.Add(EMS_grd);

                            break;
                        case "(6.2.0)":
                            NodeRepresentName = "IECU";
                            // From here until the next expected node, every switch on
                            // NodeRepresentName writes IECU rows, to IECU_List.
                            CreateIECUView();
                            PickerParent.Children.Add(IECU_grd);

                            break;
                        case "(2.1.0)":
                            NodeRepresentName = "ACM";
                            CreateACMView();
                            PickerParent.Children.Add(ACM_grd);

                            break;
                        case "(12.1.0)":
                            NodeRepresentName = "TGW2";
                            CreateTGW2View();
                            PickerParent.Children.Add(TGW2_grd);

                            break;
                        // An expected node with any other id adds no grid. Because
                        // NodeRepresentName is now "NA", its pass adds no rows to any list.
                        default:
                            NodeRepresentName = "NA";
                            break;
                    }

                    // This runs once per expected node, so every vehicle node is visited again for
                    // each expected node. The task from VehicleNode has already finished here.
                    foreach (var vehicleItem_beforecomparied in VehicleProductItems.Result)
                    {
                        // This finds vehicle nodes absent from the expected configuration. Each
                        // gets rows showing only its own modules, and it is handled on every pass
                        // of the outer loop.
                        var val_beforecompare = productItem.Nodes.FirstOrDefault(p => p.NodeId.Id == vehicleItem_beforecomparied.NodeId.Id);
                        // FirstOrDefault returns null only when no expected node has this id. If
                        // an id appears twice in the expected list, the first hit is enough to
                        // count the vehicle node as expected.
                        if (val_beforecompare == null)
                        {
                            // A local name is used here so that NodeRepresentName, which selects
                            // the target list for the current expected node, is not overwritten.
                            var vehicleNodeName = string.Empty;
                            // The ids and views here are the same as in the expected-node switch
                            // above, so an unexpected node of a known kind still gets its own grid
                            // and list.
                            switch (vehicleItem_beforecomparied.NodeId.Id)
                            {
                                case "(1.1.0)":
                                    vehicleNodeName = "EMS";
                                    CreateEMSView();
                                    PickerParent.Children.Add(EMS_grd);

                                    break;
                                case "(6.2.0)":
                                    vehicleNodeName = "IECU";
                                    CreateIECUView();
                                    PickerParent.Children.Add(IECU_grd);

                                    break;
                                case "(2.1.0)":
                                    vehicleNodeName = "ACM";
                                    // The grid is added even though the current expected node is a
                                    // different one. For example, with only EMS expected and EMS
                                    // plus ACM read from the vehicle, the single outer pass first
                                    // adds the EMS grid, then this ACM grid for the unexpected ACM
                                    // node.
                                    CreateACMView();
                                    PickerParent.Children.Add(ACM_grd);
                                    break;
                                case "(12.1.0)":
                                    vehicleNodeName = "TGW2";
                                    CreateTGW2View();
                                    PickerParent.Children.Add(TGW2_grd);

                                    break;
                                // A vehicle node with an unknown id is neither shown nor listed.
                                // vehicleNodeName becomes "NA", and the switch below reaches its
                                // default.
                                default:
                                    vehicleNodeName = "NA";
                                    break;
                            }
                            // Rows follow vehicleNodeName, the kind of the vehicle node itself,
                            // and not NodeRepresentName. They therefore land in the list of the
                            // node that was read, not in the list of the expected node being
                            // walked.
                            switch (vehicleNodeName)
                            {
                                case "IECU":
                                    // Each module of the unexpected node becomes one row, without
                                    // any check for rows already in IECU_List. An unexpected node
                                    // with two modules adds two rows on this pass.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        // Red (#FF0000) marks the side that is missing or differs,
                                        // and grey (#6e6e6e) is the normal text colour. Here the
                                        // expected column is the missing one.
                                        PartNumberModel partNumberModel = new PartNumberModel()
                                        {
                                            CentralPartNumber = "---------",
                                            RepresentName = GetTypeRepresentName(vehicle_Module),
                                            VehiclePartNumber = vehicle_Module.PartNumber,
                                            CentralTextColor = "#FF0000",
                                            VehicleTextColor = "#6e6e6e",

                                        };
                                        // The display name comes from GetTypeRepresentName on the
                                        // vehicle module, since no expected module exists here to
                                        // supply one.
                                        IECU_List.Add(partNumberModel);

                                    }
                                    break;
                                case "EMS":
                                    // The EMS case follows the IECU pattern, but its rows go to
                                    // EMS_Part_Number_List, the list every other EMS branch in
                                    // this method uses as well.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        PartNumberModel partNumberModel = new PartNumberModel()
                                        {
                                            CentralPartNumber = "---------",
                                            VehiclePartNumber = vehicle_Module.PartNumber,
                                            RepresentName = GetTypeRepresentName(vehicle_Module),
                                            CentralTextColor = "#FF0000",
                                            VehicleTextColor = "#6e6e6e",

                                        };
                                        EMS_Part_Number_List.Add(partNumberModel);

                                    }
                                    break;
                                case "ACM":
                                    // ACM rows from an unexpected node go to ACM_List, in the same
                                    // form as the IECU and EMS rows above.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        PartNumberModel partNumberModel = new PartNumberModel()
                                        {
                                            CentralPartNumber = "---------",
                                            VehiclePartNumber = vehicle_Module.PartNumber,
                                            RepresentName = GetTypeRepresentName(vehicle_Module),
                                            CentralTextColor = "#FF0000",
                                            VehicleTextColor = "#6e6e6e",

                                        };
                                        ACM_List.Add(partNumberModel);

                                    }
                                    break;
                                case "TGW2":
                                    // TGW2 rows from an unexpected node go to TGW2_List, again
                                    // with dashes in the expected column.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        PartNumberModel partNumberModel = new PartNumberModel()
                                        {
                                            CentralPartNumber = "---------",
                                            VehiclePartNumber = vehicle_Module.PartNumber,
                                            RepresentName = GetTypeRepresentName(vehicle_Module),
                                            CentralTextColor = "#FF0000",
                                            VehicleTextColor = "#6e6e6e",

                                        };
                                        TGW2_List.Add(partNumberModel);

                                    }
                                    break;
                                default://other
                                    // This default writes to the local name, so the shared
                                    // NodeRepresentName for the current expected node is kept.
                                    vehicleNodeName = "NA";
                                    break;

                            }
                        }
                        // When the vehicle node and the expected node share an id, the modules are
                        // compared. Otherwise the else branch below only seeds expected-only rows.
                        if (vehicleItem_beforecomparied.NodeId.Id == item_central_node.NodeId.Id)
                        {
                            // Both sides are grouped by module Type, with the group key in TypeKey,
                            // so that whole types present on only one side can be found.
                            var centralModulesByType = item_central_node.Modules.GroupBy(m => m.Type)
                          .Select(group => new { TypeKey = group.Key, CustomerList = group.ToList() })
                          .ToList();
                            // Grouping uses Type as the key, so modules that share a type land in
                            // one group. An expected node with two modules of type X yields one
                            // group whose CustomerList holds both.
                            var vehicleModulesByType = vehicleItem_beforecomparied.Modules.GroupBy(m => m.Type)
                                          .Select(group => new { TypeKey = group.Key, CustomerList = group.ToList() })
                                          .ToList();
                            // Only expected groups are walked here. Vehicle types that the
                            // expected node lacks are picked up by the vehicle-only step after the
                            // module comparison.
                            foreach (var centralGroup in centralModulesByType)
                            {
                                // When the vehicle has no module of this type, every expected
                                // module of the type becomes a row with dashes in the vehicle
                                // column marked red.
                                var moduleCompare = vehicleModulesByType.FirstOrDefault(a => a.TypeKey == centralGroup.TypeKey);
                                // A type counts as present when the vehicle has at least one
                                // module of it, whatever its part number. For example, with
                                // expected types X and Y and only X on the vehicle, the Y modules
                                // get rows here, while the X modules go on to the pairwise
                                // comparison.
                                if (moduleCompare == null)
                                {
                                    // The ids of the two nodes are equal here, so
                                    // NodeRepresentName names the kind of both, and the rows go to
                                    // that shared list.
                                    switch (NodeRepresentName)
                                    {
                                        case "IECU":

                                            // The loop variable is named vehicle_Module but holds
                                            // an expected module from centralGroup.CustomerList.
                                            // Its part number fills the expected column.
                                            foreach (Module vehicle_Module in centralGroup.CustomerList)
                                            {
                                                PartNumberModel partNumberModel = new PartNumberModel()
                                                {
                                                    CentralPartNumber = vehicle_Module.PartNumber,
                                                    RepresentName = GetTypeRepresentName(vehicle_Module),
                                                    VehiclePartNumber = "---------",
                                                    CentralTextColor = "#6e6e6e",
                                                    VehicleTextColor = "#FF0000",

                                                };
                                                // Neither the match branch nor the mismatch branch
                                                // below can pair a vehicle module with these
                                                // expected modules. Both need a vehicle module of
                                                // the same type, and this type has none on the
                                                // vehicle.
                                                IECU_List.Add(partNumberModel);

                                            }



                                            break;
                                        case "EMS":
                                            // EMS expected-only rows for a missing type go to
                                            // EMS_Part_Number_List.
                                            foreach (Module vehicle_Module in centralGroup.CustomerList)
                                            {
                                                PartNumberModel partNumberModel = new PartNumberModel()
                                                {
                                                    CentralPartNumber = vehicle_Module.PartNumber,
                                                    VehiclePartNumber = "---------",
                                                    RepresentName = GetTypeRepresentName(vehicle_Module),
                                                    CentralTextColor = "#6e6e6e",
                                                    VehicleTextColor = "#FF0000",

                                                };
                                                EMS_Part_Number_List.Add(partNumberModel);

                                            }



                                            break;
                                        case "ACM":
                                            // ACM expected-only rows for a missing type go to
                                            // ACM_List.
                                            foreach (Module vehicle_Module in centralGroup.CustomerList)
                                            {
                                                PartNumberModel partNumberModel = new PartNumberModel()
                                                {
                                                    CentralPartNumber = vehicle_Module.PartNumber,
                                                    RepresentName = GetTypeRepresentName(vehicle_Module),
                                                    VehiclePartNumber = "---------",
                                                    CentralTextColor = "#6e6e6e",
                                                    VehicleTextColor = "#FF0000",

                                                };
                                                ACM_List.Add(partNumberModel);

                                            }



                                            break;
                                        case "TGW2":

                                            // TGW2 expected-only rows for a missing type go to
                                            // TGW2_List.
                                            foreach (Module vehicle_Module in centralGroup.CustomerList)
                                            {
                                                PartNumberModel partNumberModel = new PartNumberModel()
                                                {
                                                    CentralPartNumber = vehicle_Module.PartNumber,
                                                    RepresentName = GetTypeRepresentName(vehicle_Module),
                                                    VehiclePartNumber = "---------",
                                                    CentralTextColor = "#6e6e6e",
                                                    VehicleTextColor = "#FF0000",

                                                };
                                                TGW2_List.Add(partNumberModel);

                                            }


                                            break;
                                        // This is reached only when NodeRepresentName is already
                                        // "NA", so the assignment leaves it unchanged and the
                                        // missing types add no rows.
                                        default:
                                            NodeRepresentName = "NA";
                                            break;

                                    }

                                }

                            }


                            // Every expected module is compared with every vehicle module, so the
                            // work grows as the product of the two module counts.
                            foreach (var ecu in item_central_node.Modules)
                            {
                                // The order of the vehicle modules decides which branch writes
                                // first. With expected A of type X and vehicle modules A then B,
                                // both of type X, A writes the row A | A. B then finds that row
                                // and adds nothing, so the mismatch never shows.
                                foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                {

                                    // A full match needs both the part number and the module type
                                    // to be equal. IsMatch records that at least one vehicle
                                    // module matched this expected module, and it stays true until
                                    // reset after the icon update.
                                    if (vehicle_Module.PartNumber == ecu.PartNumber && vehicle_Module.Type == ecu.Type)
                                    {
                                        // IsMatch is set before the switch. An expected node of
                                        // unknown kind, which writes no rows, still counts as
                                        // matched for the icon logic below.
                                        IsMatch = true;
                                        // Here NodeRepresentName is the kind of both nodes, since
                                        // their ids are equal, so the match row goes to the list
                                        // of that shared kind.
                                        switch (NodeRepresentName)
                                        {
                                            case "IECU":
                                                // This takes the last row for this expected part and
                                                // display name, so a row added earlier for it is
                                                // replaced rather than duplicated. For example, a
                                                // "part differs" row from an earlier vehicle module
                                                // gives way to the matching row.
                                                var iecudata = IECU_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                if (iecudata != null)
                                                {
                                                    // Removing and adding again moves this part's row to
                                                    // the end of IECU_List, after every row already in
                                                    // it. Matched rows therefore tend to collect at the
                                                    // end of the list.
                                                    IECU_List.Remove(iecudata);

                                                    var currentcolor_iecu = string.Empty;
                                                    // This branch is only reached when the part numbers
                                                    // are equal, so this test always picks grey.
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_iecu = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_iecu = "#FF0000";
                                                    }
                                                    // The new row keeps the expected part number and
                                                    // display name as its key. The next lookup for the
                                                    // same expected module finds it again, which is what
                                                    // stops the mismatch branch from adding a second
                                                    // row.
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_iecu

                                                    };
                                                    IECU_List.Add(partNumberModel);
                                                }
                                                else
                                                {
                                                    // When no row exists yet, the match row is simply
                                                    // appended. Both branches end with this row as the
                                                    // last one for its part and display name.
                                                    var currentcolor_iecu = string.Empty;
                                                    // The same condition as in the branch above holds
                                                    // here too, so VehicleTextColor is grey.
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_iecu = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_iecu = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_iecu

                                                    };
                                                    IECU_List.Add(partNumberModel);
                                                }


                                                break;
                                            case "EMS":
                                                // The EMS case repeats the IECU steps on
                                                // EMS_Part_Number_List. It finds the last row for
                                                // this expected part and display name, drops that
                                                // row if present, then appends the grey match row.
                                                var emsdata = EMS_Part_Number_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                if (emsdata != null)
                                                {
                                                    EMS_Part_Number_List.Remove(emsdata);
                                                    var currentcolor_ems = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_ems = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_ems = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_ems

                                                    };
                                                    EMS_Part_Number_List.Add(partNumberModel);
                                                }
                                                else
                                                {
                                                    // Without an earlier EMS row for this part, the
                                                    // match row is appended as a new row.
                                                    var currentcolor_ems = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_ems = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_ems = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_ems

                                                    };
                                                    EMS_Part_Number_List.Add(partNumberModel);
                                                }

                                                break;
                                            case "ACM":
                                                // The ACM case repeats the same find, drop and
                                                // append steps on ACM_List.
                                                var acmdata = ACM_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                if (acmdata != null)
                                                {
                                                    ACM_List.Remove(acmdata);
                                                    var currentcolor_acm = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_acm = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_acm = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_acm

                                                    };
                                                    ACM_List.Add(partNumberModel);
                                                }
                                                else
                                                {
                                                    var currentcolor_acm = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_acm = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_acm = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_acm

                                                    };
                                                    ACM_List.Add(partNumberModel);
                                                }

                                                break;
                                            case "TGW2":
                                                // The TGW2 case repeats the same find, drop and
                                                // append steps on TGW2_List.
                                                var tgw2data = TGW2_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                if (tgw2data != null)
                                                {
                                                    TGW2_List.Remove(tgw2data);
                                                    var currentcolor_tgw2 = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_tgw2 = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_tgw2 = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_tgw2

                                                    };
                                                    TGW2_List.Add(partNumberModel);
                                                }
                                                else
                                                {
                                                    var currentcolor_tgw2 = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_tgw2 = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_tgw2 = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_tgw2

                                                    };
                                                    TGW2_List.Add(partNumberModel);
                                                }


                                                break;
                                            default:
                                                // As in the other defaults in this pass,
                                                // NodeRepresentName is already "NA" when this runs,
                                                // so nothing changes and no row is written.
                                                NodeRepresentName = "NA";
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // This branch runs for each vehicle module that differs
                                        // from the expected one in part number, type or both. Most
                                        // such modules add nothing, because a row is written only
                                        // under the condition below.
                                        switch (NodeRepresentName)
                                        {
                                            case "IECU":

                                                // The key is the same one the match branch uses. A
                                                // row written by either branch for this expected
                                                // module therefore blocks any further mismatch row
                                                // for it.
                                                var iecudata = IECU_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                // On a mismatch, a row is added only when this
                                                // expected part has no row yet and the types agree.
                                                // For example, expected type X part A against
                                                // vehicle type X part B gives the row A | B with B
                                                // in red.
                                                if (iecudata == null && vehicle_Module.Type == ecu.Type)
                                                {
                                                    var currentcolor_iecu = string.Empty;
                                                    // Here the types are equal and the pair is not a
                                                    // full match, so the part numbers differ and this
                                                    // test always picks red.
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_iecu = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_iecu = "#FF0000";
                                                    }
                                                    // Only the vehicle side is marked here. The expected
                                                    // column stays grey because the expected part itself
                                                    // is known.
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_iecu

                                                    };
                                                    // Once this row exists, later vehicle modules of the
                                                    // same type with other part numbers add nothing. For
                                                    // example, with expected A of type X facing vehicle
                                                    // modules B then C, both of type X, only A | B
                                                    // appears.
                                                    IECU_List.Add(partNumberModel);
                                                }
                                                break;
                                            case "EMS":
                                                // EMS mismatch rows go to EMS_Part_Number_List under
                                                // the same conditions as the IECU case.
                                                var emsdata = EMS_Part_Number_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                // A vehicle module of another type never adds a row
                                                // here, whatever its part number. Such modules are
                                                // left to the vehicle-only step after this loop.
                                                if (emsdata == null && vehicle_Module.Type == ecu.Type)
                                                {
                                                    var currentcolor_ems = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_ems = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_ems = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_ems

                                                    };
                                                    EMS_Part_Number_List.Add(partNumberModel);
                                                }

                                                break;
                                            case "ACM":
                                                // ACM mismatch rows go to ACM_List under the same
                                                // conditions.
                                                var acmdata = ACM_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                if (acmdata == null && vehicle_Module.Type == ecu.Type)
                                                {
                                                    var currentcolor_acm = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_acm = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_acm = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_acm

                                                    };
                                                    ACM_List.Add(partNumberModel);
                                                }

                                                break;
                                            case "TGW2":
                                                // TGW2 mismatch rows go to TGW2_List under the same
                                                // conditions.
                                                var tgw2data = TGW2_List.LastOrDefault(a => a.CentralPartNumber == ecu.PartNumber && a.RepresentName == GetTypeRepresentName(ecu));
                                                if (tgw2data == null && vehicle_Module.Type == ecu.Type)
                                                {
                                                    var currentcolor_tgw2 = string.Empty;
                                                    if (ecu.PartNumber == vehicle_Module.PartNumber)
                                                    {
                                                        currentcolor_tgw2 = "#6e6e6e";
                                                    }
                                                    else
                                                    {
                                                        currentcolor_tgw2 = "#FF0000";
                                                    }
                                                    var partNumberModel = new PartNumberModel
                                                    {
                                                        CentralPartNumber = ecu.PartNumber,
                                                        VehiclePartNumber = vehicle_Module.PartNumber,
                                                        RepresentName = GetTypeRepresentName(ecu),
                                                        CentralTextColor = "#6e6e6e",
                                                        VehicleTextColor = currentcolor_tgw2

                                                    };
                                                    TGW2_List.Add(partNumberModel);
                                                }
                                                break;
                                            default:
                                                // This default is likewise reached only with
                                                // NodeRepresentName already "NA", so no mismatch row
                                                // is written.
                                                NodeRepresentName = "NA";
                                                break;
                                        }

                                    }

                                }

                                // FirstTimeMatch turns false as soon as one expected module finds
                                // no full match. It stays false for the rest of this vehicle node
                                // and is reset only at the end of the inner pass.
                                if (!IsMatch)
                                {
                                    // FirstTimeMatch is a field shared with the icon switch below
                                    // and with the reset after each vehicle node. With expected
                                    // modules A, B and C where only B finds no full match, it
                                    // turns false at B and stays false through C.
                                    FirstTimeMatch = false;
                                }

                                // The icons are rewritten after every expected module, so the last
                                // write wins. Because FirstTimeMatch is sticky, a single unmatched
                                // module leaves the wrong icon showing even if later modules
                                // match.
                                switch (vehicleItem_beforecomparied.NodeId.Id)
                                {
                                    // This switch sits inside the loop over expected modules. An
                                    // expected node with no modules never reaches it, so its icons
                                    // keep whatever visibility they had before.
                                    case "(1.1.0)":

                                        // FirstTimeMatch can only be true here if IsMatch is true,
                                        // because the step above clears FirstTimeMatch whenever
                                        // IsMatch is false. The IsMatch test below is therefore
                                        // reached only with IsMatch true.
                                        if (FirstTimeMatch == false)
                                        {
                                            EMS_Img_Correct.IsVisible = false;
                                            EMS_Img_Wrong.IsVisible = true;
                                        }

                                        else if (IsMatch == false)
                                        {
                                            EMS_Img_Correct.IsVisible = false;
                                            EMS_Img_Wrong.IsVisible = true;
                                        }
                                        else
                                        {
                                            // The correct icon shows only when this expected
                                            // module and every earlier one, in the pass over this
                                            // vehicle node, found a full match.
                                            EMS_Img_Correct.IsVisible = true;
                                            EMS_Img_Wrong.IsVisible = false;
                                        }
                                        break;
                                    case "(6.2.0)":


                                        // IECU icons follow the same rules as the EMS icons above.
                                        if (FirstTimeMatch == false)
                                        {
                                            IECU_Img_Correct.IsVisible = false;
                                            IECU_Img_Wrong.IsVisible = true;
                                        }

                                        else if (IsMatch == false)
                                        {
                                            IECU_Img_Correct.IsVisible = false;
                                            IECU_Img_Wrong.IsVisible = true;
                                        }
                                        else
                                        {
                                            IECU_Img_Correct.IsVisible = true;
                                            IECU_Img_Wrong.IsVisible = false;
                                        }
                                        break;
                                    case "(2.1.0)":


                                        // ACM icons follow the same rules.
                                        if (FirstTimeMatch == false)
                                        {
                                            ACM_Img_Correct.IsVisible = false;
                                            ACM_Img_Wrong.IsVisible = true;
                                        }

                                        else if (IsMatch == false)
                                        {
                                            ACM_Img_Correct.IsVisible = false;
                                            ACM_Img_Wrong.IsVisible = true;
                                        }
                                        else
                                        {
                                            ACM_Img_Correct.IsVisible = true;
                                            ACM_Img_Wrong.IsVisible = false;
                                        }
                                        break;
                                    case "(12.1.0)":

                                        // TGW2 icons follow the same rules.
                                        if (FirstTimeMatch == false)
                                        {
                                            TGW2_Img_Correct.IsVisible = false;
                                            TGW2_Img_Wrong.IsVisible = true;
                                        }

                                        else if (IsMatch == false)
                                        {
                                            TGW2_Img_Correct.IsVisible = false;
                                            TGW2_Img_Wrong.IsVisible = true;
                                        }
                                        else
                                        {
                                            TGW2_Img_Correct.IsVisible = true;
                                            TGW2_Img_Wrong.IsVisible = false;
                                        }

                                        break;
                                    default:
                                        // This is reached only for an id outside the four known
                                        // ones, where NodeRepresentName is already "NA". No icon
                                        // changes.
                                        NodeRepresentName = "NA";
                                        break;
                                }
                                // This reset must stay after the icon update. Each expected module
                                // starts unmatched, so a match from the previous module cannot
                                // carry over.
                                IsMatch = false;
                            }

                            // This adds vehicle modules whose part number appears in no row's
                            // vehicle column as vehicle-only rows. The lookup is by part number
                            // alone, so a vehicle part already shown under another type gets no
                            // row of its own.
                            switch (NodeRepresentName)
                            {
                                // Vehicle-only rows go to the same list as the compared rows,
                                // since both nodes share this kind.
                                case "IECU":
                                    // Every vehicle module of the node is checked here, including
                                    // modules already paired, and the lookup below decides which
                                    // ones get a row.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        // For example, with vehicle modules A of type X and D of
                                        // type Z, and only A of type X expected, A already appears
                                        // in the row A | A. Only D gets the row with dashes in the
                                        // expected column. A vehicle part already shown in a
                                        // mismatch row, such as B in A | B, is not listed again.
                                        if (IECU_List.FirstOrDefault(a => a.VehiclePartNumber == vehicle_Module.PartNumber) == null)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = "---------",
                                                VehiclePartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                CentralTextColor = "#FF0000",
                                                VehicleTextColor = "#6e6e6e",

                                            };
                                            IECU_List.Add(partNumberModel);
                                        }

                                    }
                                    break;
                                case "EMS":
                                    // EMS vehicle-only rows are checked and added against
                                    // EMS_Part_Number_List.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        if (EMS_Part_Number_List.FirstOrDefault(a => a.VehiclePartNumber == vehicle_Module.PartNumber) == null)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = "---------",
                                                VehiclePartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                CentralTextColor = "#FF0000",
                                                VehicleTextColor = "#6e6e6e",

                                            };
                                            EMS_Part_Number_List.Add(partNumberModel);
                                        }

                                    }
                                    break;
                                case "ACM":
                                    // ACM vehicle-only rows are checked and added against
                                    // ACM_List.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        if (ACM_List.FirstOrDefault(a => a.VehiclePartNumber == vehicle_Module.PartNumber) == null)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = "---------",
                                                VehiclePartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                CentralTextColor = "#FF0000",
                                                VehicleTextColor = "#6e6e6e",

                                            };
                                            ACM_List.Add(partNumberModel);
                                        }

                                    }
                                    break;
                                case "TGW2":
                                    // TGW2 vehicle-only rows are checked and added against
                                    // TGW2_List.
                                    foreach (var vehicle_Module in vehicleItem_beforecomparied.Modules)
                                    {
                                        if (TGW2_List.FirstOrDefault(a => a.VehiclePartNumber == vehicle_Module.PartNumber) == null)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = "---------",
                                                VehiclePartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                CentralTextColor = "#FF0000",
                                                VehicleTextColor = "#6e6e6e",

                                            };
                                            TGW2_List.Add(partNumberModel);
                                        }

                                    }
                                    break;
                                default:
                                    // This default is again reached only with NodeRepresentName
                                    // already "NA", so no vehicle-only rows are written.
                                    NodeRepresentName = "NA";
                                    break;

                            }

                        }
                        else if (!VehicleProductItems.Result.Any(v => v.NodeId.Id == item_central_node.NodeId.Id))
                        {
                            // When no vehicle node has this id, the expected modules are
                            // listed with dashes only while the target list is still empty.
                            // FirstOrDefault returning null is read as an empty list.
                            switch (NodeRepresentName)
                            {
                                // This runs for each vehicle node whose id differs, but only when
                                // no vehicle node at all has the expected id. After the first such
                                // vehicle node fills the list, the emptiness test below stops the
                                // others. If the vehicle read returned no nodes, the inner loop
                                // never runs, and the expected node gets its grid but no rows.
                                case "IECU":

                                    // An empty list means no row exists yet for this node, so the
                                    // full expected module set is shown as missing on the vehicle.
                                    if (IECU_List.FirstOrDefault() == null)
                                    {
                                        // The loop variable holds expected modules of
                                        // item_central_node despite its name. Each one becomes one
                                        // row, so three expected modules give three rows. Rows
                                        // left from an earlier call also count for the emptiness
                                        // test above, since this method never clears the list.
                                        foreach (var vehicle_Module in item_central_node.Modules)
                                        {

                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                VehiclePartNumber = "---------",
                                                CentralTextColor = "#6e6e6e",
                                                VehicleTextColor = "#FF0000",

                                            };
                                            IECU_List.Add(partNumberModel);
                                        }
                                    }
                                    break;
                                case "EMS":
                                    // EMS_Part_Number_List gets the expected-only rows under the
                                    // same emptiness test.
                                    if (EMS_Part_Number_List.FirstOrDefault() == null)
                                    {
                                        foreach (var vehicle_Module in item_central_node.Modules)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = vehicle_Module.PartNumber,
                                                VehiclePartNumber = "---------",
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                CentralTextColor = "#6e6e6e",
                                                VehicleTextColor = "#FF0000",

                                            };
                                            EMS_Part_Number_List.Add(partNumberModel);
                                        }

                                    }
                                    break;
                                case "ACM":
                                    // ACM_List gets the expected-only rows under the same
                                    // emptiness test.
                                    if (ACM_List.FirstOrDefault() == null)
                                    {
                                        foreach (var vehicle_Module in item_central_node.Modules)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                VehiclePartNumber = "---------",
                                                CentralTextColor = "#6e6e6e",
                                                VehicleTextColor = "#FF0000",

                                            };
                                            ACM_List.Add(partNumberModel);
                                        }
                                    }

                                    break;
                                case "TGW2":

                                    // TGW2_List gets the expected-only rows under the same
                                    // emptiness test.
                                    if (TGW2_List.FirstOrDefault() == null)
                                    {
                                        foreach (var vehicle_Module in item_central_node.Modules)
                                        {
                                            PartNumberModel partNumberModel = new PartNumberModel()
                                            {
                                                CentralPartNumber = vehicle_Module.PartNumber,
                                                RepresentName = GetTypeRepresentName(vehicle_Module),
                                                VehiclePartNumber = "---------",
                                                CentralTextColor = "#6e6e6e",
                                                VehicleTextColor = "#FF0000",

                                            };
                                            TGW2_List.Add(partNumberModel);
                                        }
                                    }
                                    break;
                                default:
                                    // NodeRepresentName is already "NA" here as well, so no
                                    // expected-only rows are written.
                                    NodeRepresentName = "NA";
                                    break;

                            }


                        }
                        // This resets the flag for the next vehicle node, after its icons have
                        // been set.
                        FirstTimeMatch = true;


                    }



                }


            }
            catch (Exception ex)
            {
                // Any exception abandons the rest of the comparison, leaving the rows and icons
                // already written in place, and shows the message with its stack trace.
                DisplayAlert("Alert", $"{ex.Message}\n\n\n{ex.StackTrace}", "Ok");
            }
        }
    }

}
