/*
 * Shows a popup of models for the given model type, with a search box and a tappable list. The
 * constructor stores the services and user it is given, then binds a view model built from the
 * model type. Tapping a model stores its name in App.SelectedModel, broadcasts the name and
 * sub-model id, and then closes the popup.
 */
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Jobcard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelListPopupPage
    {
        private ModelListPopupViewModel viewModel;
        public string SelectedModelType;
        IServiceFactory serviceFactory;
        User user;
        private readonly IJwtStorage jwtStorage;
        private readonly IDeviceIdReader deviceIdReader;
        private readonly ILoginStarter loginStarter;
        public ModelListPopupPage(IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, string ModelType, IServiceFactory _serviceFactory, User _user)
        {
            try
            {
                this.jwtStorage = jwtStorage;
                this.deviceIdReader = deviceIdReader;
                this.loginStarter = loginStarter;
                serviceFactory = _serviceFactory;
                user = _user;
                InitializeComponent();
                SelectedModelType = ModelType;
                // The same view model instance backs both the field and the BindingContext, so
                // XAML bindings and code-behind share its state.
                BindingContext = viewModel = new ModelListPopupViewModel(SelectedModelType);
            }
            catch (Exception exGen)
            { }
        }

        private void CloseClick(object sender, EventArgs e)
        {
            // Resets the search box and hides its clear icon together.
            txtSearch.Text = string.Empty;
            imgClose.IsVisible = false;
        }
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private async void modelList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var selectedItem = e.Item as ModelNameClass;
                App.SelectedModel = selectedItem.ModelName;
                    // The message payload is two strings: index 0 holds the model name and index 1
                    // holds the sub-model id as text.
                    string[] data = new string[2];
                    data[0] = selectedItem.ModelName;
                data[1] = Convert.ToString(selectedItem.SubMadelId);
                // Subscribers must listen for the "ModelName" key with this page type as the
                // sender to receive the array.
                MessagingCenter.Send(this, "ModelName",data);
                await PopupNavigation.Instance.PopAsync();
            }
            catch (Exception exGen)
            { }
        }
    }
}
