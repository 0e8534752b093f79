/*
 * Gates the engine speed reset routine behind a precondition checklist. The OK button is enabled
 * only while three checkboxes are all ticked. OK then pushes the start page, passing on the
 * scheduler, factory, products, routine, node, user and parameter list this page was given. Cancel
 * and Back both pop this page.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BeldaRen.View.TestRoutins.EngineSpeedReset
{
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EngineSpeedResetPreConditionPage : BasePage
	{
		Routine _routine;
		Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces.IActivityScheduler _activityScheduler;
		BeldaRen.Factory.IServiceFactory _serviceFactory;
		List<Parameter> _products_list = new List<Parameter>();
		Torronix.Apis.Security.Users.User _user;
		Torronix.Apis.Domain.Products.Node _node;

		public EngineSpeedResetPreConditionPage(Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces.IActivityScheduler activityScheduler, BeldaRen.Factory.IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct,
			Routine routine, Torronix.Apis.Domain.Products.Node node, Torronix.Apis.Security.Users.User user, List<Parameter> products_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
		{
            InitializeComponent();
			_routine = routine;
			_serviceFactory = serviceFactory;
			_activityScheduler = activityScheduler;
			_node = node;
			_user = user;
			// The list is stored by reference and passed on unchanged, so this page and the start
			// page share the same list instance.
			_products_list = products_list;
		}

		async void CancelClicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		async void OkClicked(object sender, EventArgs e)
		{
			// vdaProduct and physicalProduct are inherited from BasePage and were set by the base
			// constructor call.
			await Navigation.PushAsync(new EngineSpeedResetStartPage(_activityScheduler, _serviceFactory, vdaProduct, physicalProduct, _routine, _node, _user, _products_list));
		}

		private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// The state of all three boxes is re-read on each change, so unticking any box
			// disables OK again. For example, boxes 1 and 2 ticked with 3 unticked leaves OK
			// disabled.
			if (CheckBox1.IsChecked
			   && (CheckBox2.IsChecked && CheckBox3.IsChecked))
			{
				btnOk.IsEnabled = true;
			}
			else
			{
				btnOk.IsEnabled = false;
			}
		}

		void BackClicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}
	}
}
