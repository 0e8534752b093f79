/*
 * A confirmation page that stores the caller's scheduler, factory, routine, node and user, and
 * keeps OK enabled only while all five checkboxes are ticked. OK pushes the electrical EGR valve
 * test start page with that same state, while Cancel and Back pop this page.
 */
using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace BeldaRen.View.TestRoutins.EGRValveTest.ElectricalEgr
{
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class ElectricalEGRValvePreConditionPage : BasePage
	{
		Routine _routine;
		readonly IActivityScheduler _activityScheduler;
		readonly IServiceFactory _serviceFactory;

		List<Torronix.Apis.Domain.Parameters.Parameter> _products_list = new List<Torronix.Apis.Domain.Parameters.Parameter>();
		readonly User _user;
		readonly Torronix.Apis.Domain.Products.Node _node;

		public ElectricalEGRValvePreConditionPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Routine routine, Torronix.Apis.Domain.Products.Node node, User user, List<Torronix.Apis.Domain.Parameters.Parameter> products_list) : base(serviceFactory, vdaProduct, user, physicalProduct)
		{
			InitializeComponent();
			_routine = routine;
			_serviceFactory = serviceFactory;
			_activityScheduler = activityScheduler;
			_node = node;
			_user = user;
			_products_list = products_list;
		}

		private async void CancelClicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private async void OkClicked(object sender, EventArgs e)
		{
			// vdaProduct and physicalProduct come from BasePage, which receives them through the
			// base constructor call.
			await Navigation.PushAsync(new ElectricalEGRValveTestStartPage(_activityScheduler, _serviceFactory,
				vdaProduct, physicalProduct, _routine, _node, _user));
		}

		/// <summary>
		/// Reads all five boxes rather than the sender, so OK is enabled only when every box is
		/// ticked; for example, four ticked and one clear leaves it disabled.
		/// </summary>
		private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if(CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked && CheckBox5.IsChecked)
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
			// Unlike CancelClicked, the pop is not awaited, so this handler returns before
			// navigation finishes.
			Navigation.PopAsync();
		}
	}
}
