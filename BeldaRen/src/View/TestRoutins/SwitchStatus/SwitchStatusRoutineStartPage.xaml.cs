/*
 * Runs a switch-status check. Pressing Start builds a map from two product nodes to the parameter
 * codes to read from them, builds one display model per code, and starts a ParameterMonitoring on
 * a background thread. Each response is passed to the UI thread, where each monitored value is
 * matched to its display models by ParametersID and turned into a label text plus a black or blue
 * indicator. The same button then reads "Stop" and halts monitoring, and an error resets it to
 * "Start". The OK, Not OK, Back and Exit handlers close this page together with the two pages
 * beneath it; StartRoutine relies on BtnStart_Clicked having built Para and SelectedParameterList
 * first.
 */
using BeldaRen.Factory;
using BeldaRen.Models;
using BeldaRen.View.BS6.LiveParameter;
using BeldaRen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.TestRoutins.SwitchStatus
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchStatusRoutineStartPage : BasePage
    {
        /// <summary>
        /// Scheduler handed to every ParameterMonitoring created in StartRoutine; the constructor
        /// stores it and uses no other argument itself beyond passing four to BasePage.
        /// </summary>
        IActivityScheduler activityScheduler;
        public SwitchStatusRoutineStartPage(IActivityScheduler activityScheduler, IServiceFactory serviceFactory,
           Torronix.Apis.Domain.Products.Product vdaProduct, Torronix.Apis.Domain.Products.Product physicalProduct, Routine _routine, Torronix.Apis.Domain.Products.Node node, Torronix.Apis.Security.Users.User user) : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            InitializeComponent();
            this.activityScheduler = activityScheduler;
        }
        /// <summary>
        /// Created anew on each start inside StartRoutine's background task, so it is null until
        /// the first start; the exit handlers therefore call Stop through ?. while the Stop branch
        /// of BtnStart_Clicked, reached only once the caption reads "Stop", calls it directly.
        /// </summary>
        ParameterMonitoring parameterMonitoring;
        List<ParameterSelectedModel> selectedParameterList;
        /// <summary>
        /// One model per monitored code, rebuilt on each start; the response handler looks models
        /// up here by ParametersID to pick which labels to update, and the setter raises a change
        /// notification only when the whole list is replaced.
        /// </summary>
        public List<ParameterSelectedModel> SelectedParameterList
        {
            get { return selectedParameterList; }
            set { selectedParameterList = value; OnPropertyChanged("SelectedParameterList"); }
        }
        /// <summary>
        /// Collects one "code - value" line per monitored value from every response; StartRoutine
        /// replaces it on each start, and entries are appended on the UI thread.
        /// </summary>
        public List<string> Parameters { get; set; }
        /// <summary>
        /// Toggles on the button caption: "Start" builds the request map and display models and
        /// starts monitoring, and any other caption stops it. Any exception from either branch
        /// clears Working, is logged and is shown in an alert.
        /// </summary>
        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (btnStart.Text == "Start")
                {
                    // Para is replaced rather than cleared so that a second start does not hit
                    // Dictionary.Add's duplicate-key exception for the same nodes.
                    Para = new Dictionary<Node, List<string>>();
                    // Working and WorkingStatusText are BasePage members; Working is cleared again
                    // by the first response, by an error, or by the catch below.
                    Working = true;
                    WorkingStatusText = "Proccessing...";
                    // Replacing the list resets it per run, so models from an earlier start do not
                    // pile up; with the lists below it ends with 8 models, 2 EMS then 6 IECU.
                    SelectedParameterList = new List<ParameterSelectedModel>();
                    List<string> quickTestIECU = new List<string>()
                        {
                        "P1JHX","P1IF9","P1IGG","P1IGK","P1ONI","P1QT2"
                        };
                    List<string> quickTestEMS = new List<string>()
                        {
                        "P1E1W","P1E1W_IsOBD"
                        };

                    // This, not quickTestEMS, is the code list requested from the EMS node, so the
                    // "_IsOBD" entry never reaches the device and serves only to create a second
                    // display model.
                    List<string> emsRequestCodes = new List<string>()
                        {
                        "P1E1W","P1E1W"
                        };
                    // Both branches add a model with ParametersID "P1E1W", differing only in
                    // IsOBD: the "P1E1W_IsOBD" entry yields IsOBD false and the "P1E1W" entry
                    // yields IsOBD true, and the response handler uses that flag to choose between
                    // the P1E1W and P1E1W_OBDII labels.
                    foreach (var item in quickTestEMS)
                    {
                        if (item == "P1E1W_IsOBD")
                        {
                            SelectedParameterList.Add(new ParameterSelectedModel
                            {
                                Description = "No desc.",
                                ECUType = "EMS",
                                KeyName = "",
                                NodeType = null,
                                ParametersID = "P1E1W",
                                Selected = false,
                                Unit = "",
                                Values = "",
                                IsOBD = false
                            });
                        }
                        else if (item == "P1E1W")
                        {
                            SelectedParameterList.Add(new ParameterSelectedModel
                            {
                                Description = "No desc.",
                                ECUType = "EMS",
                                KeyName = "",
                                NodeType = null,
                                ParametersID = "P1E1W",
                                Selected = false,
                                Unit = "",
                                Values = "",
                                IsOBD = true
                            });
                        }
                    }

                    // physicalProduct is the inherited BasePage member. First throws
                    // InvalidOperationException when no node has this id, which ends the start in
                    // the catch below with an alert and the caption still "Start".
                    Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(1.1.0)")), emsRequestCodes);

                    foreach (var item in quickTestIECU)
                    {
                        SelectedParameterList.Add(new ParameterSelectedModel
                        {
                            Description = "No desc.",
                            ECUType = "IECU",
                            KeyName = "",
                            NodeType = null,
                            ParametersID = item,
                            Selected = false,
                            Unit = "",
                            Values = "",
                            IsOBD = false
                        });
                    }
                    // The IECU node is requested with exactly the six codes that also became
                    // display models.
                    Para.Add(physicalProduct.Nodes.First(n => n.NodeId.Id.Equals("(6.2.0)")), quickTestIECU);

                    // This call is awaited, so the caption switches to "Stop" only after the
                    // background task has created and started parameterMonitoring.
                    await StartRoutine();
                    btnStart.Text = "Stop";
                    btnNotOk.IsEnabled = false;
                    btnOk.IsEnabled = false;
                }
                else
                {
                    // Monitoring is stopped before the caption flips back, so if Stop throws, the
                    // catch runs and the button still reads "Stop".
                    parameterMonitoring.Stop();
                    btnStart.Text = "Start";
                    // OK and Not OK stay disabled while monitoring runs and are enabled only after
                    // a stop or an error.
                    btnNotOk.IsEnabled = true;
                    btnOk.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Working = false;
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Routine stop error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Creates, subscribes and starts the monitoring on a thread-pool thread; the returned task
        /// finishes when Start returns, while responses keep arriving later through the
        /// subscription.
        /// </summary>
        private Task StartRoutine()
        {
            return Task.Run(() =>
              {
                  Parameters = new List<string>();
                  // The operation receives Para, so the nodes and codes requested are exactly
                  // those built in BtnStart_Clicked; this must therefore run after that map is
                  // filled.
                  parameterMonitoring = new ParameterMonitoring(activityScheduler, "XW000002",
           ServiceFactory.Log, new ParameterMonitoringOperation(Para, 5));
                  var signal = new ManualResetEvent(false);
                  var listOfResponses = new List<IResponse>();
                  Exception error = null;
                  bool isCompleted = false;
                  // Subscribing before Start attaches the handlers before monitoring begins
                  // producing responses.
                  parameterMonitoring.Observable.Subscribe(
                      (response) =>
                      {
                          // Cleared on every response, including ones that are not
                          // ParameterMonitoringResponse.
                          Working = false;
                          try
                          {
                              var parameterResponse = response as ParameterMonitoringResponse;
                              if (parameterResponse != null)
                              {
                                  // Labels and indicators are touched only inside this UI-thread
                                  // callback, since the subscription runs off the main thread.
                                  Device.BeginInvokeOnMainThread(() =>
                                  {
                                      Parameters.AddRange(
                                       parameterResponse.MonitoringValues.Select(x => $"{x.Key.ParameterCode} - {LiveParameterItem.ValueToString(x.Value.Value, "", "")}")
                                       );

                                      // Take caps the pass at SelectedParameterList.Count values,
                                      // 8 with the lists built at start, and Reverse applies the
                                      // last of those first, so when two values carry the same
                                      // code the earlier one is written last and stays shown.
                                      foreach (var item in parameterResponse.MonitoringValues.Take(SelectedParameterList.Count).Reverse())
                                      {
                                          var seItem = item;
                                          // For "P1E1W" this yields both EMS models, so one
                                          // monitored value updates both the P1E1W and the
                                          // P1E1W_OBDII labels; every other code yields a single
                                          // model.
                                          var group = SelectedParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);

                                          if (group != null)
                                          {
                                              foreach (var i in group)
                                              {
                                                  // Each branch maps the formatted value to a caption
                                                  // and shows exactly one of a black and a blue
                                                  // indicator; a value matching none of a branch's
                                                  // cases leaves its labels as they were. For example,
                                                  // P1JHX "1" changes nothing, while "2" shows "ON" in
                                                  // blue.
                                                  if (i.ParametersID == "P1JHX")
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      if (value == "0")
                                                      {
                                                          P1JHX_Value.Text = "OFF";
                                                          P1JHX_Black.IsVisible = true;
                                                          P1JHX_Blue.IsVisible = false;

                                                      }
                                                      else if (value == "2")
                                                      {
                                                          P1JHX_Value.Text = "ON";
                                                          P1JHX_Black.IsVisible = false;
                                                          P1JHX_Blue.IsVisible = true;
                                                      }

                                                  }
                                                  else if (i.ParametersID == "P1IF9")
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      if (value == "0")
                                                      {
                                                          P1IF9_Value.Text = "Released";
                                                          P1IF9_Black.IsVisible = true;
                                                          P1IF9_Blue.IsVisible = false;

                                                      }
                                                      else if (value == "1")
                                                      {
                                                          P1IF9_Value.Text = "Pressed";
                                                          P1IF9_Black.IsVisible = false;
                                                          P1IF9_Blue.IsVisible = true;
                                                      }
                                                  }
                                                  else if (i.ParametersID == "P1IGK")
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      if (value == "0")
                                                      {
                                                          P1IGK_Value.Text = "Released";
                                                          P1IGK_Black.IsVisible = true;
                                                          P1IGK_Blue.IsVisible = false;

                                                      }
                                                      else if (value == "1")
                                                      {
                                                          P1IGK_Value.Text = "Pressed";
                                                          P1IGK_Black.IsVisible = false;
                                                          P1IGK_Blue.IsVisible = true;
                                                      }
                                                  }
                                                  else if (i.ParametersID == "P1E1W" && i.IsOBD == false)
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      // The EMS value is compared as formatted text, so
                                                      // only the exact string "0.00" counts as zero and
                                                      // any other text, e.g. "0.0" or "12.50", is shown
                                                      // with the blue indicator.
                                                      if (value == "0.00")
                                                      {
                                                          P1E1W_Value.Text = value;
                                                          P1E1W_Black.IsVisible = true;
                                                          P1E1W_Blue.IsVisible = false;

                                                      }
                                                      else
                                                      {
                                                          P1E1W_Value.Text = value;
                                                          P1E1W_Black.IsVisible = false;
                                                          P1E1W_Blue.IsVisible = true;
                                                      }
                                                  }
                                                  else if (i.ParametersID == "P1E1W" && i.IsOBD == true)
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      if (value == "0.00")
                                                      {
                                                          P1E1W_OBDII_Value.Text = value;
                                                          P1E1W_OBDII_Black.IsVisible = true;
                                                          P1E1W_OBDII_Blue.IsVisible = false;

                                                      }
                                                      else
                                                      {
                                                          P1E1W_OBDII_Value.Text = value;
                                                          P1E1W_OBDII_Black.IsVisible = false;
                                                          P1E1W_OBDII_Blue.IsVisible = true;
                                                      }
                                                  }
                                                  else if (i.ParametersID == "P1IGG")
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      if (value == "0")
                                                      {
                                                          P1IGG_Value.Text = "Released";
                                                          P1IGG_Black.IsVisible = true;
                                                          P1IGG_Blue.IsVisible = false;

                                                      }
                                                      else if (value == "1")
                                                      {
                                                          P1IGG_Value.Text = "Pressed";
                                                          P1IGG_Black.IsVisible = false;
                                                          P1IGG_Blue.IsVisible = true;
                                                      }
                                                  }
                                                  else if (i.ParametersID == "P1ONI")
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      if (value == "0")
                                                      {
                                                          P1ONI_Value.Text = "Inactive";
                                                          P1ONI_Black.IsVisible = true;
                                                          P1ONI_Blue.IsVisible = false;

                                                      }
                                                      else if (value == "1")
                                                      {
                                                          P1ONI_Value.Text = "Active";
                                                          P1ONI_Black.IsVisible = false;
                                                          P1ONI_Blue.IsVisible = true;
                                                      }
                                                  }
                                                  else if (i.ParametersID == "P1QT2")
                                                  {
                                                      var value = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                      // Unlike the other codes, P1QT2 drives two label
                                                      // pairs: "2" marks the first active, "1" marks the
                                                      // second active, and any other value sets both
                                                      // inactive.
                                                      if (value == "2")
                                                      {
                                                          P1QT2_Value.Text = "Active";
                                                          P1QT2_Value2.Text = "Inactive";
                                                          P1QT2_Black.IsVisible = false;
                                                          P1QT2_Blue.IsVisible = true;
                                                          P1QT2_Black2.IsVisible = true;
                                                          P1QT2_Blue2.IsVisible = false;
                                                      }
                                                      else if (value == "1")
                                                      {
                                                          P1QT2_Value.Text = "Inactive";
                                                          P1QT2_Value2.Text = "Active";
                                                          P1QT2_Black.IsVisible = true;
                                                          P1QT2_Blue.IsVisible = false;
                                                          P1QT2_Black2.IsVisible = false;
                                                          P1QT2_Blue2.IsVisible = true;
                                                      }
                                                      else
                                                      {
                                                          P1QT2_Value.Text = "Inactive";
                                                          P1QT2_Value2.Text = "Inactive";
                                                          P1QT2_Black.IsVisible = true;
                                                          P1QT2_Blue.IsVisible = false;
                                                          P1QT2_Black2.IsVisible = true;
                                                          P1QT2_Blue2.IsVisible = false;
                                                      }
                                                  }
                                                  else
                                                  {
                                                      // Reached only by codes that no branch above names;
                                                      // with the lists built at start every model matches
                                                      // a branch, so nothing is stored here.
                                                      i.Values = LiveParameterItem.ValueToString(seItem.Value.Value, i.Description, i.KeyName);
                                                  }
                                              }
                                          }
                                      }
                                      Working = false;
                                  });

                              }

                              // Every response is kept, whether or not it was a
                              // ParameterMonitoringResponse.
                              listOfResponses.Add(response);
                          }
                          catch (Exception ex)
                          {

                          }
                      },
                      x =>
                      {
                          // On a monitoring error the button is restored to "Start" and OK/Not OK
                          // are re-enabled on the UI thread, so the next click starts a fresh
                          // monitoring.
                          signal.Set();
                          Working = false;
                          error = x;
                          Device.BeginInvokeOnMainThread(async () =>
                          {
                              btnStart.Text = "Start";
                              btnNotOk.IsEnabled = true;
                              btnOk.IsEnabled = true;
                              await DisplayAlert("Routine error", x.Message, "OK");
                          });
                      },
                      () =>
                      {
                          signal.Set();
                          isCompleted = true;
                      });

                  parameterMonitoring.Start();
              });
        }

        /// <summary>
        /// Stops monitoring, then removes the two pages just below this one and pops this page.
        /// Example: stack [A, B, C, this] has Count 4, so it removes index 2 (C), then index 1 (B),
        /// and the pop leaves [A]. With fewer than three pages on the stack, the indexing throws
        /// and the catch ends the handler.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                parameterMonitoring?.Stop();
                for (int i = 1; i < 3; i++)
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
        /// Shows the alert and waits for it to be dismissed before unwinding the same three pages
        /// as btnOk_Clicked.
        /// </summary>
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                for (int i = 1; i < 3; i++)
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
        /// Same stop-and-unwind as btnOk_Clicked, but PopAsync is started without being awaited.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            try
            {
                parameterMonitoring?.Stop();
                for (int i = 1; i < 3; i++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page can be left only through
        /// its own buttons, which also unwind the pages beneath it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        async void BtnExitClicked(object sender, EventArgs e)
        {
            // This removes the same two underlying pages as the other exit handlers and stops
            // parameterMonitoring first.
            parameterMonitoring?.Stop();
            for (int i = 1; i < 3; i++)
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            Navigation.PopAsync();

        }

        private bool IsFirstTime = true;

        /// <summary>
        /// Maps each product node to the parameter codes requested from it; filled by
        /// BtnStart_Clicked and passed to ParameterMonitoringOperation in StartRoutine.
        /// </summary>
        private Dictionary<Node, List<string>> Para = new Dictionary<Node, List<string>>();
    }
}
