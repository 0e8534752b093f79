/*
 * Shows a precondition checklist for the urea spray test and gates moving on, since Next is
 * enabled only while all eight check boxes are ticked. Next pushes the button-section step with
 * the same scheduler, products, routine, node and user, while Cancel and Back pop this page.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using SkiaSharp;
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UreaSprayPreconditionPage : Views.BasePage
    {
        #region Private Fields
        /// <summary>
        /// These three fields are held only to forward them to the next step.
        /// </summary>
        Models.Routine _routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node _node;
        #endregion
        #region Constructor
        /// <summary>
        /// The base page receives the factory, products and user; the scheduler, routine and node
        /// are stored here.
        /// </summary>
        public UreaSprayPreconditionPage(IActivityScheduler activityScheduler ,IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine routine, Node node, User user) :  base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
            _routine = routine;
            _node = node;

        }
        #endregion

        #region Private Methods

        async void CancelClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void NextClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new UreaSprayButtonSection(activityScheduler,serviceFactory, vdaProduct, physicalProduct, _routine, _node, user));
        }
        #endregion


         private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
         {
             // The result is recomputed from all eight boxes rather than the one that changed, so
             // unticking any box disables Next again.
             if (CheckBox1.IsChecked == true && CheckBox2.IsChecked == true && CheckBox3.IsChecked == true && CheckBox4.IsChecked == true && CheckBox5.IsChecked == true && CheckBox6.IsChecked == true && CheckBox7.IsChecked == true && CheckBox8.IsChecked == true)
             {
                 btnNext.IsEnabled = true;
             }
             else
             {
                 btnNext.IsEnabled = false;
             }
         }


        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
