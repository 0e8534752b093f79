/*
 * Shows the fan speed test details and navigates onward from them. The constructor keeps the
 * scheduler, factory, routine, node and user. The start button passes these, with the base page's
 * vdaProduct and physicalProduct, to FanSpeedTestStart_OBDII_Page. Back pops only this page, while
 * Home and Exit first remove a fixed number of pages beneath it and then pop it.
 */
using BeldaRen.Factory;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Models;
using BeldaRen.Controls;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeedTestDetail_OBDII : BasePage
    {
		#region Private Fields
		private Routine _routine;
        private readonly IActivityScheduler _activityScheduler;
        private readonly IServiceFactory _serviceFactory;
        private readonly User _user;
        private readonly Node _node;

        #endregion Private Fields

        #region Constructor

        public FanSpeedTestDetail_OBDII(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct,Routine routine, Node node,User user)
            : base(serviceFactory, vdaProduct,user, physicalProduct)
        {
			try
			{ 
				InitializeComponent();

				_serviceFactory = serviceFactory;
				_activityScheduler = activityScheduler;
				_routine = routine;
				_node = node;
				_user = user;
			}
			catch (System.Exception)
			{
				throw;
			}
		}

		#endregion Constructor
		async void BtnStartTest_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Failures from building or pushing the start page become an alert, because an
				// exception escaping an async void handler has no caller to catch it.
				await Navigation.PushAsync(new FanSpeedTestStart_OBDII_Page(_activityScheduler, _serviceFactory, vdaProduct, physicalProduct, _routine, _node,this._user));

			}
			catch (System.Exception)
			{
				await DisplayAlert("Error", "Unable to start the test.", "OK");
			}
		}
		void BackClicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}
		async void BtnHomeClicked(object sender, EventArgs e)
		{
			// Runs four times, each removing the page directly under this one, so with the final
			// pop five pages leave; this expects at least four non-root pages below.
			for (int i = 1; i < 5; i++)
			{
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			}
			Navigation.PopAsync();
		}
		async void BtnExitClicked(object sender, EventArgs e)
		{
			// Three removals plus the pop take four pages off, so Exit stops one page higher in
			// the stack than Home.
			for (int i = 1; i < 4; i++)
			{
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			}
			Navigation.PopAsync();


		}
	}
}
