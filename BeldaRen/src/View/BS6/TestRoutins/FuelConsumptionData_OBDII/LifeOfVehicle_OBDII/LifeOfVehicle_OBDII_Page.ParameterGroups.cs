/*
 * Splits the page's parameters by group name into time, fuel and distance lists, binds each to its
 * list view and stores a height for each group of 56 per row. Three tap handlers expand or
 * collapse each group's grid between that stored height and zero, swapping plus and minus icons.
 * FinalGroupedParameterList must run before a group is expanded, or the grid expands to whatever
 * the height field held before. Other handlers clear list selection, pop pages, and stop parameter
 * monitoring when the hardware back button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.View.BS6;

namespace BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII.LifeOfVehicle_OBDII
{
	public partial class LifeOfVehicle_OBDII_Page : Views.BasePage
    {
        public void FinalGroupedParameterList()
        {
            // GroupBy yields one entry per distinct GroupName. Only the three names tested below
            // are used, and any other group is ignored. For example, three "TimeParameter" items
            // and two "FuelParameter" items give a TimeList of 3 and a FuelList of 2, and
            // DistanceList keeps its earlier value.
            foreach (var item in AllParameterList.GroupBy(u => u.GroupName, (key, grp)
                                        => new
                                        {
                                            GroupID = key,
                                            ParameterList = grp.ToList()
                                        }).ToList())
            {
                if (item.GroupID == "TimeParameter")
                {
                    TimeList = new List<ParameterSelectedModel>();
                    TimeList = item.ParameterList;
                    Time_List.ItemsSource = TimeList;
                    // Each row is counted as 56 units, so four time parameters give 224. The value
                    // is applied only when the group is expanded in G1Icon_Tapped.
                    timeListHeight = TimeList.Count * 56;
                    // The list's own height is set to 0 here, while the expanded height is applied
                    // to G1MainGrid rather than to this list.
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
        private void G1Icon_Tapped(object sender, EventArgs e)
        {
            // The visibility of the plus icon is the only record of this group's state: visible
            // means collapsed, so a tap expands the grid to timeListHeight, and otherwise it
            // collapses it to 0.
            if (G1Add.IsVisible)
            {
                G1Add.IsVisible = false;
                G1MainGrid.HeightRequest = timeListHeight;
                G1Minus.IsVisible = true;
            }
            else
            {
                G1Add.IsVisible = true;
                G1MainGrid.HeightRequest = 0;
                G1Minus.IsVisible = false;
            }
        }

        /// <summary>
        /// Same toggle as G1Icon_Tapped for the fuel group, using fuelListHeight from
        /// FinalGroupedParameterList.
        /// </summary>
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

        /// <summary>
        /// Same toggle for the distance group, using distanceListHeight.
        /// </summary>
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
        public List<ParameterSelectedModel> TimeList
        {
            get { return timeList; }
            set
            {
                timeList = value;
                OnPropertyChanged("TimeList");
            }
        }
        public List<ParameterSelectedModel> FuelList
        {
            get { return fuelList; }
            set
            {
                fuelList = value;
                OnPropertyChanged("FuelList");
            }
        }
        public List<ParameterSelectedModel> DistanceList
        {
            get { return distanceList; }
            set
            {
                distanceList = value;
                OnPropertyChanged("DistanceList");
            }
        }

        

        /// <summary>
        /// The public name differs from its backing field, allTemperatureParameterList.
        /// FinalGroupedParameterList reads this property, so it must be set before grouping.
        /// </summary>
        public List<ParameterSelectedModel> AllParameterList
        {
            get { return allTemperatureParameterList; }
            set
            {
                allTemperatureParameterList = value;
                OnPropertyChanged("AllParameterList");
            }
        }

        private void TimeList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Clearing SelectedItem after each tap stops the row from staying selected, so
                // tapping the same row again raises ItemTapped again.
                Time_List.SelectedItem = null;
            }
            catch (Exception ex)
            {

            }
        }

        private void FuelList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Fuel_List.SelectedItem = null;
            }
            catch (Exception ex)
            {

            }
        }

        private void DistanceList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Distance_List.SelectedItem = null;
            }
            catch (Exception ex)
            {

            }
        }
        private async void BtnBackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The home button goes back two levels, removing the page just below the current one and
        /// then popping the current page.
        /// </summary>
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            // The loop body runs once, for i = 1 only.
            for (int i = 1; i < 2; i++)
            {
                // Count - 2 indexes the page directly beneath the current one, so the stack needs
                // at least two pages here.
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
        /// <summary>
        /// Monitoring is stopped before the page leaves. Returning false on both paths lets the
        /// default back navigation go ahead, even if Stop throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                parameterMonitoring.Stop();
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
