/*
 * Shows the result of a NOx conversion test. The constructor turns each response code in the value
 * model into a labelled line of text, then shows a message for the routine's status byte. The
 * status text is set by an action queued on the main thread, so it appears after the constructor
 * returns. Every exit button removes pages that sit below this one in the navigation stack and
 * then pops this page, so where the user lands depends on how deep the earlier pages built the
 * stack. The hardware back button is consumed, so the page buttons are the only way out.
 */
using BeldaRen.Model.NOxConversionTest;
using BeldaRen.Views;
using Rg.Plugins.Popup.Services;
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.NOxConversionTest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoxConversionTestResultPage : BasePage
    {
        /// <summary>
        /// StatusByte is the routine status code that AddPreCondition turns into a message. The
        /// services, products and user are passed on to BasePage.
        /// </summary>
        public NoxConversionTestResultPage(Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces.IActivityScheduler activityScheduler, Factory.IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user, BeldaRen.Model.NOxConversionTest.ValueModel valueModel, int StatusByte)
           : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            // The empty catch swallows any exception in the constructor body. A failure part way
            // through leaves the later labels at their XAML defaults and also skips the status
            // message.
            try
            {
                // Must run first, because it creates the txt controls that the lines below write
                // to.
                InitializeComponent();

                // With a null model no response line is filled in, but the status message is still
                // set further down.
                if (valueModel != null)
                {
                    // Each response code maps 0 to "Not Relaible", 1 to "Ok", 2 to "Not tested"
                    // and any other value to "Not Applicable", so a Value of 3 or 255 reads "Not
                    // Applicable". The same chain is repeated for all thirteen responses that
                    // follow, six for the inlet sensors, six for the outlet sensors and one for
                    // urea efficiency.
                    var inletLambdaHighResult = valueModel.InletLambdaHighResponse.Value == 0 ? "Not Relaible" : valueModel.InletLambdaHighResponse.Value == 1 ? "Ok" : valueModel.InletLambdaHighResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtInletLambdaHighResponse.Text = $"Inlet Lambda High Response = {inletLambdaHighResult}";

                    var inletLambdaLowResult = valueModel.InletLambdaLowResponse.Value == 0 ? "Not Relaible" : valueModel.InletLambdaLowResponse.Value == 1 ? "Ok" : valueModel.InletLambdaLowResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtInletLambdaLowResponse.Text = $"Inlet Lambda Low Response = {inletLambdaLowResult}";

                    var inletNOxHighResult = valueModel.InletNOxHighResponse.Value == 0 ? "Not Relaible" : valueModel.InletNOxHighResponse.Value == 1 ? "Ok" : valueModel.InletNOxHighResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtInletNOxHighResponse.Text = $"Inlet NOx High Response = {inletNOxHighResult}";

                    var inletNOxLowResult = valueModel.InletNOxLowResponse.Value == 0 ? "Not Relaible" : valueModel.InletNOxLowResponse.Value == 1 ? "Ok" : valueModel.InletNOxLowResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtInletNOxLowResponse.Text = $"Inlet NOx Low Response = {inletNOxLowResult}";

                    var inletNOxRationalityResult = valueModel.InletNOxRationalityResponse.Value == 0 ? "Not Relaible" : valueModel.InletNOxRationalityResponse.Value == 1 ? "Ok" : valueModel.InletNOxRationalityResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtInletNOxRationalityResponse.Text = $"Inlet NOx Rationality Response = {inletNOxRationalityResult}";

                    var inletNOxZeroResult = valueModel.InletNOxZeroResponse.Value == 0 ? "Not Relaible" : valueModel.InletNOxZeroResponse.Value == 1 ? "Ok" : valueModel.InletNOxZeroResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtInletNOxZeroResponse.Text = $"Inlet NOx Zero Response = {inletNOxZeroResult}";

                    var outletLambdaHighResult = valueModel.OutletLambdaHighResponse.Value == 0 ? "Not Relaible" : valueModel.OutletLambdaHighResponse.Value == 1 ? "Ok" : valueModel.OutletLambdaHighResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtOutletLambdaHighResponse.Text = $"Outlet Lambda High Response = {outletLambdaHighResult}";

                    var outletLambdaLowResult = valueModel.OutletLambdaLowResponse.Value == 0 ? "Not Relaible" : valueModel.OutletLambdaLowResponse.Value == 1 ? "Ok" : valueModel.OutletLambdaLowResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtOutletLambdaLowResponse.Text = $"Outlet Lambda Low Response = {outletLambdaLowResult}";

                    var outletNOxHighResult = valueModel.OutletNOxHighResponse.Value == 0 ? "Not Relaible" : valueModel.OutletNOxHighResponse.Value == 1 ? "Ok" : valueModel.OutletNOxHighResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtOutletNOxHighResponse.Text = $"Outlet NOx High Response = {outletNOxHighResult}";

                    var outletNOxLowResult = valueModel.OutletNOxLowResponse.Value == 0 ? "Not Relaible" : valueModel.OutletNOxLowResponse.Value == 1 ? "Ok" : valueModel.OutletNOxLowResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtOutletNOxLowResponse.Text = $"Outlet NOx Low Response = {outletNOxLowResult}";

                    var outletNOxRationalityResult = valueModel.OutletNOxRationalityResponse.Value == 0 ? "Not Relaible" : valueModel.OutletNOxRationalityResponse.Value == 1 ? "Ok" : valueModel.OutletNOxRationalityResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtOutletNOxRationalityResponse.Text = $"Outlet NOx Rationality Response = {outletNOxRationalityResult}";

                    var outletNOxZeroResult = valueModel.OutletNOxZeroResponse.Value == 0 ? "Not Relaible" : valueModel.OutletNOxZeroResponse.Value == 1 ? "Ok" : valueModel.OutletNOxZeroResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtOutletNOxZeroResponse.Text = $"Outlet NOx Zero Response = {outletNOxZeroResult}";

                    var ureaEfficiencyResult = valueModel.UreaEfficiencyResponse.Value == 0 ? "Not Relaible" : valueModel.UreaEfficiencyResponse.Value == 1 ? "Ok" : valueModel.UreaEfficiencyResponse.Value == 2 ? "Not tested" : "Not Applicable";
                    txtUreaEfficiencyResponse.Text = $"Urea Efficiency Response= {ureaEfficiencyResult}";
                }
                // Runs after the labels whether or not a model was supplied, so the status is
                // shown even when the response lines are empty.
                AddPreCondition(StatusByte);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Compares the code against a fixed set of values and writes "Status = n", a line break
        /// and a message for that code. For example, status 37 gives "Status = 37 \nFill up urea",
        /// shown as two lines. Several codes share a message: 1, 50, 51, 52 and 126 all show "Test
        /// Stopped", 45, 48 and 49 ask to restart the test, and 19 and 21 read the same. A code
        /// with no branch, such as 2 or 53, leaves txtStatus unchanged.
        /// </summary>
        public void AddPreCondition(int status)
        {
            // Queues the label update on the UI thread, so the method can be called from other
            // threads. When it is called from the constructor, the text is only set once the
            // queued action runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (status == 0)
                {
                    txtStatus.Text = string.Format("Status = {0} \nTest Completed successfully", status);
                }
                else if (status == 1)
                {
                    txtStatus.Text = string.Format("Status = {0} \nTest Stopped", status);
                }
                else if (status == 8)
                {
                    txtStatus.Text = string.Format("Status = {0} \nVehicle moving", status);
                }
                else if (status == 9)
                {
                    txtStatus.Text = string.Format("Status = {0} \nStart the engine", status);
                }
                else if (status == 10)
                {
                    txtStatus.Text = string.Format("Status = {0} \nStop the engine", status);
                }
                else if (status == 11)
                {
                    txtStatus.Text = string.Format("Status = {0} \nCheck battery condition", status);
                }
                else if (status == 13)
                {
                    txtStatus.Text = string.Format("Status = {0} \nAwait coolant temp increase", status);
                }
                else if (status == 14)
                {
                    txtStatus.Text = string.Format("Status = {0} \nRelease the accelerator pedal", status);
                }
                else if (status == 15)
                {
                    txtStatus.Text = string.Format("Status = {0} \nApply park brake", status);
                }
                else if (status == 16)
                {
                    txtStatus.Text = string.Format("Status = {0} \nCharge battery Check battery condition", status);
                }
                else if (status == 17)
                {
                    txtStatus.Text = string.Format("Status = {0} \nTurn off PTO", status);
                }
                else if (status == 18)
                {
                    txtStatus.Text = string.Format("Status = {0} \nApply neutral Gear Fault search transmission system", status);
                }
                else if (status == 19)
                {
                    txtStatus.Text = string.Format("Status = {0} \nUse other tests to failure search system", status);
                }
                else if (status == 21)
                {
                    txtStatus.Text = string.Format("Status = {0} \nUse other tests to failure search system", status);
                }
                else if (status == 25)
                {
                    txtStatus.Text = string.Format("Status = {0} \nFailure search battery voltage signal", status);
                }
                else if (status == 26)
                {
                    // The two literals are joined before formatting, so the single {0} placeholder
                    // still receives status and the listed routines follow on their own lines.
                    txtStatus.Text = string.Format("Status = {0} \nAwait completion or stop the following related routine control" +
                        " \n a. R1AEL - Eats Cleaning \n b. b. XXXX - Injector cut-out \n c. c. Urea dosing test \n And more", status);
                }
                else if (status == 37)
                {
                    txtStatus.Text = string.Format("Status = {0} \nFill up urea", status);
                }
                else if (status == 38)
                {
                    txtStatus.Text = string.Format("Status = {0} \nFault trace hardware and look for error codes in the ACM and ECM.", status);
                }
                else if (status == 39)
                {
                    txtStatus.Text = string.Format("Status = {0} \nFault trace hardware and look for error codes in the ECM.", status);
                }
                else if (status == 40)
                {
                    txtStatus.Text = string.Format("Status = {0} \nPerform a DPF regeneration", status);
                }
                else if (status == 41)
                {
                    txtStatus.Text = string.Format("Status = {0} \nReplace inlet NOx sensor.", status);
                }
                else if (status == 42)
                {
                    txtStatus.Text = string.Format("Status = {0} \nReplace outlet NOx sensor.", status);
                }
                else if (status == 43)
                {
                    txtStatus.Text = string.Format("Status = {0} \nDo not turn off engine Cool down the SCR by increasing the engine speed, by pressing the accelerator pedal", status);
                }
                else if (status == 44)
                {
                    // As with code 26, the joined literals share one placeholder, and each check
                    // appears on its own line.
                    txtStatus.Text = string.Format("Status = {0} \nCheck for SCR temperature sensor faults. \n Check for AHI DTCs(Diagnostic trouble codes \n Check for EPG DTCs" +
                        " \n Check for EGR DTCs \n Check for VGT DTC \n Check for ITV DTCs", status);
                }
                else if (status == 45)
                {
                    txtStatus.Text = string.Format("Status = {0} \nRestart the test.", status);
                }
                else if (status == 46)
                {
                    txtStatus.Text = string.Format("Status = {0} \nReplace Inlet NOx sensor", status);
                }
                else if (status == 47)
                {
                    txtStatus.Text = string.Format("Status = {0} \nReplace outlet NOx sensor.", status);
                }
                else if (status == 126)
                {
                    // 126 is tested between 47 and 48, but each branch tests a different value, so
                    // the order of the branches does not change which message is chosen.
                    txtStatus.Text = string.Format("Status = {0} \nTest Stopped", status);
                }
                else if (status == 48)
                {
                    txtStatus.Text = string.Format("Status = {0} \nRestart the test", status);
                }
                else if (status == 49)
                {
                    txtStatus.Text = string.Format("Status = {0} \nRestart the test", status);
                }
                else if (status == 50)
                {
                    txtStatus.Text = string.Format("Status = {0} \nTest Stopped", status);
                }
                else if (status == 51)
                {
                    txtStatus.Text = string.Format("Status = {0} \nTest Stopped", status);
                }
                else if (status == 52)
                {
                    txtStatus.Text = string.Format("Status = {0} \nTest Stopped", status);
                }
                // Only ends the lambda. Reaching it without a matching branch keeps the status
                // text that was already there.
                return;
            });
        }
        /// <summary>
        /// OK leaves without an alert and takes the same navigation path as BackClicked.
        /// </summary>
        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                BackFunction(false);
            }
            catch(Exception) { }
        }
        /// <summary>
        /// Not OK first shows an alert and only moves on once the user dismisses it.
        /// </summary>
        async void btnNotOk_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                BackFunction(true);
            }
            catch(Exception) { }
        }


        private void BackClicked(object sender, EventArgs e)
        {
            BackFunction(false);
        }
        /// <summary>
        /// Worked example for a stack [A, B, C, D, E, this]: each of the three removals takes the
        /// page just below this one (E, then D, then C), which leaves [A, B, this], and PopAsync
        /// then shows B. If Count - 2 is no longer a valid index, the exception is swallowed by the
        /// catch and the stack is left partly trimmed.
        /// </summary>
        public async void BackFunction(bool IsNotOk)
        {
            try
            {
                if(IsNotOk)
                {
                    // Awaiting the alert makes the pages stay in place until the user taps OK.
                    await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                }
                for (int i = 1; i < 4; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press has been handled, so the hardware back
        /// button does nothing on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Goes one level further back than BackFunction. Four removals followed by the pop turn
        /// [A, B, C, D, E, F, this] into [A, B], so B is shown. There is no try block here, unlike
        /// BackFunction.
        /// </summary>
        private async void BtnHomeClicked(object sender, EventArgs e)
        {
            for (int i = 1; i < 5; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            // The pop is not awaited, so the handler returns while the transition is still
            // running.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Uses the same three removals and pop as BackFunction but without the alert or the try
        /// block, so Exit and OK land on the same page.
        /// </summary>
        private async void BtnExitClicked(object sender, EventArgs e)
        {
            for (int i = 1; i < 4; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();
        }
    }
}
