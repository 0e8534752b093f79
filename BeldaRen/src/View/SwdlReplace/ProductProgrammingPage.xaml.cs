/*
 * Runs one software programming job on a vehicle from this page. On a start tap it reads the
 * vehicle's nodes, then builds a new programming job for them or fetches a cached one, subscribes
 * to the job's observable and starts it. Progress messages move the loader and tick images through
 * four stages, and error or key-cycling messages ask the user and then call Retry or Cancel. The
 * error and completion callbacks read the vehicle again, post a pass or fail flash record with the
 * part numbers from before and after, and on success remove pages from the navigation stack. A
 * one-second timer counts flash_timer from the start tap until a terminal callback or a failed
 * start clears countinue_timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Services;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Services;
using BeldaRen.Model.FlashModel;

namespace BeldaRen.View.SwdlReplace
{
    using Node = Torronix.Apis.Domain.Products.Node;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductProgrammingPage : BasePage
    {
        /// <summary>
        /// The timer reads this flag on each tick. Once it is false, the next tick still adds one
        /// to flash_timer and then returns false, which stops the timer.
        /// </summary>
        public bool countinue_timer;
        /// <summary>
        /// Starts at 1 and gains one per second while the timer runs, so after a 90-second run it
        /// holds about 91. Both flash records send it as flash_duration.
        /// </summary>
        public int flash_timer = 1;
        private readonly IProductProgrammingFactory productProgrammingFactory = new ProductProgrammingFactory();
        private readonly IActivityScheduler activityScheduler;
        private readonly OperationDefinition operationDefinition;
        /// <summary>
        /// When true, the job is fetched by operation id through GetCachedProgramming. When false,
        /// it is built from the full operation definition.
        /// </summary>
        private readonly bool isCached;
        /// <summary>
        /// Stays null until a start tap has read the nodes and created the job. After that it
        /// blocks further starts, and the callbacks use it for Retry and Cancel.
        /// </summary>
        private IProductProgramming productProgramming;
        /// <summary>
        /// Set on the first tap and cleared only by the start handler's catch block. A start that
        /// failed before the job was created can therefore be tried again with another tap.
        /// </summary>
        private bool isStarting;
        private ApiServices apiServices = new ApiServices();
        /// <summary>
        /// Decides how many pages are removed after a successful run. "BlankECU" and "ChassisId"
        /// have their own counts, and any other value takes the default.
        /// </summary>
        string EcuType = string.Empty;
        /// <summary>
        /// Passed unchanged to both factory methods.
        /// </summary>
        const string partnerId = "XW000002";


        /// <summary>
        /// Only stores the arguments and fills the title, description and recovery labels. No
        /// communication with the vehicle happens until the start button is tapped.
        /// </summary>
        public ProductProgrammingPage(IActivityScheduler scheduler, IServiceFactory serviceFactory, Product vdaProduct, Product physicalProduct, OperationDefinition operationDefinition, string operationDescription, bool withRecovery, User user, string title, bool isCached, string ECUType)
            : base(serviceFactory, vdaProduct, user, physicalProduct)
        {
            try
            {
                InitializeComponent();
                EcuType = ECUType;
                this.txtTitle.Text = title;
                this.activityScheduler = scheduler;
                this.isCached = isCached;
                productProgrammingDescriptionLabel.Text = operationDescription;
                // withRecovery only picks this label text here. It is not passed to the factory.
                recoverableStatus.Text = withRecovery ? "WITH RECOVERY" : "NO RECOVERY";
                this.operationDefinition = operationDefinition;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Returns as soon as the job has been started. All later results arrive through the three
        /// observable callbacks, and any exception during node reading, job creation or
        /// subscription ends up in the outer catch block.
        /// </summary>
        private async void btnProgrammingStart_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This check sits before StartTimer, so a second tap, even while the nodes are
                // still being read, neither starts another timer nor restarts programming.
                if (this.productProgramming != null || isStarting)
                {
                    return;
                }
                isStarting = true;
                // The timer starts before the nodes are read, so the reported duration includes
                // the time spent reading nodes.
                StartTimer();
                Working = true;
                grdMain.IsVisible = true;
                WorkingStatusText = $"Reading nodes from {vdaProduct.ProductId.ChassisId}...";

                // Reads a fresh copy of the vehicle's nodes. This copy drives job creation and the
                // part number taken before flashing.
                var readProduct = await GetPhysicalProduct();
                // Takes the application software part number of the node whose id equals
                // App.ecu_id. If that node or its module is missing, the null-conditional
                // operators store null.
                App.before_flash_sw_part_no = readProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == App.ecu_id)?.Modules.FirstOrDefault(x => x.Type == ModuleType.AppSoftware)?.PartNumber;

                if (!isCached)
                {
                    productProgramming = productProgrammingFactory.CreateProductProgramming(activityScheduler, partnerId, operationDefinition, ServiceFactory.Log, ServiceFactory.ProductService, ServiceFactory.FileDownloader, ServiceFactory.FileRepository, readProduct);
                }
                else
                {
                    productProgramming = productProgrammingFactory.GetCachedProgramming(activityScheduler, partnerId, operationDefinition.OperationId, ServiceFactory.Log, ServiceFactory.ProductService, ServiceFactory.FileDownloader, ServiceFactory.FileRepository, readProduct);
                }

                // The three callbacks handle each message, a terminal error and completion.
                // Subscribing before ExecuteAsync lets the handlers receive messages from the very
                // start of the run.
                productProgramming.Observable.Subscribe(
                    async x =>
                    {
                        // The three type checks below are separate ifs, not an else chain, so each
                        // message is tested against all three.
                        var progress = x as ProgressResponse;
                        if (progress != null)
                        {
                            // All UI changes run inside BeginInvokeOnMainThread because the
                            // observable callback is not tied to the UI thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    Working = false;
                                    GrdTxt.IsVisible = true;
                                    // Disabled once the first progress message arrives, so the
                                    // button cannot be tapped again during the run.
                                    btnProgrammingStart.IsEnabled = false;
                                    // Maps progress from 0–100 to the 0–1 range that ProgressTo
                                    // expects. For example, a message with state Running and
                                    // Progress 45 animates the bar to 0.45 over 800 ms and shows
                                    // "Running 45%".
                                    var adjustedValue = progress.Progress / 100d;
                                    await ProgessBar.ProgressTo(adjustedValue, 800, Easing.CubicOut);
                                    txtProgressBar.Text = progress.State.ToString() + " " + progress.Progress.ToString() + "%";

                                    // Each state hides the loader of the stage before it, shows
                                    // that stage's tick and starts the next loader. Any other
                                    // state changes only the bar and its text.
                                    if (progress.State == ProgrammingState.Initializing)
                                    {
                                        imgROB.IsVisible = false;
                                        loaderROB.IsVisible = true;
                                    }

                                    else if (progress.State == ProgrammingState.DownloadingFiles)
                                    {
                                        imgROB.IsVisible = true;
                                        loaderROB.IsVisible = false;
                                        loaderDS.IsVisible = true;
                                        imgPartDS.IsVisible = false;
                                    }

                                    else if (progress.State == ProgrammingState.CreatingProgrammingJobs)
                                    {
                                        loaderDS.IsVisible = false;
                                        imgPartDS.IsVisible = true;
                                        imgPCUTP.IsVisible = false;
                                        loaderPCUTP.IsVisible = true;
                                    }

                                    else if (progress.State == ProgrammingState.Running)
                                    {
                                        imgPCUTP.IsVisible = true;
                                        loaderPCUTP.IsVisible = false;
                                        loaderCompleted.IsVisible = true;
                                    }

                                }
                                catch (Exception ex)
                                {
                                }

                            });
                        }


                        if (x is ActionErrorResponse)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    var actionErrorResponse = x as ActionErrorResponse;
                                    Working = false;
                                    grdMain.IsVisible = false;
                                    // Returns true for the first option, "Retry", and false for
                                    // "Cancel".
                                    if (await DisplayAlertOnMainThread("Error", "An error occured. Please retry or cancel", "Retry", "Cancel"))
                                    {
                                        productProgramming.Retry();
                                    }
                                    else
                                    {
                                        productProgramming.Cancel();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlertOnMainThread("Error", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
                                }
                            });

                        }

                        if (x is KeyCyclingResponse)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    Working = false;
                                    grdMain.IsVisible = false;
                                    // The alert has a single button, so once it is dismissed the
                                    // job is always retried.
                                    await DisplayAlertOnMainThread("Key Cycling", "Please turn the key off, then on!", "OK");
                                    productProgramming.Retry();
                                }
                                catch (Exception ex)
                                {
                                    DisplayAlert("Error", ex.Message + "\n\n\n" + ex.StackTrace, "Ok");
                                }
                            });
                        }
                    },
                    async x =>
                    {
                        // This is the terminal error callback. The timer stops, and the vehicle is
                        // read again to get the part number after flashing. A failed read is only
                        // logged, and the fail record is still posted with whatever
                        // App.after_flash_sw_part_no already held.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                Working = false;
                                grdMain.IsVisible = false;
                                countinue_timer = false;
                                try
                                {
                                    physicalProduct = await GetPhysicalProduct();
                                    // Needs physicalProduct assigned on the line above, because it
                                    // reads the field.
                                    GetSoftwarePartNumber();
                                }
                                catch (Exception readEx)
                                {
                                    ServiceFactory.Log.Error(readEx.ToString());
                                }

                                List<FlashRecord> flashLogwithEcu = new List<FlashRecord>();
                                flashLogwithEcu.Add(new FlashRecord
                                {
                                    flash_duration = flash_timer,
                                    status = "fail",
                                    before_flash_sw_part_no = App.before_flash_sw_part_no,
                                    after_flash_sw_part_no = App.after_flash_sw_part_no,
                                    chassis_id = ChessisId,
                                    ecu = App.ecu,
                                    vehicle_model = App.vehicle_model,
                                    sub_model = App.sub_model,
                                    model_year = App.model_year
                                });

                                // Posted before the alert appears, so the report does not wait for
                                // the user to dismiss it.
                                apiServices.flash_record(flashLogwithEcu, App.JwtToken, App.SessionId);

                                // Shows the exception that ended the observable.
                                await DisplayAlertOnMainThread("Failed Programming", x.ToString(), "OK");
                            }
                            catch (Exception ex)
                            {
                            }
                        });
                    },
                    async () =>
                    {
                        // This is the completion callback. Every stage shows its tick and the last
                        // loader is hidden, whatever the last progress state was.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            btnProgrammingStart.Text = "Finished";
                            grdMain.IsVisible = false;
                            imgROB.IsVisible = true;
                            imgPartDS.IsVisible = true;
                            imgPCUTP.IsVisible = true;
                            imgCompleted.IsVisible = true;
                            loaderCompleted.IsVisible = false;
                            // Reporting and navigation run only when the user taps OK. If the user
                            // taps Cancel, the page stays open and the result is not reported; the
                            // timer stops either way.
                            countinue_timer = false;
                            if (await DisplayAlertOnMainThread("Product Programming", "Programming completed!", "OK", "Cancel"))
                            {
                                try
                                {
                                    countinue_timer = false;
                                    // Replaces the field with a fresh read after programming. Both
                                    // the chassis check and the part number taken after flashing
                                    // use this read.
                                    physicalProduct = await GetPhysicalProduct();



                                    var json = JsonConvert.SerializeObject(physicalProduct);
                                    // Sets "Blank_EcuAndDifferentChassisId" and stops at the first
                                    // node that has a null chassis id or shares its chassis number
                                    // and series with no other node. "NodesMatched" remains only
                                    // if every node shares its chassis with at least one other
                                    // node. For example, with nodes on chassis A, A and B, the B
                                    // node triggers the blank value. With no nodes, the loop never
                                    // runs and App.ChassisIdDiversion keeps its previous value.
                                    foreach (var item in physicalProduct.Nodes)
                                    {
                                        if (item.ProductId.ChassisId == null)
                                        {
                                            App.ChassisIdDiversion = "Blank_EcuAndDifferentChassisId";
                                            break;
                                        }
                                        else if (
                                        physicalProduct.Nodes.Where(x => x.ProductId.ChassisId != null && x.ProductId.ChassisId.ChassisNumber == item.ProductId.ChassisId.ChassisNumber
                                        && x.ProductId.ChassisId.ChassisSeries == item.ProductId.ChassisId.ChassisSeries).ToList().Count < 2)
                                        {
                                            App.ChassisIdDiversion = "Blank_EcuAndDifferentChassisId";
                                            break;
                                        }
                                        else
                                        {
                                            App.ChassisIdDiversion = "NodesMatched";
                                        }
                                    }

                                    // Stores the part number after flashing, taken from the fresh
                                    // read, for the pass record below.
                                    GetSoftwarePartNumber();

                                    List<FlashRecord> flashLogwithEcu = new List<FlashRecord>();
                                    flashLogwithEcu.Add(new FlashRecord
                                    {
                                        flash_duration = flash_timer,
                                        status = "pass",
                                        before_flash_sw_part_no = App.before_flash_sw_part_no,
                                        after_flash_sw_part_no = App.after_flash_sw_part_no,
                                        chassis_id = ChessisId,
                                        ecu = App.ecu,
                                        vehicle_model = App.vehicle_model,
                                        sub_model = App.sub_model,
                                        model_year = App.model_year
                                    });

                                    apiServices.flash_record(flashLogwithEcu, App.JwtToken, App.SessionId);

                                    // Each loop pass removes the page just below this one.
                                    // "BlankECU" removes two pages, "ChassisId" three and any
                                    // other value one, and then PopAsync removes this page. For
                                    // example, a stack of Home, A, B, C and this page with
                                    // "BlankECU" removes C and B and returns to A. The stack must
                                    // hold enough pages, or the indexing throws and the catch
                                    // block shows the error.
                                    if (EcuType == "BlankECU")
                                    {
                                        for (int i = 1; i < 3; i++)
                                        {
                                            this.Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                        }

                                        await Navigation.PopAsync();
                                    }
                                    else if (EcuType == "ChassisId")
                                    {
                                        for (int i = 1; i < 4; i++)
                                        {
                                            this.Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                        }

                                        await Navigation.PopAsync();
                                    }
                                    else
                                    {
                                        for (int i = 1; i < 2; i++)
                                        {
                                            this.Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                        }

                                        await Navigation.PopAsync();
                                    }
                                }

                                catch (Exception e)
                                {
                                    await DisplayAlert("Error", "Message : " + e.Message + "\n\n\nStack Track : " + e.StackTrace, "Ok");
                                }
                            }
                        });
                    });

                // Not awaited. The handler ends here, and the outcome arrives only through the
                // subscription.
                productProgramming.ExecuteAsync();
            }
            catch (Exception ex)
            {
                // Clearing both flags stops the timer and lets the user tap start again if
                // productProgramming was never assigned.
                isStarting = false;
                countinue_timer = false;
                ServiceFactory.Log.Error(ex.ToString());
                await DisplayAlertOnMainThread("Failed Programming", ex.ToString(), "OK");
            }
        }

        /// <summary>
        /// Reads the physicalProduct field, so callers assign a fresh read to it first. If no node
        /// matches App.ecu_id, the stored value is left unchanged.
        /// </summary>
        public void GetSoftwarePartNumber()
        {
            try
            {
                var node = physicalProduct.Nodes.FirstOrDefault(x => x.NodeId.Id == App.ecu_id);
                if (node != null)
                {
                    App.after_flash_sw_part_no = node.Modules.FirstOrDefault(x => x.Type == ModuleType.AppSoftware).PartNumber;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// This will run when flash start and run till flash complete or fail
        /// </summary>
        private void StartTimer()
        {
            try
            {
                TimeSpan span = TimeSpan.FromSeconds(1);

                countinue_timer = true;
                // The timer is started on the main thread, so its callback updates flash_timer
                // without crossing threads with the UI handlers that read it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.StartTimer(span, () =>
                    {
                        flash_timer++;

                        return countinue_timer; // True = Repeat again, False = Stop the timer
                    });
                });
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Lets background callbacks show a two-button alert. The alert opens on the main thread,
        /// and the returned task completes with true for option1 and false for option2.
        /// </summary>
        Task<bool> DisplayAlertOnMainThread(String title, string message, string option1, string option2)
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                // The continuation passes the user's choice from the alert to the returned task.
                DisplayAlert(title, message, option1, option2).ContinueWith(sender => { tcs.SetResult(sender.Result); });
            });
            return tcs.Task;
        }

        /// <summary>
        /// One-button version. The returned task completes only after the alert is dismissed, so
        /// awaiting it pauses the caller until then.
        /// </summary>
        Task DisplayAlertOnMainThread(String title, string message, string option1)
        {
            var tcs = new TaskCompletionSource<Task>();
            Device.BeginInvokeOnMainThread(() =>
            {
                var t = DisplayAlert(title, message, option1);
                t.ContinueWith(sender => { tcs.SetResult(t); });
            });
            return tcs.Task;
        }

        /// <summary>
        /// Builds a new Product with the same chassis id as the physicalProduct field and fills it
        /// with freshly read nodes. It does not change the field itself.
        /// </summary>
        private async Task<Product> GetPhysicalProduct()
        {
            var physicalProduct = new Product(new ProductId(this.physicalProduct.ProductId.ChassisId));

            var nodes = await ReadNodesFromVehicle();
            foreach (var node in nodes)
            {
                physicalProduct.AddNode(node);
            }

            return physicalProduct;
        }

        /// <summary>
        /// Turns the identifier's observable into a Task. The work runs on the thread pool so that
        /// WaitOne blocks a worker thread instead of the UI thread.
        /// </summary>
        private Task<System.Collections.Generic.List<Node>> ReadNodesFromVehicle()
        {
            return Task.Run(() =>
            {
                var productIdentifier = new ProductIdentifier(this.activityScheduler, ServiceFactory.Log);
                var nodes = new System.Collections.Generic.List<Node>();
                Exception exception = null;
                var autoReset = new AutoResetEvent(false);

                // Each message adds its batch of nodes. The error and completion callbacks both
                // release the wait, and the error callback first records the exception.
                productIdentifier.Observable.Subscribe(
                    x => { nodes.AddRange(x); },
                    ex =>
                    {
                        exception = ex;
                        autoReset.Set();
                    },
                    () =>
                    {

                        autoReset.Set();
                    });
                // Started only after subscribing, so no batch of nodes is missed.
                productIdentifier.ExecuteAsync();

                autoReset.WaitOne();
                autoReset.Dispose();
                if (exception != null)
                {
                    // Throws the observable's error from inside the task, so the caller's await
                    // sees it as an exception.
                    throw exception;
                }
                return nodes;
            });
        }
        /// <summary>
        /// Pops only this page. It does not call Cancel on a running job.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Hides the log panel.
        /// </summary>
        void LogOk_Clicked(object sender, EventArgs e)
        {
            grdLog.IsVisible = false;
        }
    }

}
