/*
 * Runs a battery test through the IBleFunctions dependency service, shows the resulting SOH on a
 * SkiaSharp arc gauge, and posts the readings to the server together with precondition and PID
 * rows. The constructor builds the view model, starts a gauge animation from an empty BatteryTest,
 * and turns the incoming StepPid lists into BatteryAnalyzer rows kept in fields for every later
 * post. The gauge is driven indirectly: animateProgress moves sweepAngleSlider, each slider change
 * invalidates the canvas, and the paint handler caches its event args before drawGaugeAsync
 * redraws using the slider value as the arc sweep. A button click runs the test, saves it as JSON
 * in preferences, reanimates the gauge, uploads the results and updates the navigation buttons.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Services;
using System.Threading.Tasks;
using Microcharts;
using System.ComponentModel;
using BeldaRen.Model;
using SkiaSharp;
using BeldaRen.Model.ServerModels;
using SkiaSharp.Views.Forms;
using BeldaRen.CommonUtility;
using BeldaRen.View.BatteryAnalyser.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using BeldaRen.Interfaces;
using Newtonsoft.Json;
using Acr.UserDialogs;
using static Microcharts.Entry;
using Color = Xamarin.Forms.Color;

namespace BeldaRen.View.BatteryAnalyser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatteryTestPage : ContentPage
    {
        /// <summary>
        /// The same instance is also the BindingContext, so Button_Clicked's local vm and this
        /// field refer to one object.
        /// </summary>
        BatteryTestViewModel viewModel;
        ApiServices apiServices;
        private ProgressUtils progressUtils = new ProgressUtils();
        /// <summary>
        /// Set only by the paint handler; drawGaugeAsync reads it, so a draw before the first paint
        /// event throws and is silently caught.
        /// </summary>
        private SKPaintSurfaceEventArgs args;
        private int dailyWorkout = 20, BatteryPer = 60;
        /// <summary>
        /// Passed to getSweepAngle as the first argument, alongside the SOH value.
        /// </summary>
        private int goal = 100;

        /// <summary>
        /// Both lists are built once in the constructor by GetPrecondPayload and reused unchanged
        /// in every post from Button_Clicked.
        /// </summary>
        List<BatteryAnalyzer> PreConditions;
        List<BatteryAnalyzer> PidInfos;
        public BatteryTestPage(JobCardSession jobCardSession, BatteryTest BatteryTestModel,
            ObservableCollection<StepPid> PreConditionResultList, ObservableCollection<StepPid> PidInfoList, BAPreCondResult preconds, int currProcessIndex)
        {
            // Any exception during setup is swallowed, so the page can appear only partly
            // initialised.
            try
            {
                InitializeComponent();
                BindingContext = viewModel = new BatteryTestViewModel(this, jobCardSession
                    , PreConditionResultList, PidInfoList, preconds, currProcessIndex);
                apiServices = new ApiServices();
                if (!String.IsNullOrEmpty(jobCardSession.battery_voltage))
                {
                    this.Title = "Battery Test (" + jobCardSession.battery_voltage + ")";
                }
                txtChassis.Text = "Chassis Id : " + jobCardSession.job_card.chasis_id;
                // An empty model lets the first animation and the gauge text read SOH before any
                // test has run.
                viewModel.BatteryTestModel = new BatteryTest();
                // Not awaited, because a constructor cannot await; the animation continues in the
                // background while GetPrecondPayload runs.
                ObjActivation();
                GetPrecondPayload(PreConditionResultList, PidInfoList);
            }
            catch (Exception)
            {
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async Task ObjActivation()
        {
            // The slider and canvas are UI elements, so the animation is marshalled to the main
            // thread.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await initiateProgressUpdate();
            });
        }

        private async void OnCanvasViewPaintSurfaceAsync(object sender, SKPaintSurfaceEventArgs e)
        {
            // Cached so drawGaugeAsync can reach the surface and its size without taking
            // parameters.
            args = e;
            await drawGaugeAsync();
        }

        private async void switchToggledAsync(object sender, PropertyChangedEventArgs e)
        {
            await initiateProgressUpdate();
        }

        /// <summary>
        /// Every slider step triggers a repaint; this is how the animation reaches the canvas.
        /// </summary>
        private void sliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (canvas != null)
            {
                canvas.InvalidateSurface();
            }
        }

        /// <summary>
        /// Steps the slider up by 5 with a 3 ms pause per step. For progress 182 the loop sets 0,
        /// 5, …, 180, and the final line sets exactly 182. For progress 0 or less the loop is
        /// skipped and only the final value is set.
        /// </summary>
        private async Task animateProgress(int progress)
        {
            sweepAngleSlider.Value = 1;

            for (int i = 0; i < progress; i += 5)
            {
                sweepAngleSlider.Value = i;
                await Task.Delay(3);
            }

            sweepAngleSlider.Value = progress;
        }

        private async Task initiateProgressUpdate()
        {
            // The result becomes the slider value, which drawGaugeAsync uses as the arc sweep in
            // degrees.
            await animateProgress(progressUtils.getSweepAngle(goal, Convert.ToInt32(viewModel.BatteryTestModel.SOH)));
        }

        public async Task drawGaugeAsync()
        {
            int gaugeTopPadding = 150;
            int gaugeWidthHeight = 500;
            int progressStrokeWidth = 25;
            int valueTextSize = 220;
            int unitTextSize = 70;
            int miniGoalTextSize = 80;

            int progressValueSize = 100;
            int progressUnitSize = 200;

            // SkiaSharp measures angles clockwise from three o'clock. The track runs from -220°
            // through the top to 40° (-220 + 260), leaving a 100° gap at the bottom.
            float rectXStartDeg = -220;
            float rectXSweepDeg = 260;
            try
            {
                var info = args.Info;
                var canvas = args.Surface.Canvas;

                // Gives progressUtils the current canvas size so that the getFactored* calls scale
                // the fixed design sizes to it.
                progressUtils.setDevice(info.Height, info.Width);

                canvas.Clear();
                float gaugeTopPaddingFactored = progressUtils.getFactoredHeight(gaugeTopPadding);
                var gaugeCenter = info.Width / 2;
                var gaugeWidthHeightFactored = progressUtils.getFactoredHeight(gaugeWidthHeight);

                int gaugeLeftOffset, gaugeTopOffset, gaugeRightOffset, gaugeBottomOffset;


                // These offsets make a square of side 2 × factored size, centred horizontally and
                // starting gaugeTopPaddingFactored from the top. In the top offset the two
                // factored terms cancel. For example, width 1000, factored size 250 and padding 75
                // give left 250, top 75, right 750 and bottom 575.
                gaugeLeftOffset = (int)(gaugeCenter - gaugeWidthHeightFactored);
                gaugeTopOffset = (int)(gaugeWidthHeightFactored - gaugeWidthHeightFactored + gaugeTopPaddingFactored);
                gaugeRightOffset = (int)(gaugeCenter + gaugeWidthHeightFactored);
                gaugeBottomOffset = (int)(gaugeWidthHeightFactored + gaugeWidthHeightFactored + gaugeTopPaddingFactored);

                var strokePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.FromHex("#e0dfdf").ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(progressStrokeWidth),
                    StrokeCap = SKStrokeCap.Round,
                };

                var progressPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.FromHex("#167efd").ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(progressStrokeWidth),
                    StrokeCap = SKStrokeCap.Round,
                };


                SKRect rect = new SKRect((float)gaugeLeftOffset, gaugeTopOffset, gaugeRightOffset, gaugeBottomOffset);
                SKPath strokePath = new SKPath();
                // The grey background track is always the full 260° sweep.
                strokePath.AddArc(rect, rectXStartDeg, rectXSweepDeg);
                canvas.DrawPath(strokePath, strokePaint);

                SKPath progressPath = new SKPath();
                // The blue arc shares the track's start, so slider values between 0 and 260 keep
                // it within the track.
                progressPath.AddArc(rect, rectXStartDeg, (float)sweepAngleSlider.Value);
                canvas.DrawPath(progressPath, progressPaint);
                // These paints and paths are not in using blocks, so they are released explicitly
                // once drawn.
                strokePath.Dispose();
                progressPath.Dispose();
                strokePaint.Dispose();
                progressPaint.Dispose();

                using (var paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Fill;
                    paint.IsAntialias = true;
                    paint.Color = SKColor.Parse("#676a69");
                    paint.TextAlign = SKTextAlign.Center;
                    paint.TextSize = progressUtils.getFactoredHeight(valueTextSize);
                    paint.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

                    // The text's Y position is measured from the canvas top and is not shifted by
                    // the top padding that offsets the arc.
                    canvas.DrawText(Convert.ToInt32(viewModel.BatteryTestModel.SOH).ToString() + "%", gaugeCenter, gaugeWidthHeightFactored + progressUtils.getFactoredHeight(progressValueSize), paint);
                }

                using (var paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Fill;
                    paint.IsAntialias = true;
                    paint.Color = SKColor.Parse("#676a69");
                    paint.TextAlign = SKTextAlign.Center;
                    paint.TextSize = progressUtils.getFactoredHeight(unitTextSize);
                    canvas.DrawText("Health index SOH", gaugeCenter, gaugeWidthHeightFactored + progressUtils.getFactoredHeight(progressUnitSize), paint);
                }

                using (var paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Fill;
                    paint.IsAntialias = true;
                    paint.Color = SKColor.Parse("#e2797a");
                    paint.TextAlign = SKTextAlign.Center;
                    paint.TextSize = progressUtils.getFactoredHeight(miniGoalTextSize);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only a message exactly equal to "Success" continues. Anything else is shown as an alert,
        /// and thrown exceptions, including ones from the upload, surface as alerts at the end.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            var vm = BindingContext as BatteryTestViewModel;
            try
            {
                // The loading overlay is disposed when the using block ends, including when an
                // exception leaves it.
                using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                {

                    await Task.Delay(200);
                    var resp = await DependencyService.Get<IBleFunctions>().BatteryTest();
                    if (resp.message == "Success")
                    {
                        // Assigned before ObjActivation so that the animation and the gauge text
                        // use the new SOH.
                        viewModel.BatteryTestModel = resp;

                        var serializeObj = JsonConvert.SerializeObject(resp);
                        // Each successful test overwrites the JSON stored under
                        // "batteryresultdata".
                        Xamarin.Essentials.Preferences.Set("batteryresultdata", serializeObj);
                        if (!String.IsNullOrEmpty(resp.Hint))
                        {
                            vm.IsBtnVisible = true;
                            // Not awaited, so the upload continues while the hint alert is open.
                            DisplayAlert("Alert!", resp.Hint, "Ok");
                        }
                        viewModel.IsBtnVisible = true;
                        await ObjActivation();

                        // Each reading is sent as text with its unit appended, for example Voltage
                        // "12.6" becomes "12.6V"; CCA gets no unit. These five rows always carry
                        // status "Ok".
                        var StartPostReq = new BatteryAnalyzerPostModel()
                        {
                            analyzer_type = "Battery Test",
                            pid_info = PidInfos,
                            precondition = PreConditions,
                            battery_analyzer = new List<BatteryAnalyzer>()
                            {
                                new BatteryAnalyzer(){
                                    parameter="Voltage",
                                    vehicle_value = resp.Voltage + "V",
                                    status = "Ok",
                                },
                                new BatteryAnalyzer(){
                                    parameter="CCA",
                                    vehicle_value = resp.CCA,
                                    status = "Ok",
                                },
                                new BatteryAnalyzer(){
                                    parameter="Internal Resistance",
                                    vehicle_value = resp.InrRes + "mOhm",
                                    status = "Ok",
                                },
                                new BatteryAnalyzer(){
                                    parameter="SOC",
                                    vehicle_value = resp.SOC + "%",
                                    status = "Ok",
                                },
                                new BatteryAnalyzer(){
                                    parameter="SOH",
                                    vehicle_value = resp.SOH + "%",
                                    status = "Ok",
                                },
                            }
                        };
                        // The Test Status row is added only when status text exists. Its status is
                        // "Ok" when the image name contains "right" and "Not Ok" otherwise.
                        if (!String.IsNullOrEmpty(resp.BattryStatusTxt))
                        {
                            viewModel.BatteryStatusText = resp.BattryStatusTxt;
                            viewModel.BatteryStatusImage = resp.BattryStatusImg;

                            StartPostReq.battery_analyzer.Add(new BatteryAnalyzer()
                            {
                                parameter = "Test Status",
                                vehicle_value = resp.BattryStatusTxt,
                                status = resp.BattryStatusImg.Contains("right") ? "Ok" : "Not Ok",
                            });
                        }

                        // The server reply is compared against lowercase "success", unlike the
                        // capitalised test message above.
                        var resption = await apiServices.SendBatteryAnalyzerData(StartPostReq, App.SessionId);
                        if (resption.message == "success")
                        {
                            vm.IsBtnVisible = true;
                            // The report and back buttons appear only when the view model's
                            // lastpriority is set. lastpage then stays true, because nothing here
                            // resets it.
                            if(vm.IsBtnVisible && vm.lastpriority) { 
                                btn_generatereport.IsVisible = true;
                                btn_ok_back.IsVisible = true;
                                vm.lastpage = true;
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Error while sending data to server\n" + resption.message, "Alert!", "Ok");
                        }
                        // This runs whether or not the upload succeeded; once lastpage is true,
                        // the continue button stays hidden on later runs.
                        if (vm.lastpage == true)
                        {
                            btn_continuepage.IsVisible = false;
                        }
                        else
                        {
                            btn_continuepage.IsVisible = true;
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(resp.message, "Alert!", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(ex.Message, "Alert!", "Ok");
            }
        }

        /// <summary>
        /// Each StepPid becomes one row: the description, the current value joined to its unit, and
        /// "Ok" only when statusImage is exactly "ic_true.png". Null or empty inputs produce empty
        /// lists rather than null, so each post carries both lists.
        /// </summary>
        private void GetPrecondPayload(ObservableCollection<StepPid> PreConditionResultList,
            ObservableCollection<StepPid> PidInfoList)
        {
            try
            {
                PreConditions = new List<BatteryAnalyzer>();
                if (PreConditionResultList != null && PreConditionResultList.Any())
                {
                    foreach (var d in PreConditionResultList)
                    {
                        PreConditions.Add(new BatteryAnalyzer()
                        {
                            parameter = d.description,
                            vehicle_value = d.current_value + d.unit,
                            status = d.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        });
                    }
                }
                // Built after PreConditions, so an exception in the first loop leaves this list
                // null, and the error is swallowed.
                PidInfos = new List<BatteryAnalyzer>();
                if (PidInfoList != null && PidInfoList.Any())
                {
                    foreach (var d in PidInfoList)
                    {
                        PidInfos.Add(new BatteryAnalyzer()
                        {
                            parameter = d.description,
                            vehicle_value = d.current_value + d.unit,
                            status = d.statusImage == "ic_true.png" ? "Ok" : "Not Ok"
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
