/*
 * Reads a set of calibration parameters from the connected vehicle and shows them for editing,
 * then hands the edited ones to an update view. The codes to read come from the optional manual
 * parameter followed by the entries in a bundled list file; the constructor starts the read once,
 * and the results replace Parameters for binding. The read runs on a background task that
 * subscribes to a parameter reader and blocks on an event until the reader completes or fails.
 * Checkbox handlers keep SelectedParameters in step with the UI, and the remaining handlers
 * navigate.
 */
using Acr.UserDialogs;
using BeldaRen.Converters;
using BeldaRen.Factory;
using BeldaRen.JsonFiles;
using BeldaRen.Model.WriteParameter;
using BeldaRen.View.Parameter;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Caliberation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaliberationPage : BasePage
    {

        readonly IActivityScheduler activityScheduler;
        List<Torronix.Apis.Domain.Parameters.Parameter> ParaList = new List<Torronix.Apis.Domain.Parameters.Parameter>();
        JsonFiles.Services services = new JsonFiles.Services();
        /// <summary>
        /// Codes requested from the vehicle, in order: the manual code first if given, then each
        /// list file entry; it is appended to and never cleared.
        /// </summary>
        List<string> CodeList = new List<string>();
        List<ParameterItem> parameters = new List<ParameterItem>();
        List<ParameterItem> selectedParameters = new List<ParameterItem>();
        IServiceFactory _serviceFactory;
        /// <summary>
        /// Assigning a new list raises the change notification so bound views refresh; adding to or
        /// removing from the existing list raises nothing.
        /// </summary>
        public List<ParameterItem> Parameters
        {
            get { return this.parameters; }
            set
            {
                this.parameters = value;
                OnPropertyChanged("Parameters");
            }
        }

        /// <summary>
        /// Edited in place by the checkbox handler, so bindings see no notification for those
        /// changes.
        /// </summary>
        public List<ParameterItem> SelectedParameters
        {
            get { return this.selectedParameters; }
            set
            {
                this.selectedParameters = value;
                OnPropertyChanged("SelectedParameters");
            }
        }

        /// <summary>
        /// Index 0 is the parameter code and index 1 its display name; null when no manual
        /// parameter was supplied.
        /// </summary>
        string[] manualParameter;
        public CaliberationPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory,
            Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct,
            User user, string[] _manualParameter) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();

                this.activityScheduler = activityScheduler;
                this.manualParameter = _manualParameter;

                // Not awaited: the constructor returns while the read continues, and any read
                // failure is reported by that method's own alert.
                this.GetParameterFromVehicle();
            }
            catch (System.Exception ex)
            {

            }
        }
        public async void GetParameterFromVehicle()
        {
            try
            {

                this.Working = true;
                this.WorkingStatusText = string.Format("Reading parameters from {0}",
                    this.physicalProduct.ProductId.ChassisId);

                // Each entry's ID becomes a code to read, and the list is passed to every
                // ParameterItem.
                ParameterModel paratram = services.GetTGW2CalibrationList("TGW2WriteParameter.txt");

                if (manualParameter != null)
                    CodeList.Add(manualParameter[0]);

                foreach (TGW tgwParameter in paratram.TGW2)
                {
                    CodeList.Add(tgwParameter.ID);
                }

                var parameters = await ReadParametersFromVehicle(this.CodeList);

                // The manual entry is added to the list only if the vehicle actually returned a
                // value for its code, so unknown manual codes are dropped.
                if (this.manualParameter != null && parameters.FirstOrDefault(x => x.ParameterCode == this.manualParameter[0]) != null)
                {
                    paratram.TGW2.Add(new TGW()
                    {
                        ID = this.manualParameter[0],
                        Name = this.manualParameter[1],
                    });
                }

                // Sorted by code in descending order, so for example codes "B2" and "A1" display
                // as B2 then A1.
                this.Parameters = new List<ParameterItem>(parameters.OrderByDescending(x => x.ParameterCode)
                   .Select(parameter => new ParameterItem(parameter, null, null, paratram.TGW2)));
            }
            catch (System.Exception ex)
            {
                this.Working = false;

                await this.DisplayAlert("Unable to retrieve parameters from vehicle", ex.Message, "OK");
            }
            finally
            {
                this.Working = false;
            }
        }

        /// <summary>
        /// Runs the reader on a pool thread and blocks that thread until the stream ends. Warnings
        /// store their error but do not stop the read; results from every response are collected,
        /// and after completion the last stored error, if any, is thrown, which faults the task and
        /// surfaces in the caller's catch.
        /// </summary>
        Task<List<Torronix.Apis.Domain.Parameters.Parameter>> ReadParametersFromVehicle(List<string> parametersToRead)
        {
            return Task.Run(() =>
            {
                var parameters = new List<Torronix.Apis.Domain.Parameters.Parameter>();
                var parameterReader = new ParameterReader(this.activityScheduler, "XW000002",
                    this.serviceFactory.Log, parametersToRead, ParameterProperties.ReadFromVehicle, null);

                Exception error = null;

                // Starts unset, so WaitOne blocks until the error or completion callback signals
                // it.
                var autoReset = new AutoResetEvent(false);

                // The subscription is made before ExecuteAsync so no response emitted at the start
                // is missed.
                parameterReader.Observable.Subscribe(response =>
                {
                    if (response is WarningResponse)
                    {
                        error = ((WarningResponse)response).Error;
                    }
                    else if (response is ParameterReaderResponseBase)
                    {
                        var responseBase = (ParameterReaderResponseBase)response;
                        parameters.AddRange(responseBase.ParameterResults);
                    }
                },
                    ex =>
                    {
                        error = ex;
                        autoReset.Set();
                    },
                    () =>
                    {
                        autoReset.Set();
                    });

                parameterReader.ExecuteAsync();

                // If the reader never completes or errors, this wait never returns and the task
                // never finishes.
                autoReset.WaitOne();
                autoReset.Dispose();

                if (error != null)
                {
                    throw error;
                }

                return parameters;
            });
        }

        /// <summary>
        /// Depends on the item layout: the checkbox's parent must be a Grid whose first child is
        /// the Label holding the code. If no parameter matches that text, null is added or removed;
        /// any cast failure is swallowed by the catch.
        /// </summary>
        void EMS_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                CheckBox checkBox = (CheckBox)sender;
                Grid grid = (Grid)checkBox.Parent;
                Label lbl = (Label)grid.Children[0];
                var param = this.Parameters.FirstOrDefault(x => x.Code == lbl.Text);
                if (checkBox.IsChecked == true)
                {
                    this.SelectedParameters.Add(param);
                }
                else
                {
                    this.SelectedParameters.Remove(param);
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        async void UpdateParamsButton_OnClicked(object sender, System.EventArgs e)
        {
            try
            {
                // Only items that report ValueChanged are sent on; if none did, the user is told
                // and no navigation happens.
                var updatedParameters = Parameters.Where(item => item.ValueChanged).ToList();

                if (updatedParameters.Count == 0)
                {
                    await this.DisplayAlert("Nothing to update", "You have not updated any parameters.", "OK");
                    return;
                }

                // The update view receives the same scheduler, products, user and manual
                // parameter, so it works against the same vehicle context.
                await this.Navigation.PushAsync(
                    new CaliberationUpdateView(this.activityScheduler,this.serviceFactory, this.vdaProduct,
                    this.physicalProduct,this.user, manualParameter, updatedParameters));
            }
            catch (FormatException ex)
            {
                this.serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("Error", "One or several parameter values are invalid.", "OK");
            }
            catch (System.Exception ex)
            {
                this.serviceFactory.Log.Error(ex.ToString());
                await this.DisplayAlert("Error", string.Format("Unable to update parameters. {0}", ex), "OK");
            }
            finally
            {
                this.Working = false;
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Passes a fixed context string to the add-parameter page.
            await this.Navigation.PushAsync(new BeldaRen.View.Parameter.AddParameterPage("Calebration"));
        }

        private void BackClicked(object sender, System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }
        private async void BtnHomeClicked(object sender, System.EventArgs e)
        {
            // The loop body runs once, removing the page directly below this one; the pop then
            // leaves the user two pages back from this page.
            for (int i = 1; i < 2; i++)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            }
            this.Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }
    }
}
