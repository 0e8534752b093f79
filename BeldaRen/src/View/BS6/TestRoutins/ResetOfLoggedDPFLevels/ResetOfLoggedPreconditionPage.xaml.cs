/*
 * Confirmation screen with no logic of its own: it keeps what its caller hands in and forwards it
 * on Ok. The arguments are copied into fields in the constructor and read back only by OkClicked.
 * The service factory, products and user come from BasePage members set through the base call.
 * Nothing is read from the vehicle here.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.ResetOfLoggedDPFLevels
{
    using Node = Torronix.Apis.Domain.Products.Node;
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;

    /// <summary>
    /// Precondition step of the reset of logged DPF levels: Ok goes on to the start page with the
    /// routine, its node and the values read before the reset; Cancel goes back.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetOfLoggedPreconditionPage : BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        private readonly Routine routine;
        private readonly Node node;
        /// <summary>
        /// Holds the Parameter values read by the caller, and this page only passes them on.
        /// </summary>
        private readonly List<Parameter> _products_list;

        /// <summary>
        /// The base call takes its arguments in a different order from this constructor's
        /// parameters.
        /// </summary>
        public ResetOfLoggedPreconditionPage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user, List<Parameter> products_list)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            activityScheduler = _activityScheduler;
            routine = _routine;
            node = _node;
            _products_list = products_list;
        }

        private async void OkClicked(object sender, EventArgs e)
        {
            // The list handed on is the same object this page received, not a copy.
            await Navigation.PushAsync(new ResetOfLoggedRoutineStartPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, _products_list));
        }

        private async void CancelClicked(object sender, EventArgs e)
        {
            // Popping returns to the page that pushed this one, and none of the kept values are
            // used afterwards.
            await Navigation.PopAsync();
        }
    }
}
