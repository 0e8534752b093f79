using BeldaRen.Controls;
using BeldaRen.Factory;
using BeldaRen.Model.BitSegmentM;
using BeldaRen.Models;
using BeldaRen.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.InjectoreCutOut
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InjectoreCutOutTestStartPage : BasePage
    {
        Routine routine;
        private readonly Product _product;
        private readonly IActivityScheduler activityScheduler;
        private readonly Node node;
        StackLayout mainStack = new StackLayout { Spacing = 15, Orientation = StackOrientation.Vertical };

        public List<string> Parameters { get; set; }
        public List<string> listn { get; set; } = new List<string>();
        List<string> palameter = new List<string>() { "P1E1L" };
        int RoutineTime;
        IRoutineExecutor routineExecutor;
        int ij = 0;

        public InjectoreCutOutTestStartPage(IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, IActivityScheduler activityScheduler, Routine _routine, Node node, User user)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                this.InitializeComponent();
                routine = new Routine();
                routine = _routine;
                this.activityScheduler = activityScheduler;
                this.node = node;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The executor is stopped whenever the page disappears, not only when it is closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Returns the page to its starting state: every start button enabled, every stop button
        /// disabled, all bits cleared and the timer zeroed, then the routine is started again with
        /// the routine's parameter set.
        /// </summary>
        public async void Ex()
        {

            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            btnInjector1Start.IsEnabled = true;
            btnInjector2Start.IsEnabled = true;
            btnInjector3Start.IsEnabled = true;
            btnInjector4Start.IsEnabled = true;
            btnInjector5Start.IsEnabled = true;
            btnInjector6Start.IsEnabled = true;

            btnInjector1Stop.IsEnabled = false;
            btnInjector2Stop.IsEnabled = false;
            btnInjector3Stop.IsEnabled = false;
            btnInjector4Stop.IsEnabled = false;
            btnInjector5Stop.IsEnabled = false;
            btnInjector6Stop.IsEnabled = false;

            BitSegmentModel latesresult = JsonConvert.DeserializeObject<BitSegmentModel>(routine.InputValue.ToJsonObject().ToString());

            Dictionary<string, BitSegment> bitSegments = new Dictionary<string, BitSegment>();

            bitSegments.Add("Injector1", new BitSegment(0));
            bitSegments.Add("Injector2", new BitSegment(0));
            bitSegments.Add("Injector3", new BitSegment(0));
            bitSegments.Add("Injector4", new BitSegment(0));
            bitSegments.Add("Injector5", new BitSegment(0));
            bitSegments.Add("Injector6", new BitSegment(0));

            routine.InputValue = new BitfieldValue(bitSegments);

            ParameterMonitoringOperation parameterMonitoring = new ParameterMonitoringOperation
            {
                MonitoringInterval = 10,
                ParameterCodes = new Dictionary<Node, List<string>>()
            };
            foreach (var item in routine.ParameterToMonitor)
            {
                parameterMonitoring.ParameterCodes.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals(item.Key.Id)), item.Value);
            }

            // Zeroed before the restart, so the new run counts time from zero.
            RoutineTime = 0;
            StartRoutineWithMonitoring(parameterMonitoring);
        }
        public void AddData(int st, int s, int p)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each listed status code shows its own message. Any other code shows nothing.
                // These alerts are not awaited, so repeated reports can stack several alerts.
                if (st == 9)
                {
                    this.DisplayAlert("Alert", "Engine not running", "Ok");
                }
                else if (st == 13)
                {
                    this.DisplayAlert("Alert", "Key off", "Ok");
                }
                else if (st == 21)
                {
                    this.DisplayAlert("Alert", "Test not supported", "Ok");
                }
                else if (st == 8)
                {
                    this.DisplayAlert("Alert", "Vehicle moving", "Ok");
                }
                else if (st == 15)
                {
                    this.DisplayAlert("Alert", "Park brake not applied", "Ok");
                }
                else if (st == 26)
                {
                    this.DisplayAlert("Alert", "Other related test ongoing", "Ok");
                }
                else if (st == 37)
                {
                    this.DisplayAlert("Alert", "Electrical fault on injector 1", "Ok");
                }
                else if (st == 38)
                {
                    this.DisplayAlert("Alert", "Electrical fault on injector 2", "Ok");
                }
            });
        }
        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }

            // Runs twice, and each pass removes the page just below this one. For example, with a
            // stack of A,B,C,D,this, D and then C are removed, and PopAsync leaves A,B. At least
            // three pages must sit below this one, or the index goes below zero and the call
            // throws.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }

            await Navigation.PopAsync();
        }
        async void btnNotOk_Clicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            // Awaited, so the stack is unwound only after the technician acknowledges the message.
            await this.DisplayAlert("Alert", "Take the neccessary action and resolve the faulty component ", "Ok");

            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            await Navigation.PopAsync();

        }
        async void btnBack_Clicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }

            // Only this page is popped, unlike Ok, Not Ok and Exit, which unwind three levels.
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        async void BtnExitClicked(System.Object sender, System.EventArgs e)
        {
            if (routineExecutor != null)
            {
                routineExecutor.Stop();
            }
            // Same unwinding as Ok: two pages below this one are removed, then this page is
            // popped.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            }
            Navigation.PopAsync();
        }
    }
}
