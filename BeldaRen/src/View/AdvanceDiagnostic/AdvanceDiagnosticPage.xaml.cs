/*
 * Routes the user from one menu page to four advanced-diagnostics pages: test routines,
 * programming, parameter writing and the routine list. The constructor hands the service factory,
 * both products and the user to BasePage and keeps the activity scheduler itself. Each button
 * handler then pushes a new page built from those same five objects.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.View.Programming;
using BeldaRen.View.TestRoutins;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.AdvanceDiagnostic
{
    /// <summary>
    /// Entry to the advanced diagnostics of a connected vehicle: the test routines and the
    /// programming of its control units.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvanceDiagnosticPage : BasePage
    {
        /// <summary>
        /// Kept only so it can be handed to each page this one opens.
        /// </summary>
        private readonly IActivityScheduler activityScheduler;

        /// <summary>
        /// BasePage takes the physical product last, unlike this constructor's own order.
        /// </summary>
        public AdvanceDiagnosticPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }

        private async void BtnTestRoutines_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TestRoutinsPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        private async void BtnProgramming_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProgramingPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        private async void BtnWriteParameter_Clicked(object sender, EventArgs e)
        {
            // This constructor takes the products before the service factory, unlike the other
            // pages here, and gets null as its last argument.
            await Navigation.PushAsync(new Parameter.ParameterListPage(activityScheduler, vdaProduct, physicalProduct, serviceFactory, user, null));
        }

        private async void BtnRoutineList_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RoutineList.RoutineListPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }
    }
}
