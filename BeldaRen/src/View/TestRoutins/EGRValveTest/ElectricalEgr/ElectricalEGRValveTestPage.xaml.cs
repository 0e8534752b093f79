/*
 * Shows the start screen for an electrical EGR valve test routine on one node. The constructor
 * titles the page with the node name and id. When the routine's input is an integer scalar, it
 * also shows that value in an entry. Start pushes the precondition page, passing on the same
 * scheduler, products, routine, node and user. Back pops this page, while Home and Exit first
 * remove pages beneath it from the navigation stack and then pop.
 */
namespace BeldaRen.View.TestRoutins.EGRValveTest.ElectricalEgr {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ElectricalEGRValveTestPage : BeldaRen.Views.BasePage {
        
        private readonly BeldaRen.Models.Routine routine;
        
        private readonly Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces.IActivityScheduler activityScheduler;
        
        private readonly Torronix.Apis.Domain.Products.Node node;
        
        private System.Collections.Generic.List<Torronix.Apis.Domain.Parameters.Parameter> _products_list;
        
        public System.Collections.Generic.List<string> Parameters {
            get;
            set;
        }
        
        public System.Collections.Generic.List<string> StatusLines {
            get;
            set;
        } = new System.Collections.Generic.List<string>();
        
        public ElectricalEGRValveTestPage(Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces.IActivityScheduler activityScheduler, BeldaRen.Factory.IServiceFactory serviceFactory, Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, BeldaRen.Models.Routine _routine, Torronix.Apis.Domain.Products.Node _node, Torronix.Apis.Security.Users.User user, string NodeName) : 
                base(serviceFactory, vdaProduct, user, physicalProduct) {
            // Must run first, since it creates the named controls (routineLabel, scalarValueEntry)
            // used just below.
            this.InitializeComponent();
            this.routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = _node;
            this.routineLabel.Text = string.Format("Electrical EGR Valve Test {0}, {1}", NodeName, this.node.NodeId);
            // Only integer scalar inputs get the value entry, and this check guarantees the cast
            // below succeeds.
            if (this.IsScalarRoutine()) {
                this.scalarValueEntry.IsVisible = true;
                this.scalarValueEntry.Text = ((Torronix.Apis.Domain.Parameters.Values.ScalarValue<int>)(this.routine.InputValue))?.Value.ToString();
            }
        }
        
        private bool IsScalarRoutine() {
            return this.routine.InputValue is Torronix.Apis.Domain.Parameters.Values.ScalarValue<int>;
        }
        
        private void startRoutineButton_Clicked(object sender, System.EventArgs e) {
            // The page is pushed rather than replaced, so Back on the precondition page returns
            // here.
            this.Navigation.PushAsync(new ElectricalEGRValvePreConditionPage(this.activityScheduler, this.ServiceFactory, this.vdaProduct, this.physicalProduct, this.routine, this.node, this.user, this._products_list));
        }
        
        private void BackClicked(object sender, System.EventArgs e) {
            this.Navigation.PopAsync();
        }
        
        private async void BtnHomeClicked(object sender, System.EventArgs e) {
            // Runs twice, each time removing the page just under this one. With stack A,B,C,D,this
            // it leaves A,B,this, and the pop then lands on B. The stack needs at least four pages
            // for this to reach a page.
            for (int x = 1; (x < 3); x++) {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[(this.Navigation.NavigationStack.Count - 2)]);
            }
            this.Navigation.PopAsync();
        }
        
        private async void BtnExitClicked(object sender, System.EventArgs e) {
            // Runs once: stack A,B,C,D,this becomes A,B,C,this, so the pop lands on C, two screens
            // back.
            for (int x = 1; (x < 2); x++) {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[(this.Navigation.NavigationStack.Count - 2)]);
            }
            this.Navigation.PopAsync();
        }
    }
}
