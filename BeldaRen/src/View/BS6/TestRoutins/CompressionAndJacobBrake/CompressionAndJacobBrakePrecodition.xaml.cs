/*
 * Shows the precondition checklist for the compression and Jacob brake test, and the test can only
 * be started from it. The OK button is enabled only while all seven checkboxes are ticked. OK
 * pushes the start-test page with the same scheduler, products, node and user this page received,
 * and Cancel or Back pops this page.
 */
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using BeldaRen.Factory;
using BeldaRen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CompressionAndJacobBrake
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompressionAndJacobBrakePrecodition: BasePage
    {
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;

        public CompressionAndJacobBrakePrecodition(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct,Node node, User user)
        :base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            // The node is kept only so it can be passed on to the start-test page.
            this.node = node;
            this.activityScheduler = activityScheduler;
        }

        private async void CancelClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OkClicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new CompressionAndJacobBrakeStartTest(activityScheduler, serviceFactory, vdaProduct,
                physicalProduct, node, user));
        }

        private void CheckBox1_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Each change reads the state of all seven boxes rather than the event's value, so
            // unticking any one box disables OK again.
            if (CheckBox1.IsChecked && CheckBox2.IsChecked && CheckBox3.IsChecked && CheckBox4.IsChecked && CheckBox5.IsChecked && CheckBox6.IsChecked && CheckBox7.IsChecked)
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
            this.Navigation.PopAsync();
        }
    }
}
