/*
 * Shows the write parameters read from a vehicle, split into EMS and IECU tabs, and hands the
 * ticked ones whose value was edited to ShowUpdateView. Each time the page appears it clears every
 * list and starts GetParameterFromVehicle, which takes its codes from the local write-parameter
 * list or, once a code was added by hand, from that single code. The codes are read on a pool
 * thread through ReadParametersFromVehicle, and the results are grouped by their first source node
 * into the two lists. The Static collections keep each full list while the bound EMSParameters and
 * IECUParameters show the search-filtered view, and ticking a row adds its item to Parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using BeldaRen.Factory;
using BeldaRen.JsonFiles;
using BeldaRen.Model.WriteParameter;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using BeldaRen.ViewModels;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using BeldaRen.Views;

namespace BeldaRen.View.Parameter
{
    /// <summary>
    /// Parameters list screen.
    /// </summary>
    public partial class ParameterListPage : BasePage
    {
        /// <summary>
        /// Passed to each ParameterReader and forwarded to ShowUpdateView.
        /// </summary>
        readonly IActivityScheduler activityScheduler;

        private List<Torronix.Apis.Domain.Parameters.Parameter> ParaList = new List<Torronix.Apis.Domain.Parameters.Parameter>();

        /// <summary>
        /// Loads the local write-parameter list whose EMS and IECU IDs become the codes to read.
        /// </summary>
        JsonFiles.Services services = new JsonFiles.Services();

        /// <summary>
        /// Codes requested from the vehicle; OnAppearing replaces it so codes do not pile up across
        /// appearances.
        /// </summary>
        List<string> CodeList = new List<string>();

        /// <summary>
        /// When set, index 0 is the parameter code and index 1 its name; while it is set only that
        /// code is read.
        /// </summary>
        private string[] manualParameter;

        /// <summary>
        /// Full, unfiltered EMS list; the search always filters from here, not from the displayed
        /// collection.
        /// </summary>
        public ObservableCollection<ParameterItem> StaticEmsParameters;

        private ObservableCollection<ParameterItem> emsParameters;
        /// <summary>
        /// Backing list of Parameters, so both names refer to the same ticked items.
        /// </summary>
        private List<ParameterItem> parameters = new List<ParameterItem>();
        private ObservableCollection<ParameterItem> iecuParameters = new ObservableCollection<ParameterItem>();
        public ObservableCollection<ParameterItem> StaticIECUParameters;
        public ParameterListPage(IActivityScheduler activityScheduler, Product vdaProduct, Product physicalProduct,
            IServiceFactory serviceFactory, User user, string[] _manualParameter) : base(serviceFactory, vdaProduct,
            user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                // A number's row, which both lists' template selector picks, is the page's own cell
                // (LoadDataTemplate): code, description, tick box and the value between its limits.
                ((template.WriteParameterTemplate)ems_List.ItemTemplate)._NormalTemplate = new DataTemplate(LoadDataTemplate);
                this.activityScheduler = activityScheduler;
                manualParameter = _manualParameter;
                BindingContext = this;
                // A code chosen on AddParameterPage replaces manualParameter, and the next
                // OnAppearing reads just that code.
                MessagingCenter.Subscribe<AddParameterPage, string[]>(this, "Parameter", (sender, arg) =>
                {
                    manualParameter = arg;
                });


            }
            catch (Exception)
            {
            }
        }

        

        /// <summary>
        /// Runs on every appearance, including the return from a pushed page, so ticks and lists
        /// are rebuilt from a fresh read each time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Parameters = new List<ParameterItem>();

            StaticEmsParameters = EMSParameters = new ObservableCollection<ParameterItem>();

            StaticIECUParameters = IECUParameters = new ObservableCollection<ParameterItem>();

            CodeList=new List<string>();

            // Not awaited, so OnAppearing returns while the read is still running.
            GetParameterFromVehicle();
        }

        /// <summary>
        /// Collection of IECU parameters.
        /// </summary>
        public ObservableCollection<ParameterItem> IECUParameters
        {
            get => iecuParameters;
            set
            {
                iecuParameters = value;
                OnPropertyChanged(nameof(IECUParameters));
            }
        }
        /// <summary>
        /// Collection of selected parameters.
        /// </summary>
        public List<ParameterItem> Parameters
        {
            get => parameters;
            set
            {
                parameters = value;
                OnPropertyChanged(nameof(Parameters));
            }
        }

        /// <summary>
        /// Collection of EMS parameters.
        /// </summary>
        public ObservableCollection<ParameterItem> EMSParameters
        {
            get => emsParameters;
            set
            {
                emsParameters = value;
                OnPropertyChanged(nameof(EMSParameters));
            }
        }

        /// <summary>
        /// Builds the code list, awaits the vehicle read, then groups the results by their first
        /// source node: "(1.1.0)" fills the EMS lists and "(6.2.0)" the IECU lists, and any other
        /// group is left out. For example, three results with nodes "(1.1.0)", "(1.1.0)" and
        /// "(6.2.0)" give two EMS rows and one IECU row.
        /// </summary>
        public async void GetParameterFromVehicle()
        {
            try
            {
                // Working stays set for the whole read and the finally block clears it on success
                // and on failure.
                Working = true;

                WorkingStatusText = $"Reading parameters from {physicalProduct.ProductId.ChassisId}";
                ParameterModel writeparameterModel = services.GetWriteParameterList("WriteParameterList.txt");
                if (manualParameter != null)
                {
                    // Search is locked here, as the page holds only the one added code.
                    txtSearch.IsReadOnly = true;
                    CodeList.Add(manualParameter[0]);
                    var pageCount = Navigation.NavigationStack.ToList().Count;
                    var guided = Navigation.NavigationStack.ToList();
                   
                }
                else
                {
                    // Every EMS ID comes first and then every IECU ID, all in one request.
                    foreach (EMS item in writeparameterModel.EMS)
                    {
                        CodeList.Add(item.ID);
                    }

                    foreach (IECU item in writeparameterModel.IECU)
                    {
                        CodeList.Add(item.ID);
                    }
                }
                // The read blocks a pool thread, not the UI thread; the lists are filled after it
                // finishes.
                var vehicleParameters = await ReadParametersFromVehicle(CodeList);
                var data = JsonConvert.SerializeObject(vehicleParameters);
                JsonConvert.DeserializeObject<List<WriteParameterModel>>(data);
                // The key reads SourceNodes[0] of every result, so each result needs at least one
                // source node.
                foreach (var g in
                    vehicleParameters.GroupBy(u => u.SourceNodes[0].Id)
                        .Select(grp => new {GroupID = grp.Key, CustomerList = grp.ToList()}).ToList())

                {
                    switch (g.GroupID)
                    {
                        case "(1.1.0)":
                        {
                            if (manualParameter != null)
                            {
                                // The added code joins the EMS entries only if the vehicle
                                // returned it from this node, so its ParameterItem is built with
                                // the given name.
                                if (g.CustomerList.FirstOrDefault(x => x.ParameterCode == manualParameter[0]) !=
                                    null)
                                {
                                    writeparameterModel.EMS.Add(new EMS
                                    {
                                        ID = manualParameter[0],
                                        Name = manualParameter[1]
                                    });
                                }
                            }

                            // Rows are sorted by code, and the displayed and static properties
                            // start as the same collection until a search replaces the displayed
                            // one.
                            EMSParameters = StaticEmsParameters = new ObservableCollection<ParameterItem>(
                                g.CustomerList.OrderBy(x => x.ParameterCode)
                                    .Select(parameter => new ParameterItem(parameter, writeparameterModel.EMS, null,null))
                                    .ToList());
                            break;
                        }
                       
                        case "(6.2.0)":
                        {
                            if (manualParameter != null)
                            {
                                // Same rule as the EMS case, applied to the IECU entries.
                                if (g.CustomerList.FirstOrDefault(x => x.ParameterCode == manualParameter[0]) !=
                                    null)
                                {
                                    writeparameterModel.IECU.Add(new IECU
                                    {
                                        ID = manualParameter[0],
                                        Name = manualParameter[1]
                                    });
                                }
                            }

                            IECUParameters = StaticIECUParameters = new ObservableCollection<ParameterItem>(
                                g.CustomerList.OrderBy(x => x.ParameterCode)
                                    .Select(parameter => new ParameterItem(parameter, null, writeparameterModel.IECU,null))
                                    .ToList());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are shown; lists keep whatever was filled before the
                // failure.
                Working = false;
                await DisplayAlert("Unable to retrieve parameters from vehicle",
                    $"{ex.Message}\n\n{ex.StackTrace}", "OK");
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        /// Turns the reader's observable stream into a task: a pool thread subscribes, starts the
        /// reader and waits on an event until the stream ends or errors. Results from every
        /// response are gathered in one list. A warning only records its error without ending the
        /// wait, and a later warning overwrites an earlier one. Once released, any recorded error
        /// is thrown, so the task faults and the await in GetParameterFromVehicle raises it there.
        /// </summary>
        Task<List<Torronix.Apis.Domain.Parameters.Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                List<Torronix.Apis.Domain.Parameters.Parameter> parameters = new List<Torronix.Apis.Domain.Parameters.Parameter>();

                ParameterReader reader = new ParameterReader(activityScheduler, "XW000002", serviceFactory.Log, parametersToRead, ParameterProperties.TranslateValue);

                Exception error = null;

                // Created before the subscription and the start, and an AutoResetEvent stays
                // signalled until waited on, so a stream that ends at once still releases the
                // wait.
                var autoReset = new System.Threading.AutoResetEvent(false);

                reader.Observable.Subscribe(x =>
                {
                    switch (x)
                    {
                        case WarningResponse warningResponse:
                            error = warningResponse.Error;
                            return;

                        case ParameterReaderResponseBase response:
                            // Responses can arrive more than once; each adds its results to the
                            // same list.
                            parameters.AddRange(response.ParameterResults);
                            break;
                    }
                }, (ex) =>
                {
                    error = ex;
                    autoReset.Set();
                },
                    () =>
                    {
                        autoReset.Set();
                    });

                // The wait below, not this call, keeps the thread until the reader finishes.
                reader.ExecuteAsync();
                autoReset.WaitOne();
                autoReset.Dispose();

                if (error != null)
                {
                    // Results gathered so far are dropped; the caller sees only the exception.
                    throw error;
                }

                return parameters;
            });
        }

        /// <summary>
        /// Depends on the row layout: the check box sits in a Grid whose first child is a Label
        /// holding the code as Text and the source node as ClassId. A ClassId of "(6.2.0)" looks
        /// the code up in the displayed IECU list, and any other value uses the EMS list. The
        /// update button stays enabled while at least one item is ticked, for example ticking two
        /// rows and unticking one leaves one and keeps it enabled.
        /// </summary>
        private void EMS_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                var checkBox = (CheckBox)sender;
                var parent = (Grid)checkBox.Parent;
                var label = (Label)parent.Children[0];
                if (label.ClassId == "(6.2.0)")
                {
                    ParameterItem varcode =
                        IECUParameters.FirstOrDefault(x => x.Code == label.Text);
                    if (checkBox.IsChecked == true)
                    {
                        Parameters.Add(varcode);
                    }
                    else
                    {
                        // Removes the first matching reference; if none matches the list is
                        // unchanged.
                        Parameters.Remove(varcode);
                    }
                }
                else
                {
                    ParameterItem varcode =
                        EMSParameters.FirstOrDefault(x => x.Code == label.Text);
                    if (checkBox.IsChecked== true)
                    {
                        Parameters.Add(varcode);
                    }
                    else
                    {
                        Parameters.Remove(varcode);
                    }
                }

                if (parameters.Count > 0)
                {
                    UpdateParamsButton.IsEnabled = true;
                }
                else
                {
                    UpdateParamsButton.IsEnabled = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update series parameter to the system.
        /// </summary>
        async void UpdateParamsButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Only ticked items flagged as changed are sent; ticked but unedited rows are
                // dropped.
                var pList = Parameters.Where(item => item.ValueChanged).ToList();
                if (pList.Count == 0)
                {
                    await DisplayAlert("Nothing to update","You have not updated any parameters.","OK");
                    return;

                }
                // Codes containing "P1ALV", "P1AOC" or "P1I16" may not exceed 80. Only the first
                // match of each is checked, for example a value of 85 stops with an alert, while a
                // non-numeric value raises FormatException and the invalid-values alert.
                var p1AlvParameter = pList.FirstOrDefault(x => x.Code.Contains("P1ALV"));
                if (p1AlvParameter != null)
                {
                    if (Convert.ToInt32(p1AlvParameter.CurrentValue) > 80)
                    {
                        await DisplayAlert("", "Enter the value of " + p1AlvParameter.Code + " is 80 or less than 80.", "OK");
                        return;
                    }
                }
                var p1AocParameter = pList.FirstOrDefault(x => x.Code.Contains("P1AOC"));
                if (p1AocParameter != null)
                {
                    if (Convert.ToInt32(p1AocParameter.CurrentValue) > 80)
                    {
                        await DisplayAlert("", "Enter the value of " + p1AocParameter.Code + " is 80 or less than 80.", "OK");
                        return;
                    }
                }
                var p1I16Parameter = pList.FirstOrDefault(x => x.Code.Contains("P1I16"));
                if (p1I16Parameter != null)
                {
                    if (Convert.ToInt32(p1I16Parameter.CurrentValue) > 80)
                    {
                        await DisplayAlert("", "Enter the value of " + p1I16Parameter.Code + " is 80 or less than 80.", "OK");
                        return;
                    }
                }

                // The added code, if any, goes with the changed items to the next page.
                await Navigation.PushAsync(new ShowUpdateView(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, manualParameter,pList));
            }
            catch (FormatException ex)
            {
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Error", "One or several parameter values are invalid.", "OK");
            }
            catch (Exception ex)
            {
                serviceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Error", $"Unable to update parameters. {ex}", "OK");
            }
            finally
            {
                // Runs after every outcome, including the early returns above.
                Working = false;
            }
        }


        /// <summary>
        /// Both tabs are dimmed and both views hidden first, so only the tab whose ClassId matches
        /// comes back; any other ClassId leaves both hidden.
        /// </summary>
        private void TabClicked(object sender, EventArgs e)
        {
            var val = sender as Grid;
            if (val == null) return;
            EMSTab.Opacity = IECUTab.Opacity = 0.5;
            EmsView.IsVisible = IecuView.IsVisible = false;
            switch (val.ClassId)
            {
                case "EMS":
                    EMSTab.Opacity = 1;
                    EmsView.IsVisible = true;
                    break;
                case "IECU":
                    IECUTab.Opacity = 1;
                    IecuView.IsVisible = true;
                    break;
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which restores the full list of the visible
            // tab.
            txtSearch.Text = string.Empty;
            imgClose.IsVisible = false;
        }

        /// <summary>
        /// Filters only the tab that is visible, matching the text case-insensitively as a
        /// substring of either description or code, for example "p1a" matches "P1ALV". Empty text
        /// puts the static collection back, and switching tabs does not refilter the other list.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    imgClose.IsVisible = false;
                    if (EmsView.IsVisible)
                        EMSParameters = StaticEmsParameters;
                    else
                        IECUParameters = StaticIECUParameters;
                }
                else
                {
                    imgClose.IsVisible = true;
                    if (EmsView.IsVisible)
                        EMSParameters =
                            new ObservableCollection<ParameterItem>(
                                StaticEmsParameters.Where(x =>
                                    x.Description.ToLower().Contains(e.NewTextValue.ToLower()) ||
                                    x.Code.ToLower().Contains(e.NewTextValue.ToLower())).ToList());
                    else
                        IECUParameters =
                            new ObservableCollection<ParameterItem>(
                                StaticIECUParameters.Where(x =>
                                    x.Description.ToLower().Contains(e.NewTextValue.ToLower()) ||
                                    x.Code.ToLower().Contains(e.NewTextValue.ToLower())).ToList());
                   
                }
            }
            catch (Exception)
            {
            }
        }
        
        private async void AddParameterClicked(object sender, EventArgs e)
        {
            // The chosen code comes back through the "Parameter" message subscribed in the
            // constructor.
            await Navigation.PushAsync(new AddParameterPage("WriteParameter"));
        }

       
        /// <summary>
        /// Removes the page just below this one and then pops, going back two levels: a stack A, B,
        /// this page ends at A.
        /// </summary>
        async void BtnHomeClicked(object sender, EventArgs e)
        {
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            Navigation.PopAsync();
        }

       /// <summary>
       /// Pops one page, the same as BackClicked.
       /// </summary>
       async void BtnExitClicked(object sender, System.EventArgs e)
        {

            //Exit Part
            Navigation.PopAsync();
        }
    }
}
