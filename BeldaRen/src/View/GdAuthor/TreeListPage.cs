/*
 * Shows a list of tree entries and lets the user drill into one of them, open its images, or go
 * back. The constructor binds the page to itself, so XAML bindings read gd_list and its setter's
 * change notice refreshes them. The Code argument becomes the page title, and every child page
 * receives that title along with the same image list and services. Tapping a row's button opens a
 * survey page for that row's nested TreeList.
 */
using BeldaRen.Factory;
using BeldaRen.Model.ServerModels;
using BeldaRen.Views;
using Microcharts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.GdAuthor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreeListPage : BasePage
    {
        #region Private Members
        private readonly IActivityScheduler activityScheduler;
        List<GdImage> gd_image = new List<GdImage>();
        #endregion

        #region GD List       

        /// <summary>
        /// The setter raises a change notice, so the bound view redraws whenever the whole list is
        /// replaced.
        /// </summary>
        public List<TreeClass> gd_list
        {
            get
            {
                return _gd_list;
            }
            set
            {
                _gd_list = value;
                OnPropertyChanged("gd_list");
            }
        }

         List<TreeClass> _gd_list = new List<TreeClass>();


        #endregion
        public TreeListPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user, List<TreeClass> tree_list, List<GdImage> gd_image,string Description, string Code) :
            base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                // The page is its own binding source, so assigning gd_list below notifies the view
                // of the initial list.
                this.BindingContext = this;
                this.activityScheduler = activityScheduler;
                // Code is shown both as the navigation title and in the header label; Title is
                // later passed on to the child pages.
                this.Title = txtTitle.Text= Code;
                this.gd_image = gd_image;
                gd_list = tree_list;
            }
            catch(Exception e)
            {
                
            }
        }

        private void gd_image_clicked(object sender, EventArgs e)
        {
            try
            {
                // The stored image list and the current title go to the image page.
                Navigation.PushAsync(new GdImagePage(gd_image, Title));
            }
            catch (Exception ex)
            {
                
            }
        }

        private void Gd_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The tapped button's BindingContext is taken as the TreeClass row; if the cast
                // fails, the exception lands in the catch below.
                var collection = (TreeClass)((Button)sender).BindingContext;
                // The row's nested TreeList becomes the next page's list, with an empty
                // description and this page's title as its code.
                if(collection!=null)
                Navigation.PushAsync(new TreeSurveyPage(this.activityScheduler, serviceFactory, vdaProduct, physicalProduct, user, gd_image, collection.TreeList,"", Title));
            }
            catch (Exception ex)
            {
                
            }
        }
        private void BackClicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack and returns to the previous page.
            Navigation.PopAsync();
        }
    }
}
