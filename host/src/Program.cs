// Stands in for the Android head project (MainActivity): sets up Xamarin.Forms and the platform services, starts the app, runs its screen.
using System;
using System.Linq;
using BeldaRen.Host.Platform;
using BeldaRen.Host.Screen;
using BeldaRen.Host.Services;
using BeldaRen.Interfaces;
using log4net.Appender;
using Torronix.Apis.Logging.Log4Net;
using Torronix.Apis.Security.Jwt;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BeldaRen.Host
{
    /// <summary>
    /// Plays the phone: Xamarin.Forms gets its platform services and system resources, the app's
    /// DependencyService services are registered, the app is created with its sign-in, device id
    /// and log, and its screen is shown as text and used through commands on standard input.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // The phone gives the app a Documents folder (SpecialFolder.MyDocuments, which .NET here reads
            // from XDG_DOCUMENTS_DIR): the one inside its data folder, where the PDF reports go too.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppDataFolder.Path, "Documents")).FullName);
            var mainThread = new MainThread();
            var network = new NetworkActivity();
            Device.PlatformServices = new HostPlatformServices(mainThread);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            RegisterServices();
            // As the Android activity does: the dongle client gets its sockets before any connection.
            Torronix.ApciPlus.ApciPlus.Init(new Android.Content.Context());
            mainThread.Start();

            var logger = new Log4NetManager().GetLogger();
            var log = new Log4NetLog(new Log4NetProvider(logger));
            // As on the phone, the log file lies in the app's own folder, not in one file that every session on this machine appends to.
            var logFile = logger.Logger.Repository.GetAppenders().OfType<FileAppender>().FirstOrDefault();
            if (logFile != null)
            {
                logFile.File = System.IO.Path.Combine(AppDataFolder.Path, "Torronix", "torronix.log");
                logFile.ActivateOptions();
            }

            App.TorronixLogFilePath = logFile?.File ?? string.Empty;

            Dialogs dialogs = null;
            PageLifecycle lifecycle = null;
            ScreenBuilder screen = null;
            mainThread.Invoke(() =>
            {
                dialogs = new Dialogs(mainThread);
                var app = new App(new InMemoryJwtStorage(), new DeviceIdReader(), new LoginStarter(), log);
                if (app.MainPage == null)
                {
                    Console.Error.WriteLine("[host] the app set no main page; its constructor failed");
                }

                lifecycle = new PageLifecycle(app);
                screen = new ScreenBuilder(app, dialogs);
                app.SendStart();
                lifecycle.Sync();
                mainThread.Idle = lifecycle.Sync;
            });

            new Commands(mainThread, network, lifecycle, dialogs, screen).Run();

            // The phone ends the app's process, with the dongle connections' threads still in it.
            Environment.Exit(0);
            return 0;
        }

        static void RegisterServices()
        {
            DependencyService.Register<IGdLocalFile, GdLocalFile>();
            DependencyService.Register<ISaveLocalData, SaveLocalData>();
            DependencyService.Register<ILocalData, LocalData>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<ILocation, Location>();
            DependencyService.Register<IDeviceMacAddress, DeviceMacAddress>();
            DependencyService.Register<IVersionAndBuildNumber, VersionAndBuildNumber>();
            DependencyService.Register<IRemoveIntentData, RemoveIntentData>();
            DependencyService.Register<ILogFile, LogFile>();
            DependencyService.Register<IImage, ImageService>();
            DependencyService.Register<IFile, FileService>();
            DependencyService.Register<IBleFunctions, BleFunctions>();
            DependencyService.Register<IConnectionRP, ConnectionRP>();
        }
    }
}
