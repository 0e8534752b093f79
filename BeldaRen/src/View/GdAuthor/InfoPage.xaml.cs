/*
 * Shows one entry's code, description, causes, remedial actions and effects on vehicle, all taken
 * from a GdMainModel passed to the constructor. The constructor stores the model and scheduler in
 * fields and fills the labels. The start handler passes the model's tree and image, plus the shown
 * title and description, to TreeListPage. The image handler opens GdImagePage, and the back
 * handler pops this page off the navigation stack.
 */
using BeldaRen.Controls;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using PCLStorage;
using System;
using System.Collections.Generic;
using log4net;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Factory;
using Torronix.Apis.Security.Users;

namespace BeldaRen.View.GdAuthor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : BeldaRen.Views.BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        /// <summary>
        /// Replaced by the constructor's model, whose tree and image both click handlers read
        /// later.
        /// </summary>
        GdMainModel gdMain = new GdMainModel();
        List<TreeClass> trees = new List<TreeClass>();
        public InfoPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory,
                        Product vdaProduct, Product physicalProduct, User user, GdMainModel main, string Description, string Code) : base(serviceFactory,
                        vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();

                this.activityScheduler = activityScheduler;

               var jsonNo = JsonConvert.SerializeObject(main);

                var json = JsonConvert.SerializeObject(main.tree);

                gdMain = main;

                txtTitle.Text = Code;
                txtDescription.Text = Description;
                // With the null-conditional operator, each of these labels gets null text when
                // main.info is null, instead of throwing.
                txtCauses.Text = main.info?.causes;
                txtRemAction.Text = main.info?.remedial_actions;
                txtEffOnVehicle.Text = main.info?.effects_on_vehicle;
                trees = main.tree;
            }
            catch (Exception ex)
            {
                           }
        }

        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            // Title and description are read back from the labels, so they carry the Code and
            // Description values set in the constructor.
            await Navigation.PushAsync(new TreeListPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, gdMain.tree, gdMain.gd_image, txtDescription.Text, txtTitle.Text));
        }

       

        private void gd_image_clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushAsync(new GdImagePage(gdMain.gd_image,txtTitle.Text));
            }
            catch (Exception ex)
            {
                           }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
