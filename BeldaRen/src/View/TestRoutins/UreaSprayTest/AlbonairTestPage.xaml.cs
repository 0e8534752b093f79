/*
 * Presents a menu of urea dosing tests. Each button handler builds a list naming the chosen
 * routine and pushes an AlbonairResultPage, passing it the scheduler, service factory, products,
 * routine, node, user, that list, the six limit strings and a display title. The small and big
 * dosing handlers first check the application-wide "DrainTest" property and navigate only when it
 * is absent or empty. A "StopRoutine" message from the App and the exit button both stop the
 * routine executor when one is set, and the BasePage Working flag and status text are set around
 * each navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbonairTestPage : BasePage
    {
        private BeldaRen.Models.Routine routine;

        private readonly IActivityScheduler activityScheduler;
        private Node node;
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Holds the name of the routine last chosen here; it is read only by the duplicate check
        /// before a name is added to routineList.
        /// </summary>
        private string WhichRoutine = string.Empty;

        IRoutineExecutor routineExecutor;
        /// <summary>
        /// Replaced by a new list in OnAppearing and in every button handler except the urea spray
        /// one, which appends to the current list only when the name is not already present.
        /// </summary>
        public List<string> routineList = new List<string>();

        /// <summary>
        /// The six limit strings start empty and are passed unchanged to every result page; nothing
        /// on this page assigns them.
        /// </summary>
        public string MinSamll = string.Empty;
        public string MaxSamll = string.Empty;
        public string MinLarge = string.Empty;
        public string MaxLarge = string.Empty;
        public string MinBig = string.Empty;
        public string MaxBig = string.Empty;
        public string Precondition = string.Empty;
        public AlbonairTestPage(IActivityScheduler activityScheduler, BeldaRen.Factory.IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, BeldaRen.Models.Routine _routine, Torronix.Apis.Domain.Products.Node _node, User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            routine = _routine;
            this.activityScheduler = activityScheduler;
            node = _node;

            // When the App sends "StopRoutine", the executor is stopped and the busy indicator
            // cleared; the null-conditional call does nothing if no executor is set.
            MessagingCenter.Subscribe<App>(this, "StopRoutine", sender =>
            {
                routineExecutor?.Stop();
                Working = false;
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the list on every appearance means that after returning from a result page
            // the next test starts from an empty list.
            routineList = new List<string>();
        }

        private async void BtnSCRSystenTestWithPriming_Clicked(object sender, EventArgs e)
        {
            routineList = new List<string>();
            WhichRoutine = "SCRSystenTestWithPriming";
            routineList.Add("SCRSystenTestWithPriming");
            // Working is cleared as soon as the push completes, not when the pushed test finishes.
            await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "SCR Systen Test With Priming"));
            Working = false;
        }

        private async void BtnSmallDosingTest_Clicked(object sender, EventArgs e)
        {
            routineList = new List<string>();
            WhichRoutine = "SmallDosingTest";
            // The list was recreated two lines above, so this check always adds the name and the
            // list holds exactly one entry.
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("SmallDosingTest");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            // Navigation is allowed when "DrainTest" is missing or holds an empty value; only a
            // stored non-empty value leads to the alert branch.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("DrainTest") == true)
            {
                if (string.IsNullOrEmpty(Xamarin.Forms.Application.Current.Properties["DrainTest"].ToString()))
                {
                    await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "Small Dosing Test"));                   
                }
                else
                {
                    // This branch shows the alert and pushes no page.
                    await this.DisplayAlert("Alert", "Before starting this test. Kindly run the test number 1", "OK");
                }
            }
            else
            {
                await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "Small Dosing Test"));
            }
            Working = false;
        }

        private async void BtnBigDosingTest_Clicked(object sender, EventArgs e)
        {
            routineList = new List<string>();
            WhichRoutine = "BigDosingTest";
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("BigDosingTest");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            // Uses the same "DrainTest" gate as the small dosing handler, with only the routine
            // name and title changed.
            if(Xamarin.Forms.Application.Current.Properties.ContainsKey("DrainTest")==true)
            {
                if (string.IsNullOrEmpty(Xamarin.Forms.Application.Current.Properties["DrainTest"].ToString()))
                {
                    await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "Big Dosing Test"));
                }
                else
                {
                    await this.DisplayAlert("Alert", "Before starting this test. Kindly run the test number 1", "OK");
                }
            }
            else
            {
                await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "Big Dosing Test"));
            }
            Working = false;
        }

        private async void BtnSCRSystemDrainTest_Clicked(object sender, EventArgs e)
        {
            routineList = new List<string>();
            WhichRoutine = "SCRSystemDrainTest";
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("SCRSystemDrainTest");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            // The drain test is never gated on the "DrainTest" property.
            await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "SCR System Drain Test"));
            Working = false;
        }

        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnExitClicked(object sender, EventArgs e)
        {
            routineExecutor?.Stop();
            // Each pass removes the page directly below this one. For example, with the stack [A,
            // B, C, D, this], the first pass removes D and the second removes C, and the pop then
            // leaves [A, B]. At least two pages must sit below this page for both removals to find
            // a page.
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }

            Navigation.PopAsync();
        }

        private async void BtnUreaSprayTest_Clicked(object sender, EventArgs e)
        {
            WhichRoutine = "UreaSprayTest";
            // Because routineList is not recreated here, pressing this button twice while the page
            // stays visible still keeps a single "UreaSprayTest" entry.
            if (routineList.FirstOrDefault(x => x == WhichRoutine) == null)
            {
                routineList.Add("UreaSprayTest");
            }
            Working = true;
            WorkingStatusText = "Test in progress....";
            await Navigation.PushAsync(new AlbonairResultPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, routineList, MinSamll, MaxSamll, MinLarge, MaxLarge, MinBig, MaxBig, "" , "Urea Spray Test"));
            Working = false;
        }
    }
}
