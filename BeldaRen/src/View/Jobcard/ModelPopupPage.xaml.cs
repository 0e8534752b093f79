/*
 * Shows a popup list of vehicle models from a view model, filters that list as the user types, and
 * on a tap opens a job card creation page and then closes itself. The constructor keeps the
 * security, login, service, logging and user objects only to pass them on to that page. The
 * battery flag is stored as a job card type string and turned back into a boolean when navigating.
 * The search text decides both what the list shows and whether the clear icon is visible.
 */
using System;
using System.Linq;
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Model.ServerModels;
using BeldaRen.ViewModels;
using Rg.Plugins.Popup.Services;
using Torronix.Apis.Logging;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Jobcard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Init

        private VehiclePopupViewModel viewModel;

        private readonly IServiceFactory serviceFactory;
        private readonly User user;
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        private readonly ILog log;

        /// <summary>
        /// Holds "Battery" when the page is built for a battery job card and "Normal" otherwise;
        /// only the tap handler reads it.
        /// </summary>
        private string JobCardType;

        public ModelPopupPage(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader,ILoginStarter loginStarter,IServiceFactory _serviceFactory, ILog log, User _user,bool isBAJobcard)
        {
            InitializeComponent();
            this.jwtStorage = jwtStorage;
            this.deviceIdReader = deviceIdReader;
            this.loginStarter = loginStarter;
            serviceFactory = _serviceFactory;
            this.log = log;

            user = _user;


            viewModel = new VehiclePopupViewModel();
            // The search handler reads ModelList from the instance bound here, so the list and the
            // filter use the same view model.
            BindingContext = viewModel = new VehiclePopupViewModel();
            JobCardType = isBAJobcard?"Battery":"Normal";

        }
        #endregion


        /// <summary>
        /// On Close Click
        /// </summary>
        /// <param name="sender">Parameter</param>
        /// <param name="e">Parameter</param>
        private void CloseClick(object sender, EventArgs e)
        {
            // Setting the text raises TextChanged, which puts the full ModelList back in the list.
            txtSearch.Text = string.Empty;
            imgClose.IsVisible = false;
        }

        /// <summary>
        /// On Text Changed
        /// </summary>
        /// <param name="sender">Parameter</param>
        /// <param name="e">Parameter</param>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty or null search text shows the whole ModelList without filtering.
                if(string.IsNullOrEmpty(txtSearch.Text))
                {
                    imgClose.IsVisible = false;
                    modelList.ItemsSource = viewModel.ModelList;
                }
                else 
                {
                    imgClose.IsVisible = true;
                    // Matches case-insensitively anywhere in the name, so typing "COR" keeps
                    // "Corolla". Any exception while filtering is swallowed and the list keeps its
                    // previous source.
                    modelList.ItemsSource = viewModel.ModelList.Where(x => x.ModelName.ToLower().Contains(e.NewTextValue.ToLower()));
                }           
            }
            catch (Exception)
            {
            }
        }

        private async void modelList_ItemTapped(object sender, ItemTappedEventArgs e)                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                             
        {
            try
            {
                // The tapped item must be a VehiclePopModel; any other item throws and the catch
                // ignores the tap.
                var modelName = (e.Item as VehiclePopModel).ModelName;
                // Comparing with "Normal" turns "Battery" back into true for the new page.
                await Navigation.PushAsync(new CreateJobCardPage(jwtStorage,deviceIdReader,loginStarter,serviceFactory, log, user, modelName,JobCardType != "Normal"));
                // The popup is closed only after the job card page has been pushed.
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch(Exception)
            {
                
            }
        }
    }

    
}
