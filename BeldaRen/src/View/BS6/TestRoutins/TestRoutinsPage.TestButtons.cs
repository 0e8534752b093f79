/*
 * Button handlers for the routine-station page, each of which either leaves the page or opens a
 * test page. Every test page receives the page's scheduler, service factory, products and user.
 * The DPF-reset and fan-speed handlers first build a Routine and read its node from the vehicle
 * before opening their page. While they do this, the Working flag is set. Any failure is logged
 * and shown in an alert, and Working is cleared again.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Models;
using BeldaRen.View.BS6.TestRoutins.FuelConsumptionData.LifeOfVehicle;
using BeldaRen.Views;

using Newtonsoft.Json;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using BeldaRen.View.BS6.TestRoutins.CompressionAndJacobBrake;
using BeldaRen.View.BS6.TestRoutins.CylinderBalancing;
using BeldaRen.View.BS6.TestRoutins.FuelConsumptionData_OBDII;
using BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII;

namespace BeldaRen.View.BS6.TestRoutins
{
    /// <summary>
    /// Routine Station 
    /// </summary>
    public partial class TestRoutinsPage
    {
        #region Methods
        /// <summary>
        /// The loop body runs exactly once (counter is 1 only) and removes the page just below this
        /// one, so the pop that follows lands two levels back. For example, stack [A, B, this]
        /// becomes [A, this], then A. The stack must hold at least two pages, or index Count - 2
        /// falls out of range.
        /// </summary>
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            {
                for (int counter = 1; counter < 2; counter++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Exit only pops this page, returning one level.
        /// </summary>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        #endregion

        private void BtnLifeOfVehicleTest_Clicked(object sender, EventArgs e)
        {
            // The pages opened without a Routine receive the scheduler, the products and user, and
            // are left to set up their own requests.
            Navigation.PushAsync(new LifeOfVehiclePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        /// <summary>
        /// Unlike its siblings, this page also receives the page's node field.
        /// </summary>
        private void BtnCompressionJacobBrakeTest_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CompressionAndJacobBrakeTestDetail(activityScheduler, serviceFactory, vdaProduct, physicalProduct, node, user));

        }

        private void BtnCylinderBalancingTest_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CylinderBalancingTest(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        /// <summary>
        /// The steps are: build the routine, read its parameters, read its node, then open the
        /// page, which takes both readings.
        /// </summary>
        private async void BtnDPFResetOBDIITest_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";
                // The routine targets node 1/1/0 and monitors two parameters on that same node;
                // the same two codes are read from the vehicle below.
                Routine routine = new Routine()
                {
                    Code = "R1AGC",
                    Caption = "DPF Value Reset",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>(){
                        {new NodeNameId("1","1","0"), new List<string>()
                        { "P1HTL","P1IOD"} }
                    }
                };

                // The current values of the monitored parameters are read before the page opens
                // and are handed to it as vehicleParameters.
                List<string> vechicleparaList = new List<string>();
                vechicleparaList.Add("P1HTL");
                vechicleparaList.Add("P1IOD");
                var vehicleParameters = await ReadParametersFromVehicle(vechicleparaList);
                string s = JsonConvert.SerializeObject(vehicleParameters);
                // This local node is the one read for the routine's NodeId and hides the class's
                // node field within this method.
                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new DPfValueReset_OBDII.DPfValueReset_OBDIIRoutinePage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user, vehicleParameters));
                // Working is cleared only after the push completes; if any await throws, the catch
                // clears it instead.
                Working = false;
            }
            catch (Exception Ex)
            {
                // Working is cleared before the alert is awaited, so the busy state ends before
                // the message shows.
                Working = false;
                serviceFactory.Log.Error(Ex.ToString());
                // As in the fan test, a failure here is logged and shown to the technician.
                await DisplayAlert("error", Ex.Message, "OK");
            }
        }

        private void BtnFuel_Consumption_Data_OBDII_Test_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FuelConsumptionData_OBDII_TestPage(activityScheduler, serviceFactory, vdaProduct, physicalProduct, user));
        }

        /// <summary>
        /// This follows the DPF handler, but no parameter values are read beforehand; only the node
        /// is fetched.
        /// </summary>
        private async void BtnFan_Speed_OBDII_Test_Clicked(object sender, EventArgs e)
        {
            try
            {
                Working = true;
                WorkingStatusText = "Test  Starting....";
                // This routine monitors five parameters on node 1/1/0.
                Routine routine = new Routine()
                {
                    Code = "R1DU8",
                    Caption = "Simplified Fan Response Time Test",
                    InputValue = null,
                    NodeId = new NodeNameId("1", "1", "0"),
                    ParameterToMonitor = new Dictionary<NodeId, List<string>>(){
                        {new NodeNameId("1","1","0"), new List<string>()
                        { "P1E1L","P1IMO","P1IMP","P1E18","P1AL1"} }
                    }
                };

                var node = await ReadNodeFromVehicle(activityScheduler, routine.NodeId);
                await Navigation.PushAsync(new FanSpeedTestRoutine_OBDII_Page(activityScheduler, serviceFactory, vdaProduct, physicalProduct, routine, node, user));
                Working = false;
            }
            catch (Exception Ex)
            {
                Working = false;
                serviceFactory.Log.Error(Ex.ToString());
                await DisplayAlert("error", Ex.Message, "OK");
            }
        }
    }
}
