/*
 * Builds a page that lists live parameters per vehicle control unit, with a tab strip of up to
 * four unit tabs named EMS, IECU, ACM and TGW2 and one list view per unit. During construction
 * create_node decides which tabs to build: offline it reads cached model and PID dataset JSON from
 * preferences, and online it checks the physical product's nodes. The first tab built gets full
 * opacity and a visible list, and every later tab is dimmed. All tabs share one tap recognizer,
 * and the tab grids and *_permitted flags are the state that tab creation hands to the tap
 * handler. Each time the page appears it subscribes to "live_parameter" messages from
 * AddParameterPage and rebinds the lists from them.
 */
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.JsonFiles;
using BeldaRen.Model;
using BeldaRen.Model.LiveParameter;
using BeldaRen.Model.ServerModels;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.BS6.LiveParameter
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterListPage : BasePage
    {
        /// <summary>
        /// This one recognizer is attached to every tab grid, and Tab_gesture_Tapped tells the tabs
        /// apart by the sender grid's ClassId. It must exist before create_node runs, because each
        /// create_*_tab method adds it to its grid.
        /// </summary>
        TapGestureRecognizer tab_gesture;
        /// <summary>
        /// Each grid stays null until its create_*_tab method runs. The tap handler reads these
        /// fields to dim and highlight the tabs.
        /// </summary>
        Grid ems_grid, iecu_grid, acm_grid, tgw2_grid;
        /// <summary>
        /// A flag turns true only when its tab was built without an exception. The tap handler dims
        /// only grids whose flag is set, so a tab that was never created is never touched through a
        /// null field.
        /// </summary>
        bool ems_grid_permitted = false, iecu_grid_permitted = false, acm_grid_permitted = false, tgw2_grid_permitted = false;

        JsonFiles.Services services;
        private readonly IActivityScheduler activityScheduler;
        Dictionary<Node, List<string>> productNodes;

        /// <summary>
        /// Filled only by the offline branch of create_node, with one entry per control unit of
        /// every matching sub model. Each function index is copied from the unit's .value.
        /// </summary>
        List<NaClass> ecu_list = new List<NaClass>();
        JobCardSession jobCardSession;

        public List<string> Parameters { get; set; }
        ParameterListViewModel viewModel;

        /// <summary>
        /// The order of steps matters. jobCardSession is stored before create_node because the
        /// offline branch reads the vehicle model from it, and tab_gesture is created before it
        /// because every tab grid receives that recognizer. The four lists start empty so the page
        /// has a list even when no dataset is found.
        /// </summary>
        public ParameterListPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user, JobCardSession jobCardSession) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                BindingContext = viewModel = new ParameterListViewModel();
                this.jobCardSession = jobCardSession;
                tab_gesture = new TapGestureRecognizer();
                tab_gesture.Tapped += Tab_gesture_Tapped;
                EMSList = new List<Code>();
                IecuList = new List<Code>();
                ACMList = new List<Code>();
                TGW2List = new List<Code>();
                create_node();
                this.activityScheduler = activityScheduler;
                services = new JsonFiles.Services();
                productNodes = new Dictionary<Node, List<string>>();
                SelectedParameterList = new List<Code>();
                // With internet access the parameter list is also fetched by GetParaMeterList,
                // after the tabs exist. Offline, create_node has already bound lists from the
                // cached preferences.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    GetParaMeterList();
                }
            }
            catch (Exception)
            {
                // Any exception during construction is swallowed. Clearing the busy state on the
                // main thread keeps the loading indicator from staying on after a failure.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Working = false;
                    WorkingStatusText = "";
                });
            }
        }

        /// <summary>
        /// A counter i counts every unit visited, so only the first tab built gets opacity 1.0 and
        /// a visible list view, and each later tab gets 0.5. The offline path builds tabs from
        /// cached JSON, and the online path builds them from the nodes present on the physical
        /// product.
        /// </summary>
        public void create_node()
        {
            var EcuNameList = new List<string>();
            int i = 0;
            double opacity = 0.0;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The busy status is queued to the main thread. The clear queued at the end of
                // this branch comes after it in that queue.
                Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        Working = true;
                                        WorkingStatusText = "Reading parameters...";
                                        await Task.Delay(100);
                                    });
                        // The "ModelList" preference holds the JSON of all models. A missing or
                        // empty value skips straight to clearing the busy state at the end of this
                        // branch.
                        var AllModelList = Preferences.Get("ModelList", "");
                        if (!string.IsNullOrEmpty(AllModelList))
                        {
                            var modelName = JsonConvert.DeserializeObject<AllModelsRoot>(AllModelList);
                            if (modelName != null)
                            {
                                // Takes the first model whose name equals the name of the job card
                                // vehicle model's parent. With no match the result is null, and no
                                // tab or list is built.
                                var subModelList = modelName.results.Where(x => x.name == jobCardSession.vehicle_model.parent.name).FirstOrDefault()?.sub_models.ToList();
                                if (subModelList != null)
                                {
                                    for (int j = 0; j < subModelList.Count; j++)
                                    {
                                        // The same "PidDatasets" preference is read and
                                        // deserialized again for each sub model.
                                        var Dataset = Preferences.Get("PidDatasets", "");
                                        if (!string.IsNullOrEmpty(Dataset))
                                        {
                                            PidModel pidVal = JsonConvert.DeserializeObject<PidModel>(Dataset);
                                            if (pidVal.results != null && pidVal.results.Any())
                                            {
                                                // EcuNameList starts fresh for each sub model.
                                                EcuNameList = new List<string> { };
                                                foreach (var NA in subModelList[j].ecus)
                                                {
                                                    var dtc_datasets = new List<string>();
                                                    foreach (var item in NA.datasets)
                                                    {
                                                        dtc_datasets.Add(item.code);
                                                    }
                                                    var pid_datasets = new List<string>();
                                                    foreach (var item in NA.pid_datasets)
                                                    {
                                                        pid_datasets.Add(item.code);
                                                    }
                                                    ecu_list.Add(new NaClass
                                                    {
                                                        tx_header = NA.tx_header,
                                                        id = NA.id,
                                                        name = NA.name,
                                                        seedkeyalgo_fn_index = NA.seedkeyalgo_fn_index.value,
                                                        rx_header = NA.rx_header,
                                                        read_data_fn_index = NA.read_data_fn_index.value,
                                                        dtc_datasets = dtc_datasets,
                                                        pid_datasets = pid_datasets,
                                                        ior_test_fn_index_id = NA.ior_test_fn_index.value,
                                                        write_data_fn_index = NA.write_data_fn_index.value,
                                                        read_dtc_fn_index = NA.read_dtc_fn_index.value,
                                                        is_active = NA.is_active,
                                                        protocol = NA.protocol.name,
                                                        clear_dtc_fn_index = NA.clear_dtc_fn_index.value,
                                                    }); 
                                                    // i is never reset between sub models, so only the
                                                    // first unit of all gets full opacity. Example: sub
                                                    // model A holds EMS and ACM and sub model B holds
                                                    // IECU; EMS gets i=1 and 1.0, ACM gets i=2 and 0.5,
                                                    // and IECU gets i=3 and 0.5.
                                                    i++;
                                                    if (i == 1)
                                                    {
                                                        opacity = 1.0;
                                                    }
                                                    else
                                                    {
                                                        opacity = 0.5;
                                                    }
                                                    // Names are matched exactly, case included. A unit
                                                    // with any other name is still added to ecu_list but
                                                    // gets no tab.
                                                    if (NA.name == "EMS")
                                                    {
                                                       
                                                        EcuNameList.Add("EMS");
                                                        if (opacity == 1)
                                                        {
                                                            EmsView.IsVisible = true;
                                                        }
                                                        // The tab is built whether or not a PID dataset is
                                                        // found for the unit.
                                                        create_ems_tab(opacity);
                                                        // Only the first PID dataset code of the unit is
                                                        // looked up. A unit with an empty pid_datasets
                                                        // gets no list bound.
                                                        var p = NA.pid_datasets.Any() ? pidVal.results.FirstOrDefault(x => x.code == NA.pid_datasets[0].code) : null;
                                                        if (p != null)
                                                        {
                                                            // Each code is tagged with its unit type before it
                                                            // is bound, so later code can tell which unit a row
                                                            // came from.
                                                            p.codes.ForEach(x => x.ECUType = "EMS");
                                                            // This replaces the field's list with the dataset's
                                                            // own codes list, and the list view is bound to that
                                                            // same list.
                                                            EMSList = p.codes;
                                                            ems_List.ItemsSource = EMSList;
                                                        }
                                                    }
                                                    if (NA.name == "IECU")
                                                    {
                                                        EcuNameList.Add("IECU");
                                                        if (opacity == 1)
                                                        {
                                                            IecuView.IsVisible = true;
                                                        }
                                                        create_iecu_tab(opacity);
                                                        var p = NA.pid_datasets.Any() ? pidVal.results.FirstOrDefault(x => x.code == NA.pid_datasets[0].code) : null;
                                                        if (p != null)
                                                        {
                                                            p.codes.ForEach(x => x.ECUType = "IECU");
                                                            IecuList = p.codes;
                                                            iecu_List.ItemsSource = IecuList;
                                                        }
                                                    }
                                                    if (NA.name == "ACM")
                                                    {
                                                        EcuNameList.Add("ACM");
                                                        if (opacity == 1)
                                                        {
                                                            AcmView.IsVisible = true;
                                                        }
                                                        create_acm_tab(opacity);
                                                        var p = NA.pid_datasets.Any() ? pidVal.results.FirstOrDefault(x => x.code == NA.pid_datasets[0].code) : null;
                                                        if (p != null)
                                                        {
                                                            p.codes.ForEach(x => x.ECUType = "ACM");
                                                            ACMList = p.codes;
                                                            acm_List.ItemsSource = ACMList;
                                                        }
                                                    }
                                                    if (NA.name == "TGW2")
                                                    {
                                                        EcuNameList.Add("TGW2");
                                                    }
                                                }
                                              
                                        }
                                        else
                                            {
                                                // The same alert appears when the cached dataset
                                                // JSON has no results and when the preference is
                                                // missing.
                                                DisplayAlert("Error", "Datasets not found", "OK");
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    Working = false;
                                                    WorkingStatusText = "";
                                                });
                                            }
                                        }
                                        else
                                        {
                                            DisplayAlert("Error", "Datasets not found", "OK");
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Working = false;
                                                WorkingStatusText = "";
                                            });
                                        }
                                    }
                                }
                            }
                    }
                            // Runs at the end of every offline pass, whatever happened above, so
                            // the busy state is always cleared.
                            Device.BeginInvokeOnMainThread(async () =>
                                {
                                    Working = false;
                                    WorkingStatusText = "";
                                });
            }
            else
            {
                // Each unit's presence is tested by a fixed node identifier string. FirstOrDefault
                // yields null when the product lacks that node, and that unit is left out.
                var ems = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(1.1.0)");
                var iecu = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(6.2.0)");
                var acm = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(2.1.0)");
                var tgw2 = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == "(12.1.0)");

                // Names are added in a fixed order, so tab order and the starting tab follow EMS,
                // IECU, ACM, TGW2 whatever order the product lists its nodes in. Example: with
                // only IECU and TGW2 present, IECU gets i=1, opacity 1.0 and a visible view, and
                // TGW2 gets 0.5.
                if (ems != null)
                {
                    EcuNameList.Add("EMS");
                }
                if (iecu != null)
                {
                    EcuNameList.Add("IECU");
                }
                if (acm != null)
                {
                    EcuNameList.Add("ACM");
                }
                if (tgw2 != null)
                {
                    EcuNameList.Add("TGW2");
                }
                foreach (var tabname in EcuNameList)
                {
                    i++;
                    if (i == 1)
                    {
                        opacity = 1.0;
                    }
                    else
                    {
                        opacity = 0.5;
                    }
                    // The try wraps each tab on its own, so one tab that throws does not stop the
                    // rest from being built.
                    try
                    {
                        switch (tabname)
                        {
                            case "EMS":
                                if (opacity == 1)
                                {
                                    EmsView.IsVisible = true;
                                }
                                create_ems_tab(opacity);
                                break;
                            case "IECU":
                                if (opacity == 1)
                                {
                                    IecuView.IsVisible = true;
                                }
                                create_iecu_tab(opacity);
                                break;
                            case "ACM":
                                if (opacity == 1)
                                {
                                    AcmView.IsVisible = true;
                                }
                                create_acm_tab(opacity);
                                break;
                            case "TGW2":
                                if (opacity == 1)
                                {
                                    TgwView.IsVisible = true;
                                }
                                create_tgw2_tab(opacity);
                                break;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Switches the active tab. It dims every tab that was built, hides all four list views,
        /// then brings the tapped tab to full opacity and shows its view.
        /// </summary>
        private void Tab_gesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Only the tab grids carry this recognizer, and any other sender is ignored.
                if (!(sender is Grid grid))
                    return;
                // The permitted flags keep this loop away from grids that were never created and
                // are still null.
                if (ems_grid_permitted)
                {
                    ems_grid.Opacity = 0.5;
                }
                if (iecu_grid_permitted)
                {
                    iecu_grid.Opacity = 0.5;
                }
                if (acm_grid_permitted)
                {
                    acm_grid.Opacity = 0.5;
                }
                if (tgw2_grid_permitted)
                {
                    tgw2_grid.Opacity = 0.5;
                }
                // All views are hidden first so that after the switch only the tapped unit's view
                // is visible. A ClassId that matches no case leaves every view hidden.
                EmsView.IsVisible = false;
                IecuView.IsVisible = false;
                AcmView.IsVisible = false;
                TgwView.IsVisible = false;
                // The ClassId values are the ones set in the create_*_tab methods. A tapped grid
                // always exists, so these branches need no flag check.
                switch (grid.ClassId)
                {
                    case "EMS":
                        ems_grid.Opacity = 1.0;
                        EmsView.IsVisible = true;
                        break;
                    case "IECU":
                        iecu_grid.Opacity = 1.0;
                        IecuView.IsVisible = true;
                        break;
                    case "ACM":
                        acm_grid.Opacity = 1.0;
                        AcmView.IsVisible = true;
                        break;
                    case "TGW2":
                        tgw2_grid.Opacity = 1.0;
                        TgwView.IsVisible = true;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Appends a star-width column to grd_tab, so all tabs share the strip width equally, and
        /// places a new red grid with an "EMS" label in that last column at row 0. Example: if two
        /// tabs already exist, Count becomes 3 and the grid goes to column 2. Any exception is
        /// swallowed and leaves ems_grid_permitted false.
        /// </summary>
        public void create_ems_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The style comes from the application resources. A missing key or a value of the
                // wrong type throws, and the catch below takes it.
                Label label = new Label { Text = "EMS", TextColor = Color.FromHex("#FFF"), Style = (Style)Application.Current.Resources["labelStyleHC"] };
                ems_grid = new Grid
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = opacity,
                    ClassId = "EMS",
                };
                ems_grid.Children.Add(label);
                var ColumnDefinitionCount = grd_tab.ColumnDefinitions.Count - 1;

                grd_tab.Children.Add(ems_grid, ColumnDefinitionCount, 0);
                ems_grid.GestureRecognizers.Add(tab_gesture);
                // The flag is set last, so it becomes true only when every earlier step succeeded.
                ems_grid_permitted = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the IECU tab the same way as the EMS tab: a new star column, a grid in the last
        /// column at row 0 with ClassId "IECU", and iecu_grid_permitted set only on success.
        /// </summary>
        public void create_iecu_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Label label = new Label { Text = "IECU", TextColor = Color.FromHex("#FFF"), Style = (Style)Application.Current.Resources["labelStyleHC"] };
                iecu_grid = new Grid
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = opacity,
                    ClassId = "IECU",
                };
                iecu_grid.Children.Add(label);
                var ColumnDefinitionCount = grd_tab.ColumnDefinitions.Count - 1;

                grd_tab.Children.Add(iecu_grid, ColumnDefinitionCount, 0);
                iecu_grid.GestureRecognizers.Add(tab_gesture);
                iecu_grid_permitted = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the ACM tab the same way as the EMS tab, with ClassId "ACM", and sets
        /// acm_grid_permitted only if nothing throws.
        /// </summary>
        public void create_acm_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Label label = new Label { Text = "ACM", TextColor = Color.FromHex("#FFF"), Style = (Style)Application.Current.Resources["labelStyleHC"] };
                acm_grid = new Grid
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = opacity,
                    ClassId = "ACM",
                };
                acm_grid.Children.Add(label);
                var ColumnDefinitionCount = grd_tab.ColumnDefinitions.Count - 1;

                grd_tab.Children.Add(acm_grid, ColumnDefinitionCount, 0);
                acm_grid.GestureRecognizers.Add(tab_gesture);
                acm_grid_permitted = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the TGW2 tab the same way as the EMS tab, with ClassId "TGW2", and sets
        /// tgw2_grid_permitted only if nothing throws.
        /// </summary>
        public void create_tgw2_tab(double opacity)
        {
            try
            {
                grd_tab.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Label label = new Label { Text = "TGW2", TextColor = Color.FromHex("#FFF"), Style = (Style)Application.Current.Resources["labelStyleHC"] };
                tgw2_grid = new Grid
                {
                    BackgroundColor = Color.FromHex("#EE3A43"),
                    Opacity = opacity,
                    ClassId = "TGW2",
                };
                tgw2_grid.Children.Add(label);
                var ColumnDefinitionCount = grd_tab.ColumnDefinitions.Count - 1;

                grd_tab.Children.Add(tgw2_grid, ColumnDefinitionCount, 0);
                tgw2_grid.GestureRecognizers.Add(tab_gesture);
                tgw2_grid_permitted = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any earlier subscription is removed and a new one made each time the page appears.
        /// Each message reaching the handler rebuilds all four lists from the message contents.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The selection is cleared on every appearance, including the return from
            // AddParameterPage.
            SelectedParameterList = new List<Code>();
                // OnAppearing runs each time the page shows. Without this unsubscribe, every
                // return would add another handler, and each message would rebuild the lists once
                // per handler.
                MessagingCenter.Unsubscribe<AddParameterPage, LiveParameterModel>(this, "live_parameter");
                MessagingCenter.Subscribe<AddParameterPage, LiveParameterModel>(this, "live_parameter", (sender, arg) =>
                {
                    // Detaching the old sources before binding new list objects makes each list
                    // view drop its old rows and show only the message contents.
                    ems_List.ItemsSource = null;
                    iecu_List.ItemsSource = null;
                    acm_List.ItemsSource = null;
                    tgw_List.ItemsSource = null;
                    EMSList = new List<Code>();
                    IecuList = new List<Code>();
                    ACMList = new List<Code>();
                    TGW2List = new List<Code>();
                    // Each message item is mapped into a Code, with ParametersID as code and
                    // Description as short_name. IsSelected is forced to false, so every rebuilt
                    // row starts unselected.
                    foreach (var item in arg.EMS)
                    {
                        EMSList.Add(new Code
                        {
                            code = item.ParametersID,
                            short_name = item.Description,
                            unit = item.Unit,
                            ECUType = item.ECUType,
                            IsSelected = false,
                            ModelType = item.ModelType,
                            KeyName = item.KeyName
                        });
                    }
                    foreach (var item in arg.IECU)
                    {
                        IecuList.Add(new Code
                        {
                            code = item.ParametersID,
                            short_name = item.Description,
                            unit = item.Unit,
                            ECUType = item.ECUType,
                            IsSelected = false,
                            ModelType = item.ModelType,
                            KeyName = item.KeyName
                        });
                    }
                    foreach (var item in arg.ACM)
                    {
                        ACMList.Add(new Code
                        {
                            code = item.ParametersID,
                            short_name = item.Description,
                            unit = item.Unit,
                            ECUType = item.ECUType,
                            IsSelected = false,
                            ModelType = item.ModelType,
                            KeyName = item.KeyName
                        });
                    }
                    // The message's TGW items fill TGW2List, which is bound to tgw_List below.
                    foreach (var item in arg.TGW)
                    {
                        TGW2List.Add(new Code
                        {
                            code = item.ParametersID,
                            short_name = item.Description,
                            unit = item.Unit,
                            ECUType = item.ECUType,
                            IsSelected = false,
                            ModelType = item.ModelType,
                            KeyName = item.KeyName
                        });
                    }
                    // The lists are bound only after all four are complete, so no list view sees a
                    // half-built list.
                    ems_List.ItemsSource = EMSList;
                    iecu_List.ItemsSource = IecuList;
                    acm_List.ItemsSource = ACMList;
                    tgw_List.ItemsSource = TGW2List;
                });
        }
    }
}
