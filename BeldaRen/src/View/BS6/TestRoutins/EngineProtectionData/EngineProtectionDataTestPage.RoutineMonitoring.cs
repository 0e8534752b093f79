/*
 * Reads a set of live parameter values from the product and shows them as three collapsible
 * groups. StartRoutine subscribes to a ParameterMonitoring observable on a worker thread. Each
 * ParameterMonitoringResponse is posted to the main thread, where matching items in
 * AllParameterList get formatted Values. The first such response also builds the groups through
 * FinalGroupedParameterList and stops the monitoring. The G1 to G3 tap handlers then expand or
 * collapse each group using the heights stored during grouping. AllParameterList must be filled
 * and IsFirstTime true before the first response arrives, or no groups are built; the OK, Not OK
 * and back actions remove this page through navigation, and the back button also stops the
 * monitoring.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using BeldaRen.View.BS6.LiveParameter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BeldaRen.Views;

namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    public partial class EngineProtectionDataTestPage : BasePage
    {
        #region Private Methods

        /// <summary>
        /// Builds and starts the monitoring inside Task.Run, so the caller is not blocked while the
        /// ParameterMonitoring is constructed and started. The returned task covers only this setup
        /// and the Start call; values reach the page through the subscription callbacks, not
        /// through the task.
        /// </summary>
        private Task StartRoutine()
        {
           

            return Task.Run(() =>
            {
              
                // Parameters is replaced on each call, so the code - value lines it collects start
                // empty for every run; AddRange below then appends to it on every response without
                // clearing.
                Parameters = new List<string>();

                // The field is overwritten here, so OnBackButtonPressed and the first-response
                // handler stop whichever monitoring was created last.
                parameterMonitoring = new ParameterMonitoring(activityScheduler, "XW000002", ServiceFactory.Log, new ParameterMonitoringOperation(Para,5));

                // signal, listOfResponses, error and isCompleted are local to this run and are
                // written only by the callbacks below: signal is set on both error and completion,
                // error keeps the exception and isCompleted marks a normal end.
                var signal = new System.Threading.ManualResetEvent(false);

                var listOfResponses = new List<IResponse>();

                Exception error = null;
                bool isCompleted = false;

                // Three handlers are attached: one per response, one for an error and one for
                // completion. They run on whatever thread the observable raises them on, which is
                // why the UI work is posted to the main thread.
                parameterMonitoring.Observable.Subscribe(response =>
                {
                    // This catch covers only work done on the raising thread: the type test, the
                    // posting and the Add below. Exceptions thrown inside the posted lambda happen
                    // later on the main thread and are handled by that lambda's own try.
                    try
                    {
                        // Responses of any other type are not shown, but they are still added to
                        // listOfResponses.
                        if (response is ParameterMonitoringResponse parameterResponse)
                        {
                            // Everything that touches AllParameterList, the bound lists and
                            // IsFirstTime runs on the main thread, so these updates are serialized
                            // with each other and with the tap handlers.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // Each monitored value becomes one line of the form code -
                                    // text, built with ValueToString using an empty description
                                    // and key name. All values of the response are added, not only
                                    // those that match an item. If ValueToString throws for any
                                    // value, none of this response's lines are added and the item
                                    // updates below are skipped.
                                    Parameters.AddRange(parameterResponse.MonitoringValues.Select(x =>
                                    x.Key.ParameterCode + " - " + BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(x.Value.Value, string.Empty, string.Empty)));

                                    // At most AllParameterList.Count values are taken from the
                                    // start of MonitoringValues, and they are handled last first.
                                    // For example, with 8 values and 5 items, values 5, 4, 3, 2
                                    // and 1 are handled and values 6 to 8 are ignored, even if
                                    // their codes match an item.
                                    foreach (var seItem in parameterResponse.MonitoringValues.Take(AllParameterList.Count).Reverse())
                                    {
                                        // Several items can share one ParametersID with different
                                        // Unit values, so every match is updated, each by the
                                        // branches its ID and unit select. An item whose ID and
                                        // unit fit none of the branches below keeps the Values it
                                        // already had.
                                        var itemToUpdate = AllParameterList.Where(x => x.ParametersID == seItem.Key.ParameterCode);

                                        if (itemToUpdate != null)
                                        {
                                            foreach (var parameterItem in itemToUpdate)
                                            {
                                                // Each branch below starts again from the raw value
                                                // with ValueToString, using the item's own
                                                // description and key name, so the outcome for an
                                                // item does not depend on the branches that ran
                                                // before it. For P1K6Y in kPa, the text is parsed
                                                // and rewritten with two decimals, for example 7.5
                                                // becomes 7.50.
                                                if (parameterItem.ParametersID == "P1K6Y" && parameterItem.Unit == "kPa")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);

                                                    // Invariant culture is used so a '.' decimal
                                                    // separator parses the same on any device locale.
                                                    // Text that is not numeric throws, and the inner
                                                    // catch then skips the rest of this response,
                                                    // but still runs the first-response setup.
                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);

                                                    // The result is formatted with the current culture,
                                                    // so on a locale with a comma separator 7.5 is shown
                                                    // as 7,50.
                                                    parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                }
                                                // P1K6Y in sec. or with an empty unit keeps the
                                                // ValueToString text as it is, with no parsing or
                                                // rounding.
                                                if (parameterItem.ParametersID == "P1K6Y" )
                                                {
                                                    if(parameterItem.Unit == "sec." || parameterItem.Unit == "")
                                                    {
                                                        var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                        parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                    }
                                                  
                                                }
                                                // P1JD8, P1JD9 and P1ANT are parsed and rounded to
                                                // two decimals, whatever their unit.
                                                if (parameterItem.ParametersID == "P1JD8")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);

                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);

                                                    parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                }

                                                if (parameterItem.ParametersID == "P1JD9")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);

                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);

                                                    parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                }
                                                if (parameterItem.ParametersID == "P1ANT")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);

                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);

                                                    parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                }

                                                if (parameterItem.ParametersID == "P1ANT")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);

                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);

                                                    parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                }

                                                // Only one branch of this chain runs per item. An
                                                // item in Deg .C with one of the six IDs gets 273.15
                                                // subtracted, and a result below zero is shown as
                                                // 0.00. For example, a raw 298.15 becomes 25.00,
                                                // while 250 gives -23.15 and is shown as 0.00. Any
                                                // other item reaches the final else.
                                                if (parameterItem.ParametersID == "P1JD0" && parameterItem.Unit == "Deg .C")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture)-273.15;
                                                    if(Dvalue < 0)
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (0));
                                                    }
                                                    else
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                    }

                                                    
                                                }
                                                else if (parameterItem.ParametersID == "P1ANI" && parameterItem.Unit == "Deg .C")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);

                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture) - 273.15;
                                                    if (Dvalue < 0)
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (0));
                                                    }
                                                    else
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                    }


                                                }

                                                else if (parameterItem.ParametersID == "P1K7U" && parameterItem.Unit == "Deg .C")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture) - 273.15;
                                                    if (Dvalue < 0)
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (0));
                                                    }
                                                    else
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                    }


                                                }
                                                else if (parameterItem.ParametersID == "P1K6Z" && parameterItem.Unit == "Deg .C")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture) - 273.15;
                                                    if (Dvalue < 0)
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (0));
                                                    }
                                                    else
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                    }


                                                }
                                                else if (parameterItem.ParametersID == "P1JEA" && parameterItem.Unit == "Deg .C")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture) - 273.15;
                                                    if (Dvalue < 0)
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (0));
                                                    }
                                                    else
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                    }

                                                   
                                                }
                                                else if (parameterItem.ParametersID == "P1ANN" && parameterItem.Unit == "Deg .C")
                                                {
                                                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                    parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                    double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture) - 273.15;
                                                    if (Dvalue < 0)
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (0));
                                                    }
                                                    else
                                                    {
                                                        parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                    }

                                                   
                                                }
                                                else
                                                {
                                                    // The same six IDs in sec., kPa or with an empty
                                                    // unit are parsed and rounded to two decimals
                                                    // without the subtraction. Any other ID, including
                                                    // those handled above, passes through these checks
                                                    // without change.
                                                    if (parameterItem.ParametersID == "P1JD0")
                                                    {
                                                        if (parameterItem.Unit == "sec." || parameterItem.Unit == "kPa" || parameterItem.Unit == "")
                                                        {
                                                            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                            parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                            double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                            parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                            // continue moves on to the next matching item with
                                                            // the same ID.
                                                            continue;
                                                        }
                                                    }
                                                    if (parameterItem.ParametersID == "P1ANI")
                                                    {
                                                        if (parameterItem.Unit == "sec." || parameterItem.Unit == "kPa" || parameterItem.Unit == "")
                                                        {
                                                            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                            parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                            double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                            parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                            continue;
                                                        }
                                                    }
                                                    if (parameterItem.ParametersID == "P1K7U")
                                                    {
                                                        if (parameterItem.Unit == "sec." || parameterItem.Unit == "kPa" || parameterItem.Unit == "")
                                                        {
                                                            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                            parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                            double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                            parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                            continue;
                                                        }
                                                    }
                                                    if (parameterItem.ParametersID == "P1K6Z")
                                                    {
                                                        if (parameterItem.Unit == "sec." || parameterItem.Unit == "kPa" || parameterItem.Unit == "")
                                                        {
                                                            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                            parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                            double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                            parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                            continue;
                                                        }
                                                    }
                                                    if (parameterItem.ParametersID == "P1JEA")
                                                    {
                                                        if (parameterItem.Unit == "sec." || parameterItem.Unit == "kPa" || parameterItem.Unit == "")
                                                        {
                                                            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                            parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                            double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                            parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                            continue;
                                                        }
                                                    }
                                                    if (parameterItem.ParametersID == "P1ANN")
                                                    {
                                                        if (parameterItem.Unit == "sec." || parameterItem.Unit == "kPa" || parameterItem.Unit == "")
                                                        {
                                                            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(seItem.Value.Value);
                                                            parameterItem.Values = BeldaRen.View.BS6.LiveParameter.LiveParameterItem.ValueToString(seItem.Value.Value, parameterItem.Description, parameterItem.KeyName);
                                                            double Dvalue = double.Parse(parameterItem.Values, System.Globalization.CultureInfo.InvariantCulture);
                                                            parameterItem.Values = String.Format("{0:0.00}", (Dvalue));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Working is cleared after each parameter response, once every
                                    // matching item has been updated.
                                    Working = false;
                                    // IsFirstTime limits grouping and stopping to the first
                                    // response that reaches this point; any later responses only
                                    // update Values and Parameters.
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        // The groups are built after the values have been written,
                                        // so the items bound here already carry this response's
                                        // formatted values.
                                        FinalGroupedParameterList();
                                        parameterMonitoring.Stop();
                                    }
                                }
                                catch (Exception)
                                {
                                    // A value that cannot be parsed still ends the wait and shows
                                    // the groups from the first response.
                                    Working = false;
                                    if (IsFirstTime)
                                    {
                                        IsFirstTime = false;
                                        // Grouping can fail for the same reason the update did,
                                        // for example when AllParameterList is null, so it is
                                        // wrapped to make sure Stop still runs.
                                        try
                                        {
                                            FinalGroupedParameterList();
                                        }
                                        catch (Exception)
                                        {

                                        }
                                        parameterMonitoring.Stop();
                                    }
                                }
                            });
                        }
                        // Every response, of any type, is recorded here on the raising thread,
                        // apart from the posted update, which BeginInvokeOnMainThread only queues.
                        listOfResponses.Add(response);
                    }
                    catch (Exception)
                    {

                    }
                },
                x =>
                {
                    // On error, the signal is released, Working is cleared and the exception is
                    // kept in error. IsFirstTime is left unchanged, so no groups are built on this
                    // path.
                    signal.Set();
                    Working = false;
                    error = x;
                },
                () =>
                {
                    // On completion, the signal is released and isCompleted is set; Working is not
                    // changed here.
                    signal.Set();
                    isCompleted = true;
                });

                // Start is called only after Subscribe, so the three handlers are in place before
                // this monitoring begins.
                parameterMonitoring.Start();
            });
        }

        /// <summary>
        /// Splits AllParameterList by GroupName and binds the three known groups to their lists.
        /// GroupBy keeps the order in which names first appear and gives each name once, so each
        /// branch below runs at most once per call. Groups with any other name are ignored, and a
        /// known group that has no items leaves its list, source and height as they were.
        /// </summary>
        public void FinalGroupedParameterList()
        {
            List<ListGrouping<string, List<ParameterSelectedModel>>> GMK_List = (from u in AllParameterList
                                                       group u by u.GroupName into grp
                                                       select new ListGrouping<string, List<ParameterSelectedModel>>(grp.Key, grp.ToList())).ToList();


            foreach (ListGrouping<string, List<ParameterSelectedModel>> item in GMK_List)
            {
                // Each known group replaces its list property, sets it as the list's ItemsSource,
                // stores 56 per item as its expanded height and sets the list's own HeightRequest
                // to 0. For example, 4 coolant items store a coolantListHeight of 224.
                if (item.GroupID == "CoolantTemperatureParameter")
                {
                    CoolantTemperatureParameterList = new List<ParameterSelectedModel>();
                    CoolantTemperatureParameterList = item.ParameterList;
                    CoolantTempList.ItemsSource = CoolantTemperatureParameterList;
                    // The stored height is applied by G1Icon_Tapped to G1MainGrid, not to
                    // CoolantTempList.
                    coolantListHeight = CoolantTemperatureParameterList.Count * 56;
                    CoolantTempList.HeightRequest = 0;
                }

                else if (item.GroupID == "OilPressureParameter")
                {
                    OilPressureParameterList = new List<ParameterSelectedModel>();
                    OilPressureParameterList = item.ParameterList;
                    OilPressList.ItemsSource = OilPressureParameterList;
                    OilPressListHeight = OilPressureParameterList.Count * 56;
                    OilPressList.HeightRequest = 0;
                }
                else if (item.GroupID == "OilTemperatureParameter")
                {
                    OilTemperatureParameterList = new List<ParameterSelectedModel>();
                    OilTemperatureParameterList = item.ParameterList;
                    OilTempList.ItemsSource = OilTemperatureParameterList;
                    OilTempListHeight = OilTemperatureParameterList.Count * 56;
                    OilTempList.HeightRequest = 0;
                }
            }
        }

        /// <summary>
        /// Toggles the coolant group, using G1Add's visibility as the state. While G1Add shows, a
        /// tap hides it, shows G1Minus and sets G1MainGrid to coolantListHeight; otherwise the tap
        /// restores G1Add and sets the height to 0. Before FinalGroupedParameterList has run, the
        /// height used is whatever coolantListHeight held.
        /// </summary>
        void G1Icon_Tapped(object sender, EventArgs e)
        {
            if (G1Add.IsVisible)
            {
                G1Add.IsVisible = false;
                G1MainGrid.HeightRequest = coolantListHeight;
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
        /// Same toggle for the oil pressure group, with G2Add, G2Minus, G2MainGrid and
        /// OilPressListHeight.
        /// </summary>
        void G2Icon_Tapped(object sender, EventArgs e)
        {
            if (G2Add.IsVisible)
            {
                G2Add.IsVisible = false;
                G2MainGrid.HeightRequest = OilPressListHeight;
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
        /// Same toggle for the oil temperature group, with G3Add, G3Minus, G3MainGrid and
        /// OilTempListHeight.
        /// </summary>
        void G3Icon_Tapped(object sender, EventArgs e)
        {
            if (G3Add.IsVisible)
            {
                G3Add.IsVisible = false;
                G3MainGrid.HeightRequest = OilTempListHeight;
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
        /// Each list property below stores its value and raises OnPropertyChanged with its own
        /// name, so bindings to it refresh when the list is replaced. A List raises no notification
        /// when items inside it change.
        /// </summary>
        public List<ParameterSelectedModel> CoolantTemperatureParameterList
        {
            get { return coolantTemperatureParameterList; }
            set
            {
                coolantTemperatureParameterList = value;
                OnPropertyChanged("CoolantTemperatureParameterList");
            }
        }

        public List<ParameterSelectedModel> OilPressureParameterList
        {
            get { return oilPressureParameterList; }
            set
            {
                oilPressureParameterList = value;
                OnPropertyChanged("OilPressureParameterList");
            }
        }

        public List<ParameterSelectedModel> OilTemperatureParameterList
        {
            get { return oilTemperatureParameterList; }
            set
            {
                oilTemperatureParameterList = value;
                OnPropertyChanged("OilTemperatureParameterList");
            }
        }
        /// <summary>
        /// Backed by allTemperatureParameterList, this holds every item, whatever its group.
        /// StartRoutine's handler updates these items and FinalGroupedParameterList splits them, so
        /// it must be set before the first response.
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

        /// <summary>
        /// Clears the selection right after a tap so the row does not stay selected; any exception
        /// is ignored.
        /// </summary>
        private void CoolantTempList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                CoolantTempList.SelectedItem = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same as CoolantTempList_ItemTapped, for OilPressList.
        /// </summary>
        private void OilPressList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                OilPressList.SelectedItem = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same as CoolantTempList_ItemTapped, for OilTempList.
        /// </summary>
        private void OilTempList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                OilTempList.SelectedItem = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes this page and then awaits PopAsync. Any exception from either call is swallowed,
        /// with no message shown.
        /// </summary>
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.Navigation.RemovePage(this);
                await Navigation.PopAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Awaits the alert first, so navigation happens only after the user dismisses it. It then
        /// navigates as btnOk_Clicked does and swallows exceptions the same way.
        /// </summary>
        private async void btnNotOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                await DisplayAlert("Alert", "Kindly take neccessary action.", "OK");
                this.Navigation.RemovePage(this);
                await Navigation.PopAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops the monitoring and returns false so the default back navigation still goes ahead.
        /// If StartRoutine has not yet assigned parameterMonitoring, Stop throws and the catch
        /// still returns false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                parameterMonitoring.Stop();
                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }
        #endregion Private Methods

    }
}
