/*
 * Shows a page of dosing test buttons; each one pushes a ResultPage for one routine, passing the
 * scheduler, products, routine, node, user and a list of routine keys. The key list is replaced
 * with an empty one each time the page appears, and button handlers fill it before navigating. So
 * ResultPage receives the keys chosen since the page last appeared. A "StopRoutine" message from
 * App and the exit button both stop the routine executor if one is set. A helper reads product
 * nodes on a background thread and returns the one whose id matches.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Xamarin.Forms.Xaml;
using System.Linq;
using SkiaSharp;
using Microcharts;
using SkiaSharp.Views.Forms;
using BeldaRen.Models;
using Torronix.Apis.Logging;
using BeldaRen.Services;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.Controls;
using System.Drawing;
using Color = Xamarin.Forms.Color;
using Point = Xamarin.Forms.Point;
using BeldaRen.Factory;
using BeldaRen.Views;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DosingTestPage : BasePage
    {
        Models.Routine routine;
        private readonly IActivityScheduler activityScheduler;
        private Node node;
        IRoutineExecutor routineExecutor;
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Holds the key of the last button pressed; each handler writes it before checking the
        /// list for that key.
        /// </summary>
        private string WhichRoutine = string.Empty;
        /// <summary>
        /// Each ResultPage gets this list object; OnAppearing assigns a new empty list instead of
        /// clearing this one, so a ResultPage keeps the entries it was given.
        /// </summary>
        public List<string> routineList = new List<string>();
        /// <summary>
        /// These limit strings are forwarded unchanged to every ResultPage constructor.
        /// </summary>
        public string MinSamll=string.Empty;
        public string MaxSamll = string.Empty;
        public string MinLarge = string.Empty;
        public string MaxLarge = string.Empty;
        public string MinBig = string.Empty;
        public string MaxBig = string.Empty;
        public string Precondition = string.Empty;

        public DosingTestPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, Models.Routine _routine,Node _node, User user) :  base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.routine = _routine;
            this.activityScheduler = activityScheduler;
            this.node = _node;
            // Registers for the app-wide stop message, so a running routine is halted and the busy
            // state dropped when the request comes from elsewhere in the app.
            MessagingCenter.Subscribe<App>(this, "StopRoutine", (sender) =>
            {
                {
                    if (routineExecutor != null)
                    {

                        routineExecutor?.Stop();
                    }
                    Working = false;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on first show and on every return from a pushed ResultPage, so the key list
            // starts empty each time.
            routineList = new List<string>();
        }

        private async void BtnSmallDosingTest_Clicked(object sender, EventArgs e)
        {
            WhichRoutine = "Small";
            // Adds the key only once; a second press before the page reappears reuses the existing
            // entry.
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("Small");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            // PushAsync completes once the new page is shown, not when it closes, so Working is
            // reset right after navigation.
            await Navigation.PushAsync(new ResultPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, routine,node, User, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "", "Spray Test"));
            Working = false;
        }

        private async void BtnLargeDosingTest_Clicked(object sender, EventArgs e)
        {
            WhichRoutine = "Large";
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("Large");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            await Navigation.PushAsync(new ResultPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, routine,node, User, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "", "Small Dosing Test"));
            Working = false;
        }

        private async void BtnExitInducementModeTest_Clicked(object sender, EventArgs e)
        {
            WhichRoutine = "Big";
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("Big");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            await Navigation.PushAsync(new ResultPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, routine, node,User, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "", "Exit Inducement Mode Test"));
            Working = false;
        }

        void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            // Runs twice (i = 1, 2), each time removing the page just below this one; with the
            // stack [A, B, C, this] it removes C, then B, leaving [A, this], and the pop then
            // returns to A.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        private async void BtnSCRPressureBuildUp_Clicked(object sender, EventArgs e)
        {
            WhichRoutine = "SCR";
            // Appends on every press with no membership check, so two presses before the page
            // reappears give ["SCR", "SCR"].
            routineList.Add("SCR");
            await Navigation.PushAsync(new ResultPage(activityScheduler, ServiceFactory, vdaProduct, physicalProduct, routine, node, User, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "", "SCR Pressure BuildUp Test"));
            Working = false;
        }

        /// <summary>
        /// Wraps a callback-based node read in a task by blocking a thread-pool thread until the
        /// reader's observable ends.
        /// </summary>
        private Task<Node> ReadNodeFromVehicle(IActivityScheduler activityScheduler, NodeId nodeId)
        {
            return Task.Run(() =>
            {
                // Passes an empty node id list and all read-only properties to the reader; the
                // code then searches whatever nodes it emits.
                var nodeReader = new Torronix.Apis.ProductCommunication.Scheduler.Nodes.NodeReader(activityScheduler, ServiceFactory.Log, new List<NodeId>(),
                    Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties.AllReadOnly);

                List<Node> nodes = new List<Node>();
                Exception exception = null;
                AutoResetEvent autoReset = new AutoResetEvent(false);

                // Appends each emitted batch as it arrives; the error callback and the completion
                // callback each release the wait below, and the error path stores the exception
                // first.
                nodeReader.Observable.Subscribe(x => nodes.AddRange(x),
                         ex =>
                         {
                             exception = ex;
                             autoReset.Set();
                         },
                         () => autoReset.Set());

                // Starts the read without awaiting it; the blocking wait on the event holds this
                // pool thread until the reader finishes.
                nodeReader.ExecuteAsync();

                // wait until routine finish
                autoReset.WaitOne();
                autoReset.Dispose();

                // failed
                if (exception != null)
                {
                    // Rethrowing inside Task.Run faults the returned task, so callers awaiting it
                    // see this exception.
                    throw exception;
                }

                // Compares ids by their string forms: for nodeId.Id 5 and emitted ids 3 and 5, the
                // second node is returned. If none match, the exception below faults the task.
                Node readNode = nodes.FirstOrDefault(node => node.NodeId.Id.ToString() == nodeId.Id.ToString());
                if (readNode == null)
                {
                    throw new Exception("Node " + nodeId.Id + " not found in the product.");
                }
                return readNode;
            }
            );
        }
    }
}
