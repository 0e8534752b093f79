/*
 * Compares the vehicle's module serial numbers with the central record's and lays the results out
 * in four collapsible sections on the read-from-vehicle page. GetSerialNumber pairs each central
 * node with the vehicle result that has the same node id and fills four row lists, one per handled
 * node id, with serial pairs. GetMaxiValue then sizes and shifts the four section grids from those
 * list counts, so it must run after the lists are filled. The Create*View methods build each
 * section's header, status images and tap toggle, and the tap handlers hide the panels or navigate
 * on. The vehicle read itself runs on a pool thread, turning a node reader's observable stream
 * into one awaited list.
 */
#pragma warning disable IDE1006
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BeldaRen.Views;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {
        /// <summary>
        /// Appends rows to the four lists and never clears them, so a second call adds a second
        /// copy of every row. A central node with no vehicle result of the same id is skipped.
        /// </summary>
        public void GetSerialNumber()
        {
            foreach (NodeClass central_item in centralNodeClass.Nodes)
            {
                // Takes only the first vehicle result whose NodeId.Id equals the central one;
                // later results with the same id are ignored.
                ResultPhyClass physical_item = physicalNodeClass.Result.Where(x => x.NodeId.Id == central_item.NodeId.Id).FirstOrDefault();
                if (physical_item != null)
                {
                    // Node ids are compared as exact strings. Each handled id feeds its own list,
                    // and the four case bodies differ only in the list they append to.
                    switch (central_item.NodeId.Id)
                    {
                        case "(1.1.0)": //EMS
                            {
                                // Every central module is tried against every vehicle module, so
                                // two vehicle modules sharing one part number give two rows for
                                // the same central module.
                                foreach (ModuleClass central_module in central_item.Modules.ToList())
                                {
                                    foreach (ModuleClass physical_module in physical_item.Modules)
                                    {
                                        // A pair is shown only when both serial numbers hold
                                        // visible text; a module whose serial is null, empty or
                                        // whitespace on either side adds no row.
                                        if (!string.IsNullOrWhiteSpace(central_module.SerialNumber) &&
                                            !string.IsNullOrWhiteSpace(physical_module.SerialNumber))
                                        {
                                            // Part number is the pairing key, so the serials being
                                            // compared belong to the same part. Example: central
                                            // P1/S1 against vehicle P1/S2 adds a row (S1, S2)
                                            // marked as a mismatch, while a vehicle module P2 adds
                                            // nothing.
                                            if (central_module.PartNumber == physical_module.PartNumber)
                                            {
                                                // Both cells of a row get the same colour: "#6e6e6e"
                                                // when the serials are equal and "#FF0000" when they
                                                // differ.
                                                string textColor = "#6e6e6e";

                                                if (central_module.SerialNumber == physical_module.SerialNumber)
                                                {
                                                    textColor = "#6e6e6e";
                                                }
                                                else
                                                {
                                                    textColor = "#FF0000";
                                                }

                                                PartNumberModel _PartNumberModel = new PartNumberModel();
                                                // The PartNumber-named properties hold the serial
                                                // numbers here; the part number itself was only the
                                                // key that paired the modules.
                                                _PartNumberModel.CentralPartNumber = central_module.SerialNumber;
                                                _PartNumberModel.VehiclePartNumber = physical_module.SerialNumber;
                                                // Every row built by this method carries the label
                                                // "HWSN", whichever node it came from.
                                                _PartNumberModel.RepresentName = "HWSN";
                                                _PartNumberModel.CentralTextColor = textColor;
                                                _PartNumberModel.VehicleTextColor = textColor;
                                                EMS_Part_Number_List.Add(_PartNumberModel);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "(6.2.0)": //IECU
                            {
                                foreach (ModuleClass central_module in central_item.Modules.ToList())
                                {
                                    foreach (ModuleClass physical_module in physical_item.Modules)
                                    {
                                        if (!string.IsNullOrWhiteSpace(central_module.SerialNumber) &&
                                            !string.IsNullOrWhiteSpace(physical_module.SerialNumber))
                                        {
                                            if (central_module.PartNumber == physical_module.PartNumber)
                                            {
                                                string textColor = "#6e6e6e";

                                                if (central_module.SerialNumber == physical_module.SerialNumber)
                                                {
                                                    textColor = "#6e6e6e";
                                                }
                                                else
                                                {
                                                    textColor = "#FF0000";
                                                }

                                                PartNumberModel _PartNumberModel = new PartNumberModel();
                                                _PartNumberModel.CentralPartNumber = central_module.SerialNumber;
                                                _PartNumberModel.VehiclePartNumber = physical_module.SerialNumber;
                                                _PartNumberModel.RepresentName = "HWSN";
                                                _PartNumberModel.CentralTextColor = textColor;
                                                _PartNumberModel.VehicleTextColor = textColor;
                                                IECU_List.Add(_PartNumberModel);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "(2.1.0)": //ACM
                            {
                                foreach (ModuleClass central_module in central_item.Modules.ToList())
                                {
                                    foreach (ModuleClass physical_module in physical_item.Modules)
                                    {
                                        if (!string.IsNullOrWhiteSpace(central_module.SerialNumber) &&
                                            !string.IsNullOrWhiteSpace(physical_module.SerialNumber))
                                        {
                                            if (central_module.PartNumber == physical_module.PartNumber)
                                            {
                                                string textColor = "#6e6e6e";

                                                if (central_module.SerialNumber == physical_module.SerialNumber)
                                                {
                                                    textColor = "#6e6e6e";
                                                }
                                                else
                                                {
                                                    textColor = "#FF0000";
                                                }

                                                PartNumberModel _PartNumberModel = new PartNumberModel();
                                                _PartNumberModel.CentralPartNumber = central_module.SerialNumber;
                                                _PartNumberModel.VehiclePartNumber = physical_module.SerialNumber;
                                                _PartNumberModel.RepresentName = "HWSN";
                                                _PartNumberModel.CentralTextColor = textColor;
                                                _PartNumberModel.VehicleTextColor = textColor;
                                                ACM_List.Add(_PartNumberModel);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "(12.1.0)": //TGW
                            {
                                foreach (ModuleClass central_module in central_item.Modules.ToList())
                                {
                                    foreach (ModuleClass physical_module in physical_item.Modules)
                                    {
                                        if (!string.IsNullOrWhiteSpace(central_module.SerialNumber) &&
                                            !string.IsNullOrWhiteSpace(physical_module.SerialNumber))
                                        {
                                            if (central_module.PartNumber == physical_module.PartNumber)
                                            {
                                                string textColor = "#6e6e6e";

                                                if (central_module.SerialNumber == physical_module.SerialNumber)
                                                {
                                                    textColor = "#6e6e6e";
                                                }
                                                else
                                                {
                                                    textColor = "#FF0000";
                                                }

                                                PartNumberModel _PartNumberModel = new PartNumberModel();
                                                _PartNumberModel.CentralPartNumber = central_module.SerialNumber;
                                                _PartNumberModel.VehiclePartNumber = physical_module.SerialNumber;
                                                _PartNumberModel.RepresentName = "HWSN";
                                                _PartNumberModel.CentralTextColor = textColor;
                                                _PartNumberModel.VehicleTextColor = textColor;
                                                TGW2_List.Add(_PartNumberModel);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        // Any other node id adds no rows and sets NodeRepresentName to "NA",
                        // overwriting whatever an earlier node left there.
                        default:
                            NodeRepresentName = "NA";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sizes and positions the four section grids from the row counts, so it reads meaningful
        /// values only after GetSerialNumber has filled the lists. Each list row gets 40.1 units of
        /// height; three rows, for example, give 3 × 40.1 = 120.3.
        /// </summary>
        public void GetMaxiValue()
        {
            try
            {
                var MaxValue = new[] { EMS_Part_Number_List.Count, IECU_List.Count, ACM_List.Count, TGW2_List.Count }.Max();
                // The last TGW grid row is stretched to hold every TGW2 row; a grid with no row
                // definitions is left unchanged.
                var lastItem = grdTGW.RowDefinitions.LastOrDefault();
                if (lastItem != null)
                    lastItem.Height = new GridLength(TGW2_List.Count * 40.1);

                // Row index 4 of grdEMS holds the EMS part-number rows. Indexing throws when the
                // grid has fewer than five rows, and the catch below turns that into an alert.
                var mid_lastItem_EMS = grdEMS.RowDefinitions[4];
                //EMS
                if (mid_lastItem_EMS != null)
                    mid_lastItem_EMS.Height = new GridLength(EMS_Part_Number_List.Count * 40.1);

                // The final EMS row is sized from EMS_Serial_Number_List, a list this method and
                // GetSerialNumber never fill.
                var lastItemEMS = grdEMS.RowDefinitions.LastOrDefault();
                if (lastItemEMS != null)
                    lastItemEMS.Height = new GridLength(EMS_Serial_Number_List.Count * 40.1);


                //IECU
                var lastItemIECU = grdIECU.RowDefinitions.LastOrDefault();
                if (lastItemIECU != null)
                    lastItemIECU.Height = new GridLength(IECU_List.Count * 40.1);

                //ACM
                var lastItemACM = grdACM.RowDefinitions.LastOrDefault();
                if (lastItemACM != null)
                    lastItemACM.Height = new GridLength(ACM_List.Count * 40.1);


                // Shifts each grid up by a step that depends on its row count: under 5 rows gives
                // -65, 5 to 8 gives -50 and over 8 gives -30. Six EMS rows, for example, set
                // TranslationY to -50. The three branches cover every count, so a grid's offset is
                // always set.
                if (EMS_Part_Number_List.Count >= 5 && EMS_Part_Number_List.Count <= 8)
                {
                    grdEMS.TranslationY = -50;
                }
                else if (EMS_Part_Number_List.Count < 5)
                {
                    grdEMS.TranslationY = -65;
                }
                else if (EMS_Part_Number_List.Count > 8)
                {
                    grdEMS.TranslationY = -30;
                }

                if (IECU_List.Count >= 5 && IECU_List.Count <= 8)
                {
                    grdIECU.TranslationY = -50;
                }
                else if (IECU_List.Count < 5)
                {
                    grdIECU.TranslationY = -65;
                }
                else if (IECU_List.Count > 8)
                {
                    grdIECU.TranslationY = -30;
                }

                if (ACM_List.Count >= 5 && ACM_List.Count <= 8)
                {
                    grdACM.TranslationY = -50;
                }
                else if (ACM_List.Count < 5)
                {
                    grdACM.TranslationY = -65;
                }
                else if (ACM_List.Count > 8)
                {
                    grdACM.TranslationY = -30;
                }

                if (TGW2_List.Count >= 5 && TGW2_List.Count <= 8)
                {
                    grdTGW.TranslationY = -50;
                }
                else if (TGW2_List.Count < 5)
                {
                    grdTGW.TranslationY = -65;
                }
                else if (TGW2_List.Count > 8)
                {
                    grdTGW.TranslationY = -30;
                }
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the method returns while the dialog is still open,
                // and any step after the failing one is not applied.
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
                return;
            }
        }

        /// <summary>
        /// Maps a module's type to a three-letter label for display. Any type outside the five
        /// listed maps to "NA".
        /// </summary>
        public string GetTypeRepresentName(Torronix.Apis.Domain.Products.Module module)
        {
            try
            {
                string representType = string.Empty;
                switch (module.Type)
                {
                    case ModuleType.HardwarePart:
                        representType = "MHW";
                        break;
                    case ModuleType.Software:
                        representType = "MSW";
                        break;
                    case ModuleType.DataPackage:
                        representType = "DPN";
                        break;
                    case ModuleType.HardwareSubPart:
                        representType = "SHW";
                        break;
                    case ModuleType.CalibrationData:
                        representType = "CSW";
                        break;
                    default:
                        representType = "NA";
                        break;
                }
                return representType;
            }
            catch (Exception ex)
            {
                // A failure, such as a null module, shows an alert and returns an empty string
                // rather than "NA", so callers can get either value for a module with no usable
                // type.
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
                return "";
            }
        }



        /// <summary>
        /// Method to Retrieve nodes from vehicle.
        /// </summary>
        private async Task<List<Torronix.Apis.Domain.Products.Node>> VehicleNode()
        {
            try
            {
                // Working stays true for the whole read; the finally block clears it whether the
                // read succeeds, fails or the alert is awaited.
                Working = true;
                // Reads physicalProduct.ProductId.ChassisId, so physicalProduct must be set before
                // the read begins.
                WorkingStatusText = $"Reading nodes from {physicalProduct.ProductId.ChassisId}...";

                // The whole vehicle read is awaited without blocking the calling thread. The
                // read itself runs on a pool thread.
                var nodes = await ReadNodesFromVehicle();
                return nodes;

            }
            catch (Exception ex)
            {
                // The full exception goes to the log and only its message to the user. The method
                // then returns null, so callers must treat null as a failed read rather than as an
                // empty vehicle.
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlert("Unable to retrieve nodes from vehicle", ex.Message, "OK");
                return null;
            }
            finally
            {
                Working = false;
            }
        }
        /// <summary>
        /// Runs the reader on a pool thread and blocks that thread until the reader's observable
        /// reports completion or an error, turning the push-based stream into one task with a list
        /// result.
        /// </summary>
        private Task<List<Torronix.Apis.Domain.Products.Node>> ReadNodesFromVehicle()
        {
            return Task.Run(() =>
            {
                // Passes an empty list of node ids together with NodeProperties.StartupNodes to
                // the reader, which runs on the page's activityScheduler.
                var readFromVehicle = new NodeReader(activityScheduler, ServiceFactory.Log, new List<NodeId>(),
                     NodeProperties.StartupNodes);
                // Each batch the observable emits is appended here, so the result holds every node
                // in arrival order.
                var nodes = new List<Torronix.Apis.Domain.Products.Node>();
                // The observable's error is caught here and rethrown after the wait, so it fails
                // the returned task instead of being lost inside the callback.
                Exception exception = null;
                // Starts unsignalled. It is set only by the error or completion callback, so the
                // wait below ends only when one of them has run.
                AutoResetEvent autoReset = new AutoResetEvent(false);
                // The subscription is made before ExecuteAsync starts the reader, so no emission
                // can arrive before the handlers are attached.
                var subscription = readFromVehicle.Observable.Subscribe(
                        x => { nodes.AddRange(x); },
                        ex =>
                        {
                            exception = ex;
                            autoReset.Set();
                        },
                        () => autoReset.Set()
                    );
                // The returned task is not awaited; the stream's completion or error, signalled
                // through autoReset, marks the end of the read.
                readFromVehicle.ExecuteAsync();
                // WaitOne has no timeout, so an observable that never completes or errors keeps
                // this pool thread blocked and the awaiting caller waiting.
                autoReset.WaitOne();
                // The subscription and the event are released only after the signal, so neither
                // callback can touch them after disposal.
                subscription.Dispose();
                autoReset.Dispose();
                // An error reported after some batches discards those partial nodes; the caller
                // sees only the exception.
                if (exception != null)
                {
                    throw exception;
                }

                return nodes;
            });
        }

        /// <summary>
        /// Builds the EMS section header: a tappable title frame beside a one-cell grid that stacks
        /// the correct and wrong images. The result is stored in EMS_grd; this method does not add
        /// it to any layout.
        /// </summary>
        public void CreateEMSView()
        {
            #region EMS
            var EMS_headerTitleLbl = new Label()
            {
                Text = "EMS",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.FromHex("#6e6e6e")
            };
            // The EMS header requests a height of 55, while the other three headers request 50.
            var EMS_headerFrame = new Frame
            {
                Content = EMS_headerTitleLbl,
                HasShadow = false,
                CornerRadius = 3,
                Padding = new Thickness(3, 3, 3, 3),
                HeightRequest = 55,
                BackgroundColor = Color.FromHex("#F5F5F5"),
            };
            // Both images share one grid cell, and the wrong image starts visible, so a section
            // shows the wrong state until other code swaps the two flags.
            EMS_Img_Correct = new Image { Source = "ic_correct.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = false };
            EMS_Img_Wrong = new Image { Source = "ic_wrong.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = true };
            var EMS_Img = new Grid();
            EMS_Img.Children.Add(EMS_Img_Correct);
            EMS_Img.Children.Add(EMS_Img_Wrong);
            // Height depends on the device idiom: 45 on a phone, 55 on a tablet, and 0 on any
            // other idiom, which leaves no height request.
            double _gridHeight = 0;
            if (Device.Idiom == TargetIdiom.Phone)
                _gridHeight = 45;
            else if (Device.Idiom == TargetIdiom.Tablet)
                _gridHeight = 55;

            EMS_grd = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, HeightRequest = _gridHeight };
            EMS_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The title column takes all remaining width and the fixed 50-unit column holds the
            // status image.
            EMS_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            EMS_grd.Children.Add(EMS_headerFrame, 0, 0);
            EMS_grd.Children.Add(EMS_Img, 1, 0);

            // Tapping the header flips EMS_Data between shown and hidden, so the handler needs
            // EMS_Data to exist before the first tap.
            var EMS_tapshow = new TapGestureRecognizer();
            EMS_tapshow.Tapped += (sender, e) =>
            {
                if (EMS_Data.IsVisible)
                {
                    EMS_Data.IsVisible = false;
                }
                else
                {
                    EMS_Data.IsVisible = true;
                }
            };
            EMS_headerFrame.GestureRecognizers.Add(EMS_tapshow);
            #endregion
        }
        /// <summary>
        /// Builds the IECU header the same way as the EMS one and stores it in IECU_grd; tapping
        /// the title toggles IECU_Data.
        /// </summary>
        public void CreateIECUView()
        {
            #region IECU
            var IECU_headerTitleLbl = new Label()
            {
                Text = "IECU",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.FromHex("#6e6e6e")
            };
            var IECU_headerFrame = new Frame
            {
                Content = IECU_headerTitleLbl,
                HasShadow = false,
                CornerRadius = 3,
                Padding = new Thickness(3, 3, 3, 3),
                HeightRequest = 50,
                BackgroundColor = Color.FromHex("#F5F5F5"),
            };

            IECU_Img_Correct = new Image { Source = "ic_correct.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = false };
            IECU_Img_Wrong = new Image { Source = "ic_wrong.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = true };

            var IECU_Img = new Grid();
            IECU_Img.Children.Add(IECU_Img_Correct);
            IECU_Img.Children.Add(IECU_Img_Wrong);

            double _gridHeight = 0;
            if (Device.Idiom == TargetIdiom.Phone)
                _gridHeight = 45;
            else if (Device.Idiom == TargetIdiom.Tablet)
                _gridHeight = 55;

            IECU_grd = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, HeightRequest = _gridHeight };
            IECU_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            IECU_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            IECU_grd.Children.Add(IECU_headerFrame, 0, 0);
            IECU_grd.Children.Add(IECU_Img, 1, 0);

            var IECU_tapshow = new TapGestureRecognizer();
            IECU_tapshow.Tapped += (sender, e) =>
            {
                if (IECU_Data.IsVisible)
                {
                    IECU_Data.IsVisible = false;
                }
                else
                {
                    IECU_Data.IsVisible = true;
                }
            };
            IECU_headerFrame.GestureRecognizers.Add(IECU_tapshow);
            #endregion
        }
        /// <summary>
        /// Builds the ACM header and stores it in ACM_grd; tapping the title toggles ACM_Data.
        /// </summary>
        public void CreateACMView()
        {
            #region ACM

            var ACM_headerTitleLbl = new Label()
            {
                Text = "ACM",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.FromHex("#6e6e6e")
            };

            var ACM_headerFrame = new Frame
            {
                Content = ACM_headerTitleLbl,
                HasShadow = false,
                CornerRadius = 3,
                Padding = new Thickness(3, 3, 3, 3),
                HeightRequest = 50,
                BackgroundColor = Color.FromHex("#F5F5F5"),
            };

            ACM_Img_Correct = new Image { Source = "ic_correct.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = false };
            ACM_Img_Wrong = new Image { Source = "ic_wrong.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = true };

            var ACM_Img = new Grid();
            ACM_Img.Children.Add(ACM_Img_Correct);
            ACM_Img.Children.Add(ACM_Img_Wrong);
            double _gridHeight = 0;
            if (Device.Idiom == TargetIdiom.Phone)
                _gridHeight = 45;
            else if (Device.Idiom == TargetIdiom.Tablet)
                _gridHeight = 55;
            ACM_grd = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, HeightRequest = _gridHeight };
            ACM_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ACM_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            ACM_grd.Children.Add(ACM_headerFrame, 0, 0);
            ACM_grd.Children.Add(ACM_Img, 1, 0);

            var ACM_tapshow = new TapGestureRecognizer();
            ACM_tapshow.Tapped += (sender, e) =>
            {
                if (ACM_Data.IsVisible)
                {
                    ACM_Data.IsVisible = false;
                }
                else
                {
                    ACM_Data.IsVisible = true;
                }
            };
            ACM_headerFrame.GestureRecognizers.Add(ACM_tapshow);
            #endregion
        }
        /// <summary>
        /// Builds the TGW2 header and stores it in TGW2_grd; tapping the title toggles TGW2_Data.
        /// </summary>
        public void CreateTGW2View()
        {
            // Only this builder catches its own exceptions and reports them as an alert; a failure
            // in the other three reaches their caller.
            try
            {
                #region TGW2
                var TGW2_headerTitleLbl = new Label()
                {
                    Text = "TGW2",
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    TextColor = Color.FromHex("#6e6e6e")
                };
                var TGW2_headerFrame = new Frame
                {
                    Content = TGW2_headerTitleLbl,
                    HasShadow = false,
                    CornerRadius = 3,
                    Padding = new Thickness(3, 3, 3, 3),
                    HeightRequest = 50,
                    BackgroundColor = Color.FromHex("#F5F5F5"),
                };
                TGW2_Img_Correct = new Image { Source = "ic_correct.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = false };
                TGW2_Img_Wrong = new Image { Source = "ic_wrong.png", Margin = new Thickness(5, 5, 5, 5), IsVisible = true };
                var TGW2_Img = new Grid();

                TGW2_Img.Children.Add(TGW2_Img_Correct);
                TGW2_Img.Children.Add(TGW2_Img_Wrong);

                double _gridHeight = 0;
                if (Device.Idiom == TargetIdiom.Phone)
                    _gridHeight = 45;
                else if (Device.Idiom == TargetIdiom.Tablet)
                    _gridHeight = 55;

                TGW2_grd = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, HeightRequest = _gridHeight };
                TGW2_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                TGW2_grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                TGW2_grd.Children.Add(TGW2_headerFrame, 0, 0);
                TGW2_grd.Children.Add(TGW2_Img, 1, 0);

                var TGW2_tapshow = new TapGestureRecognizer();
                TGW2_tapshow.Tapped += (sender, e) =>
                {
                    if (TGW2_Data.IsVisible)
                    {
                        TGW2_Data.IsVisible = false;
                    }
                    else
                    {
                        TGW2_Data.IsVisible = true;
                    }
                };
                TGW2_headerFrame.GestureRecognizers.Add(TGW2_tapshow);
                #endregion
            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
                return;
            }
        }

        public async void GetProductFromCentral()
        {
        }

        /// <summary>
        /// Hides all four data panels at once, whichever one was tapped.
        /// </summary>
        private void EMS_Data_Tapped(object sender, EventArgs e)
        {
            EMS_Data.IsVisible = false;
            IECU_Data.IsVisible = false;
            ACM_Data.IsVisible = false;
            TGW2_Data.IsVisible = false;
        }

        /// <summary>
        /// Clears the selection on all four lists, so no row stays highlighted and tapping the same
        /// row again raises the event again, then collapses every data panel.
        /// </summary>
        void ems_tList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Any exception raised here is swallowed with no alert or log entry, so a failure can
            // leave some panels still visible.
            try
            {
                ems_part_number_List.SelectedItem = null;
                iecu_tList.SelectedItem = null;
                acm_tList.SelectedItem = null;
                tgw2_tList.SelectedItem = null;
                EMS_Data.IsVisible = false;
                IECU_Data.IsVisible = false;
                ACM_Data.IsVisible = false;
                TGW2_Data.IsVisible = false;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the BS page in BS4 mode, handing it this page's services, products, user and
        /// job-card session.
        /// </summary>
        private void BS4Clicked(object sender, EventArgs e)
        {
            try
            {
                // The mode is stored in the shared App.Bs value before navigating, so it is
                // already set when the new page is constructed.
                App.Bs = "BS4";
                // PushAsync is not awaited, so the catch sees only exceptions thrown while
                // building the page or starting navigation, not those raised during the push
                // itself.
                Navigation.PushAsync(new BS.BsPage(jwtStorage, deviceIdReader, loginStarter, activityScheduler, ServiceFactory, vdaProduct, physicalProduct, User, jobCardSession));
            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
                return;
            }
        }
    }
}
