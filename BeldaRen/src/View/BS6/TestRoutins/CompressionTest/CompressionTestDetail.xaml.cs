/*
 * Holds the scheduler, service factory, routine, node and user this page is given, and passes them
 * unchanged, along with the base page's vdaProduct and physicalProduct, to
 * CompressionTestStartPage when Start Test is pressed. Back pops only this page. Home and exit
 * first remove a fixed number of pages beneath this one, then pop it. Exceptions in the
 * constructor and in the start handler are caught and ignored.
 */
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using BeldaRen.Factory;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CompressionTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionTestDetail : BasePage
    {
        /// <summary>
        /// These fields are never read here except to forward them to the start page.
        /// </summary>
        private Models.Routine _routine;
        private readonly IActivityScheduler _activityScheduler;
        private readonly IServiceFactory _serviceFactory;
        private readonly User _user;
        private readonly Node _node;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="activityScheduler"></param>
        /// <param name="serviceFactory"></param>
        /// <param name="vdaProduct"></param>
        /// <param name="physicalProduct"></param>
        /// <param name="routine"></param>
        /// <param name="node"></param>
        /// <param name="user"></param>
        public CompressionTestDetail(IActivityScheduler activityScheduler, IServiceFactory serviceFactory,
            Product vdaProduct, Product physicalProduct, Models.Routine routine, Node node, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                // If InitializeComponent throws, the assignments below are skipped and every field
                // stays null.
                InitializeComponent();
                _serviceFactory = serviceFactory;
                this._activityScheduler = activityScheduler;
                _routine = routine;
                _node = node;
                _user = user;
            }
            catch (Exception e)
            {
                
            }
        }
        /// <summary>
        /// start button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnStartTest_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each press builds and pushes a new start page, so repeated presses stack
                // repeated pages.
                await Navigation.PushAsync(new CompressionTestStartPage(_activityScheduler, 
                    _serviceFactory, vdaProduct, physicalProduct, _routine, _node, _user));
            }
            catch (Exception exception)
            {
                
            }
        }
        /// <summary>
        /// Button Back
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackClicked(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// logo home button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnHomeClicked(Object sender, EventArgs e)
        {
            // Runs four times, each time removing the page just under this one, then pops. With
            // stack [A,B,C,D,E,this] it leaves [A,this], and the pop shows A. It needs at least
            // six pages on the stack.
            for (int c = 1; c < 5; c++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        /// <summary>
        /// logo exit button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnExitClicked(Object sender, EventArgs e)
        {
            // Same pattern with three removals: [A,B,C,D,this] becomes [A,this], and the pop shows
            // A. It needs at least five pages.
            for (int c = 1; c < 4; c++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
