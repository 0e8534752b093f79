using System;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Xamarin.Forms;
using Torronix.Apis.Domain.Products;
using Xamarin.Forms.Xaml;
using BeldaRen.Factory;
using Torronix.Apis.Security.Users;
using BeldaRen.Views;
using BeldaRen.Models;

namespace BeldaRen.View.TestRoutins.Desulpherization
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesulpherizationPreconditionPage : BasePage
    {
        #region Fields
        private readonly Models.Routine routine;
        private readonly Product _product;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node _node;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:BeldaRen.View.TestRoutins.Desulpherization.DesulpherizationPreconditionPage"/> class.
        /// </summary>
        /// <param name="activityScheduler">Activity scheduler.</param>
        /// <param name="serviceFactory">Service factory.</param>
        /// <param name="vdaProduct">Vda product.</param>
        /// <param name="physicalProduct">Physical product.</param>
        /// <param name="_routine">Routine.</param>
        /// <param name="node">Node.</param>
        /// <param name="user">User.</param>
        public DesulpherizationPreconditionPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct,
                                                Product physicalProduct, Models.Routine _routine, Node node, User user) :
            base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            _node = node;
        }
        #endregion
        #region EventHandler
        /// <summary>
        /// Cancels the clicked Event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs</param>
        async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Ok the clicked Event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        async void OkClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DesulpherizationRoutineStartPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, _node, user));
        }

        /// <summary>
        /// Check box checked changed Event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">CheckedChangedEventArgs.</param>
        void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        /// <summary>
        /// Backs the clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        #endregion
    }
}
