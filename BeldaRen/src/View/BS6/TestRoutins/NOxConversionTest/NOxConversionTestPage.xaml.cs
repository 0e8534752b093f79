/*
 * Shows one diagnostic routine for a node and hands it on to the precondition page when started.
 * The constructor stores the routine, scheduler and node, captions the page, and reveals a
 * pre-filled entry only for integer scalar inputs. The remaining buttons just pop or trim the
 * navigation stack.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.NOxConversionTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NOxConversionTestPage : Views.BasePage
    {
        private readonly Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;

        public NOxConversionTestPage(IActivityScheduler _activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Routine _routine, Node _node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                this.InitializeComponent();
                routine = _routine;
                activityScheduler = _activityScheduler;
                node = _node;
                routineLabel.Text = $"{routine.Code} {routine.Caption} on node {node.NodeId}";

                if (IsScalarRoutine())
                {
                    scalarValueEntry.IsVisible = true;
                    // The type was just checked, so the cast succeeds and the entry starts with
                    // the routine's current integer value as text.
                    scalarValueEntry.Text = (routine.InputValue as ScalarValue<int>)?.Value.ToString();
                }
            }
            catch (System.Exception)
            {
                throw;
            }

        }

        private bool IsScalarRoutine()
        {
            // Only ScalarValue<int> counts; any other input type, or a null InputValue, gives
            // false and keeps the entry hidden.
            return routine.InputValue is ScalarValue<int>;
        }

        private void startRoutineButton_Clicked(object sender, System.EventArgs e)
        {
            // The next page gets the same scheduler, products, routine, node and user this page
            // was built with.
            Navigation.PushAsync(new NOxConversionTestPreCondition(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user));
        }

        private void BackClicked(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnHomeClicked(object sender, System.EventArgs e)
        {
            for (int i = 1; i < 2; i++)
            {
                // The loop body runs once, removing the page directly beneath this one, so the
                // following pop goes back two levels; fewer than two pages on the stack makes the
                // index negative and throws.
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            }

            this.Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }
    }
}
