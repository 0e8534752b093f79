/*
 * Shows the outcome of a fan speed test: a pass/fail summary and measured values next to their
 * limits from a Value model, plus a status message built from a routine status code. The
 * constructor fills the labels and then queues the status text on the main thread. AddPreCondition
 * turns each status code into a title and an advice line. The Ok, Not Ok, Home and Exit handlers
 * leave the page by first removing several pages below it from the navigation stack and then
 * popping, so the user skips back over the test flow in one step.
 */
using System;
using BeldaRen.Factory;
using BeldaRen.Model.FanSpeedTest_OBDII;
using BeldaRen.Views;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torronix.Apis.Domain.Products;
using System.Threading.Tasks;
using System.Linq;

namespace BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FanSpeed_OBDI_TestResultPage : BasePage
    {
        /// <summary>
        /// valueModel may be null; then only the status text from StatusByte is filled and the
        /// result and value labels keep their XAML defaults.
        /// </summary>
        public FanSpeed_OBDI_TestResultPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, User user,Value valueModel,int StatusByte)
        : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
			// Any exception, such as a null TestResult, stops filling at that point and is
			// reported in an alert, leaving later labels at their defaults.
			try
			{
				// Must run before any label is touched, because the txt* fields are created by the
				// XAML loader.
				InitializeComponent();
				if (valueModel != null)
				{
					
					string S_Engagement_Time_Result_Test;
					// Each of the three result codes is read the same way: 0, 1 and 2 get their
					// own texts, and any other value, such as 3 or a negative, falls to "Not
					// Applicable".
					if (valueModel.TestResult.Value.EngagementTimeResultTest.Value == 0)
					{
						S_Engagement_Time_Result_Test = "Not Relaible";
					}
					else if (valueModel.TestResult.Value.EngagementTimeResultTest.Value == 1)
					{
						S_Engagement_Time_Result_Test = "Ok";
					}
					else if (valueModel.TestResult.Value.EngagementTimeResultTest.Value == 2)
					{
						S_Engagement_Time_Result_Test = "Not tested";
					}
					else 
					{

						S_Engagement_Time_Result_Test = "Not Applicable";
					}
					txtEngagementTimeResponse.Text ="Engagement Time = "+ S_Engagement_Time_Result_Test;

					string S_Disengagement_Time_Result_Test;
					if (valueModel.TestResult.Value.DisengagementTimeResultTest.Value == 0)

					{
						S_Disengagement_Time_Result_Test = "Not Relaible";
					}
					else if (valueModel.TestResult.Value.DisengagementTimeResultTest.Value == 1)
					{
						S_Disengagement_Time_Result_Test = "Ok";
					}
					else if (valueModel.TestResult.Value.DisengagementTimeResultTest.Value == 2)
					{
						S_Disengagement_Time_Result_Test = "Not tested";

					}
					else 

					{
						S_Disengagement_Time_Result_Test = "Not Applicable";
					}
					txtDisengagementTimeResponse.Text ="Disengagement Time = "+ S_Disengagement_Time_Result_Test;
					string Slip_Result_Test;
					if (valueModel.TestResult.Value.SlipResultTest.Value == 0)

					{
						Slip_Result_Test = "Not Relaible";

					}
					else if (valueModel.TestResult.Value.SlipResultTest.Value == 1)
					{
						Slip_Result_Test = "Ok";
					}
					else if (valueModel.TestResult.Value.SlipResultTest.Value == 2)
					{
						Slip_Result_Test = "Not tested";

					}
					else 

					{
						Slip_Result_Test = "Not Applicable";
					}
					txtSlipResponse.Text= "Fan Clutch Slip  = " + Slip_Result_Test;

					 
					// The lower bound is always shown as a literal zero followed by the
					// measurement's unit; only the actual and maximum values come from the model.
					txtFCS_MinValue.Text = "0" + valueModel.SlipTest.Unit;
					// Value and Unit are joined by string concatenation with no separator, so a
					// value of 12 with unit "%" shows as "12%".
					txtFCS_ActualValue.Text = valueModel.SlipTest.Value + valueModel.SlipTest.Unit;
					txtFCS_MaxValue.Text = valueModel.MaximumAllowedSlipTest.Value + valueModel.MaximumAllowedSlipTest.Unit;

					txtET_MinValue.Text = "0" + valueModel.EngagementTimeTest.Unit;
					txtET_ActualValue.Text = valueModel.EngagementTimeTest.Value + valueModel.EngagementTimeTest.Unit;
					txtET_MaxValue.Text = valueModel.MaxAllowedEngagementTimeTest.Value + valueModel.MaxAllowedEngagementTimeTest.Unit;

					txtDT_MinValue.Text = "0" + valueModel.DisengagementTimeTest.Unit;
					txtDT_ActualValue.Text = valueModel.DisengagementTimeTest.Value + valueModel.DisengagementTimeTest.Unit;
					txtDT_MaxValue.Text = valueModel.MaxAllowedDisengagementTimeTest.Value + valueModel.MaxAllowedDisengagementTimeTest.Unit;
				}

				// Queued on the UI thread, so the status label is set after the constructor
				// returns; an exception thrown inside this callback is outside the surrounding
				// try.
				Device.BeginInvokeOnMainThread(async () =>
				{
					string[] str = await AddPreCondition(StatusByte);
					txtStatus.Text = (str[0] + "\n" + str[1]);
				});
			}
			catch (Exception ex)
			{
				// Shows the exception text to the user; labels already set before the failure stay
				// filled.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await DisplayAlert("Alert", "Unable to read the test result. " + ex.Message, "OK");
				});
			}
		}
		/// <summary>
		/// Maps a status code to a two-entry array: index 0 is the headline, index 1 the detail or
		/// advice. Because the method contains no await, the returned task is already complete when
		/// the caller awaits it.
		/// </summary>
		public async Task<string[]> AddPreCondition(int st)
		{
			// Both entries start as null, and codes that match no branch, such as 2, 20 or 53,
			// return them unchanged; the caller's concatenation then treats the nulls as empty, so
			// the status label shows only a line break.
			string[] str = new string[2];

			if (st == 0)
			{

				str[0] = "Success";
				str[1] = "Test Completed successfully";

			}
			else if (st == 1)
			{
				str[0] = "Failed";
				str[1] = "Test Stopped";
			}
			else if (st == 8)
			{
				str[0] = "Failed, Vehicle moving";
				// Most failure branches prefix the advice with the code in upper-case hex, so 8
				// gives "0x8" and 11 gives "0xB".
				str[1] = "0x" + st.ToString("X") + "\nStop the vehicle";
			}
			else if (st == 9)
			{
				str[0] = "Failed, Engine not running";
				str[1] = "0x" + st.ToString("X") + "\nStart the engine";
			}
			else if (st == 10)
			{
				str[0] = "Failed";
				str[1] = "Stop the engine";

			}
			else if (st == 11)
			{
				str[0] = "Failed, Engine speed too low";
				str[1] = "0x" + st.ToString("X") + "\n1.Check battery condition\n2.Perform a failure search for idling problems";

			}
			else if (st == 12)
			{
				str[0] = "Failed, Engine speed too high";
				str[1] = "0x" + st.ToString("X") + "\n1.If possible, decrease engine idle speed with cruise controller\n2.Contact Torronix concerning a faulty software";

			}
			else if (st == 13)
			{
				str[0] = "Failed, Engine not warm enough";
				str[1] = "0x" + st.ToString("X") + "\nAwait coolant temperature increase";

			}
			else if (st == 14)
			{
				str[0] = "Failed, Accelerator Pedal Demand Applied";
				str[1] = "0x" + st.ToString("X") + "\nRelease accelerator pedal";

			}
			else if (st == 15)
			{
				str[0] = "Failed, Park brake not applied";
				str[1] = "0x" + st.ToString("X") + "\nApply park brake";

			}
			else if (st == 16)
			{
				str[0] = "Failed, Battery voltage below threshold";
				str[1] = "0x" + st.ToString("X") + "\n1.Charge battery\n2.Check battery condition";
			}
			else if (st == 17)
			{
				str[0] = "Failed, PTO or Air Tank Management active";
				str[1] = "0x" + st.ToString("X") + "\n1.Turn off PTO\n2.Await completion of air tank refilling";
			}
			else if (st == 18)
			{
				str[0] = "Failed, Transmission not in neutral position";
				str[1] = "0x" + st.ToString("X") + "\n1.Apply neutral gear\n2.Fault search transmission system";

			}
			else if (st == 19)
			{
				str[0] = "Failed, Key Off";
				str[1] = "0x" + st.ToString("X") + "\nTurn the key to ON position";

			}
			else if (st == 21)
			{
				str[0] = "Failed, Test not supported";
				str[1] = "0x" + st.ToString("X") + "\nSelect another option";

			}
			else if (st == 24)
			{
				str[0] = "Failed, Battery voltage above threshold";
				str[1] = "0x" + st.ToString("X") + "\nCheck battery";
			}
			else if (st == 25)
			{
				str[0] = "Failed, Battery voltage signal quality not reliable";
				str[1] = "0x" + st.ToString("X") + "\nFailure search battery voltage signal";

			}
			else if (st == 26)
			{
				str[0] = "Failed, Other related test ongoing";
				str[1] = "0x" + st.ToString("X") + "\n1.Await completion or stop related ongoing asynchronous routine control\nXXXX - Injector Cut Out\n2.Stop requesting output of related component due to active I/O-control or synchronous routine control request.";

			}
			else if (st == 37)
			{
				str[0] = "Failed, Active fan actuator fault codes";
				str[1] = "0x" + st.ToString("X") + "\nFault trace hardware and look for error codes in the ECM";

			}
			else if (st == 38)
			{
				str[0] = "Failed, Active fan speed sensor fault codes";
				str[1] = "0x" + st.ToString("X") + "\nFault trace hardware and look for error codes in the ECM";

			}
			else if (st == 39)
			{
				str[0] = "Failed, Engine too warm";
				str[1] = "0x" + st.ToString("X") + "\nAwait coolant temperature decrease";

			}
			else if (st == 40)
			{
				str[0] = "Failed, Fan speed too high";
				str[1] = "0x" + st.ToString("X") + "\n1.Set low default idle speed\n2.If possible turn off other engine speed demanders";

			}
			else if (st == 41)
			{
				str[0] = "Failed, Engine speed diverge from target speed";
				str[1] = "0x" + st.ToString("X") + "\n1.Set low default idle speed\n2.If possible turn off other engine speed demanders";

			}
			else if (st == 42)
			{
				str[0] = "Failed, Initial fan speed too high (Check electrical circuit)";
				str[1] = "0x" + st.ToString("X") + "\nMake sure engine is warm and restart test\nIf possible turn off other engine speed demanders";

			}
			else if (st == 43)
			{
				str[0] = "Failed, Too low ambient temperature";
				str[1] = "0x" + st.ToString("X") + "\nStart test where warmer conditions or await warmer conditions";

			}
			else if (st == 44)
			{
				str[0] = "Failed";
				str[1] = "0x" + st.ToString("X") + "\nCheck for SCR temperature sensor faults. \n Check for AHI DTCs(Diagnostic trouble codes \n Check for EPG DTCs \n Check for EGR DTCs \n Check for VGT DTC \n Check for ITV DTCs";

			}
			else if (st == 45)
			{
				str[0] = "Failed";
				str[1] = "0x" + st.ToString("X") + " Restart the test.";

			}
			else if (st == 46)
			{
				str[0] = "Failed";
				str[1] = "0x" + st.ToString("X") + " Replace Inlet NOx sensor";

			}
			else if (st == 47)
			{
				str[0] = "Failed";
				str[1] = "0x" + st.ToString("X") + " Replace outlet NOx sensor.";

			}
			else if (st == 126)
			{
				// This branch sits between 47 and 48 rather than in numeric order; since every
				// test is an exact equality, the order of the branches does not change the result.
				str[0] = "Failed, Test was completed OK but errors were detected";
				str[1] = "0x" + st.ToString("X") + "\nThe fan is faulty and shall be replaced";

			}
			else if (st == 48)
			{
				// Codes 10 and 48 to 52 give advice without the hex code prefix.
				str[0] = "Failed";
				str[1] = "Restart the test";

			}
			else if (st == 49)
			{
				str[0] = "Failed";
				str[1] = "Restart the test";

			}
			else if (st == 50)
			{
				str[0] = "Failed";
				str[1] = "Test Stopped";

			}
			
			
			else if (st == 51)
			{
				str[0] = "Failed";
				str[1] = "Test Stopped";

			}
			
			
			else if (st == 52)
			{
				str[0] = "Failed";
				str[1] = "Test Stopped";

			}
			
			
			
			
			
			else if (st < 0)
			{
				// Negative codes are formatted as their 32-bit two's complement by ToString("X"),
				// so -1 appears as "0xFFFFFFFF".
				str[0] = "Failed";
				str[1] = "0x" + st.ToString("X") + "\nPlease fulfill the Preconditions";

			}
			return str;
		}

		/// <summary>
		/// Ok and Back leave without a prompt; only Not Ok shows an alert first.
		/// </summary>
		async void btnOk_Clicked(object sender, EventArgs e)
        {
			BackFunction(false);
		}
        async void btnNotOk_Clicked(object sender, EventArgs e)
        {
			BackFunction(true);
		}

        void BackClicked(object sender, EventArgs e)
        {
			BackFunction(false);
		}

		/// <summary>
		/// Shared exit path for the Ok, Not Ok and Back handlers; IsNotOk only decides whether the
		/// user must dismiss an alert before the stack is changed.
		/// </summary>
		public async Task BackFunction(bool IsNotOk)
		{
			try
			{
				if (IsNotOk)
				{
					await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
				}
				// Each pass removes the page directly below the current one, four in total, and
				// the pop then lands on the page that was five levels down. For a stack [A, B, C,
				// D, E, F, Current] it removes F, E, D and C in turn, and the pop shows B. The
				// stack needs at least six pages, or the index becomes negative and the exception
				// is caught below.
				for (int i = 1; i < 5; i++)
				{
					Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

				}

				await Navigation.PopAsync();
			}
			catch (Exception ex)
			{
			}


		}
		/// <summary>
		/// Returning true stops the hardware back button from popping this page, so leaving always
		/// goes through the handlers that trim the stack.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}
		/// <summary>
		/// Uses the same trimming as BackFunction and ends on the page five levels down, but
		/// without a surrounding try.
		/// </summary>
		async void BtnHomeClicked(object sender, EventArgs e)
		{
			for (int i = 1; i < 5; i++)
			{
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			}

			Navigation.PopAsync();
		}
		async void BtnExitClicked(object sender, EventArgs e)
		{
			// Removes only three pages, so after the pop the user lands on the page four levels
			// down; the stack needs at least five entries.
			for (int i = 1; i < 4; i++)
			{
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

			}

			 Navigation.PopAsync();
		}
	}
}
