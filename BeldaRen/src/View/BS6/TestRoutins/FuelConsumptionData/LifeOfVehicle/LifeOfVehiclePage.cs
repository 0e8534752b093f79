/*
 * Sorts parameter models into time, fuel and distance sections, binds each section to its list
 * view and keeps a height per section so its header icon can expand or collapse it.
 * FinalGroupedParameterList must run after AllParameterList is set and before the header icons are
 * tapped, because the tap handlers read the heights it stores. Item taps only clear the selection.
 * Back, exit and continue each pop this page, home also removes the page beneath it, and the
 * hardware back button stops parameter monitoring before the default back handling runs.
 */
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.Views;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.LifeOfVehicle
{
    public partial class LifeOfVehiclePage : BasePage
    {
        public List<ParameterSelectedModel> TimeList
        {
            get { return timeList; }
            set { timeList = value; OnPropertyChanged("TimeList"); }
        }
        public List<ParameterSelectedModel> FuelList
        {
            get { return fuelList; }
            set { fuelList = value; OnPropertyChanged("FuelList"); }
        }
        public List<ParameterSelectedModel> DistanceList
        {
            get { return distanceList; }
            set { distanceList = value; OnPropertyChanged("DistanceList"); }
        }
        public List<ParameterSelectedModel> AllParameterList
        {
            get { return allTemperatureParameterList; }
            set { allTemperatureParameterList = value; OnPropertyChanged("AllParameterList"); }
        }
        public void FinalGroupedParameterList()
        {
            // Groups by GroupName, and only the three group names tested below are used, so
            // parameters in any other group are left unbound; a null AllParameterList makes the
            // query throw.
            var OrderbyList = (from grp in AllParameterList
                               group grp by grp.GroupName
                                 into grp
                               select new
                               {
                                   GroupID = grp.Key,
                                   ParameterList = grp.ToList()
                               }).ToList();

            foreach (var item in OrderbyList)
            {
                if (item.GroupID == "TimeParameter")
                {
                    TimeList = new List<ParameterSelectedModel>();
                    TimeList = item.ParameterList;
                    Time_List.ItemsSource = TimeList;
                    // The expanded height is the item count times 56, so four time parameters give
                    // 224; a group that is not present leaves its stored height unchanged.
                    timeListHeight = TimeList.Count * 56;
                    // Each list starts at zero height, so every section shows collapsed until its
                    // header icon is tapped.
                    Time_List.HeightRequest = 0;
                }
                else if (item.GroupID == "FuelParameter")
                {
                    FuelList = new List<ParameterSelectedModel>();
                    FuelList = item.ParameterList;
                    Fuel_List.ItemsSource = FuelList;
                    fuelListHeight = FuelList.Count * 56;
                    Fuel_List.HeightRequest = 0;
                }
                else if (item.GroupID == "DistanceParameter")
                {
                    DistanceList = new List<ParameterSelectedModel>();
                    DistanceList = item.ParameterList;
                    Distance_List.ItemsSource = DistanceList;
                    distanceListHeight = DistanceList.Count * 56;
                    Distance_List.HeightRequest = 0;
                }
                
            }
        }

        /// <summary>
        /// G1Add being visible marks the section as collapsed: a tap expands the grid to the height
        /// stored by FinalGroupedParameterList, and the next tap sets it back to zero, with exactly
        /// one of the Add and Minus icons shown after either branch.
        /// </summary>
        private void G1Icon_Tapped(object sender, EventArgs e)
        {
            if (G1Add.IsVisible)
            {
                G1Add.IsVisible = false;
                G1MainGrid.HeightRequest = timeListHeight;
                G1Minus.IsVisible = true;
            }
            else
            {
                G1Add.IsVisible = true;
                G1MainGrid.HeightRequest=0;
                G1Minus.IsVisible = false;
            }

        }
        private void G2Icon_Tapped(object sender, EventArgs e)
        {
            if (G2Add.IsVisible)
            {
                G2Add.IsVisible = false;
                G2MainGrid.HeightRequest = fuelListHeight;
                G2Minus.IsVisible = true;
            }
            else
            {
                G2Add.IsVisible = true;
                G2MainGrid.HeightRequest = 0;
                G2Minus.IsVisible = false;
            }

        }
        private void G3Icon_Tapped(object sender, EventArgs e)
        {
            if (G3Add.IsVisible)
            {
                G3Add.IsVisible = false;
                G3MainGrid.HeightRequest = distanceListHeight;
                G3Minus.IsVisible = true;
            }
            else
            {
                G3Add.IsVisible = true;
                G3MainGrid.HeightRequest = 0;
                G3Minus.IsVisible = false;
            }

        }
        /// <summary>
        /// Clearing SelectedItem right after a tap keeps the row from staying highlighted and lets
        /// the same row raise ItemTapped again; any exception from the reset is swallowed.
        /// </summary>
        private void TimeList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Time_List.SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }
        private void FuelList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Fuel_List.SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }
        private void DistanceList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Distance_List.SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }

        private async void BtnBackClicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before the pop animation finishes.
            Navigation.PopAsync();
        }
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once, for i = 1, and removes the page directly below this one;
            // the pop that follows then lands two levels down, so a stack of four pages ends on
            // the second. The index is only valid when the stack holds at least two pages.
            for (int i = 1; i < 2; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void BtnContinue_Clicked(object sender, EventArgs e)
        {

            Navigation.PopAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning false in both branches lets the default back navigation pop the page,
                // even when stopping the monitoring throws.
                parameterMonitoring.Stop();
                return false;
            }
            catch 
            {
                return false;
            }
        }
    }
}
