/*
 * Shows a confirmation page for the pressure-release valve routine, where the user must tick three
 * checkboxes before continuing. The constructor keeps the scheduler, factory, routine, node, user
 * and parameter list. OK pushes the start page with these values and the products held by the base
 * page, while Cancel and Back pop this page.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.Factory;
using BeldaRen.Models;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.BtnPressureRelieveVolveReset
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PressureReleaseVolvePreCondition : BasePage
    {
        private Routine _routine;
        private readonly IActivityScheduler _activityScheduler;
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// The constructor replaces this empty list with the caller's list, so a null argument
        /// leaves the field null.
        /// </summary>
        private List<Parameter> _products_list = new List<Parameter>();
        private readonly User _user;
        private readonly Node _node;

        public PressureReleaseVolvePreCondition(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct,Routine routine, Node node,
            User user, List<Parameter> products_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // Loads the XAML, which creates CheckBox1 to CheckBox3 and btnOk before the handlers
            // use them.
            InitializeComponent();
            _routine = routine;
            _serviceFactory = serviceFactory;
            _activityScheduler = activityScheduler;
            _node = node;
            _user = user;
            _products_list = products_list;
        }

        async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OkClicked(object sender, EventArgs e)
        {
            // Each tap builds a new start page and hands it the same stored state.
            await Navigation.PushAsync(new PressureReleaseVolveStartPage(_activityScheduler, _serviceFactory, vdaProduct, physicalProduct, _routine, _node, _user, _products_list));
        }
        void CheckBox1_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Enables OK only when all three boxes are ticked, so clearing any one box disables it
            // again.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
