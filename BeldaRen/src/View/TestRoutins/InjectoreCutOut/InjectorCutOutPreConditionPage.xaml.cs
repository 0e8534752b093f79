/*
 * Gates an injector cut-out test behind a four-item precondition checklist. The OK button is
 * enabled only while all four checkboxes are ticked, and OK pushes the test start page with the
 * same services, products, routine, node and user this page received. Cancel and Back both pop
 * this page off the navigation stack.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InjectorCutOutPreConditionPage : BasePage
    {

        /// <summary>
        /// These are held only to be handed on to the start page; this page does not otherwise read
        /// them.
        /// </summary>
        private readonly Routine routine;
        private readonly Product _product;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node _node;

        public InjectorCutOutPreConditionPage(IServiceFactory serviceFactory,
            Torronix.Apis.Domain.Products.Product product, Product physicalProduct,
            IActivityScheduler activityScheduler, Routine _routine,Node node,
            User user) : base(serviceFactory,
            product, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            _node = node;
            // _product keeps the domain product argument, while physicalProduct goes to the base
            // page. OkClicked passes both forward.
            _product = product;
        }

        private async void CancelClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OkClicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new InjectoreCutOutTestStartPage(serviceFactory, _product, physicalProduct,
    activityScheduler, routine,_node, user));
        }

        void CheckBox1_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Re-evaluates all four boxes on every change, so unticking any one disables OK again.
            // For example, with three boxes ticked, OK stays disabled.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked)
            {
                btnOk.IsEnabled = true;
            }
            else
            {
                btnOk.IsEnabled = false;
            }
        }

        private void BackClicked(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
