/*
 * The Tea2 (J1587) software download: has the driver write the software package into its ECU at
 * the programming bus speed (up to that speed; DontCare lets the driver choose) and follows the
 * driver's progress until the download is done; a package whose parameters were patched in the
 * driver is written from the driver's patch block, which is cleared afterwards. With
 * DisableBroadcast the broadcast messages of all nodes are stopped during the download and
 * resumed afterwards. A started download is not
 * interrupted (an ECU left half-programmed has no software): CancelAsync only makes the completion
 * report Cancelled. The time of the download is measured in Monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2
{
    public class SoftwareDownload : ISoftwareDownload
    {
        private const int ProgressIntervalMs = 250;
        private const int StartPoint = 0;
        private const int EndPoint = 1;
        private const int DownloadMeasurement = 0;

        private readonly CommandThread thread = new CommandThread("Tea2 software download");
        private readonly object sync = new object();
        private SoftwareDownloadProgress lastProgress = new SoftwareDownloadProgress(new ApciDef.ProgressStruct());

        public SoftwareDownload(IConnection connection)
        {
            Connection = connection;
            Priority = CommandThread.LowestPriority;
            var monitor = new TimeMonitor(2, 1, "Tea2 software download");
            monitor.SetName(DownloadMeasurement, "Download", StartPoint, EndPoint);
            Monitor = monitor;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public SoftwarePackage SoftwarePackage { get; set; }

        public ProgrammingBusSpeed ProgrammingBusSpeed { get; set; }

        public IFingerprint Fingerprint { get; set; }

        /// <summary>
        /// Stops the broadcast messages of all nodes while the software is downloaded.
        /// </summary>
        public bool DisableBroadcast { get; set; }

        public ITimeMonitor Monitor { get; }

        public event SoftwareDownloadAsyncCompletedEvent AsyncOpCompleted;

        public event SoftwareDownloadProgressChangedEvent ProgressChanged;

        public ISoftwareDownloadResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new SoftwareDownloadAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        public SoftwareDownloadProgress GetProgress()
        {
            lock (sync)
            {
                return lastProgress;
            }
        }

        private ISoftwareDownloadResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            if (SoftwarePackage == null)
            {
                throw new InvalidOperationException("The software download has no software package.");
            }

            ApciDef.ComProps comProps = CommandService.GetComProps(Connection);
            byte[] mids = DisableBroadcast ? (service.GetAllMids(comProps, null, null) ?? new ApciDef.MidInfo[0]).Select(m => m.mid).ToArray() : new byte[0];
            var statistics = new SoftwareDownloadStatistics { StartTime = DateTime.Now };
            Monitor.Clock(StartPoint);
            foreach (byte mid in mids)
            {
                service.DisableBroadcast(mid, comProps);
            }

            try
            {
                ApciDef.State state = SoftwarePackage.Patched
                                          ? service.WritePatchBlockEx(comProps, Tea2Parameters.ToApciFingerprint(Fingerprint), MaxBaudrate(ProgrammingBusSpeed))
                                          : service.WriteBlockEx(SoftwarePackage.Content, comProps, Tea2Parameters.ToApciFingerprint(Fingerprint), MaxBaudrate(ProgrammingBusSpeed));
                while (state != ApciDef.State.AlreadyProgrammed)
                {
                    ApciDef.Progress progress = service.CheckWriteBlockProgressEx(out ApciDef.ProgressStruct progressStruct);
                    var current = new SoftwareDownloadProgress(progressStruct);
                    lock (sync)
                    {
                        lastProgress = current;
                    }

                    statistics.Baudrate = current.Baudrate;
                    statistics.Retries = Math.Max(statistics.Retries, current.Retry);
                    ProgressChanged?.Invoke(this, new SoftwareDownloadProgressChangedArgs(current, userState));
                    if (progress.state == ApciDef.State.Done)
                    {
                        break;
                    }

                    Thread.Sleep(ProgressIntervalMs);
                }
            }
            finally
            {
                if (SoftwarePackage.Patched)
                {
                    service.ClearPatchBlock();
                }

                foreach (byte mid in mids)
                {
                    service.EnableBroadcast(mid, comProps);
                }

                Monitor.Clock(EndPoint);
                Monitor.Add(DownloadMeasurement, StartPoint, EndPoint);
            }

            statistics.EndTime = DateTime.Now;
            return new SoftwareDownloadResults(statistics);
        }

        /// <summary>
        /// The bus speed in bit/s that a ProgrammingBusSpeed names (APCI_BAUDRATE_19200 is 19200);
        /// DontCare gives 0.
        /// </summary>
        private static uint MaxBaudrate(ProgrammingBusSpeed busSpeed)
        {
            Match digits = Regex.Match(busSpeed.ToString(), @"\d+$");
            return digits.Success ? uint.Parse(digits.Value) : 0;
        }
    }

    public class SoftwareDownloadResults : ISoftwareDownloadResults
    {
        public SoftwareDownloadResults(SoftwareDownloadStatistics statistics)
        {
            SoftwareDownloadStatistics = statistics;
        }

        public SoftwareDownloadStatistics SoftwareDownloadStatistics { get; }

        public IEnumerable<string> CreateStatisticsReport()
        {
            yield return $"Start: {SoftwareDownloadStatistics.StartTime:yyyy-MM-dd HH:mm:ss}";
            yield return $"End: {SoftwareDownloadStatistics.EndTime:yyyy-MM-dd HH:mm:ss}";
            yield return $"Duration: {SoftwareDownloadStatistics.EndTime - SoftwareDownloadStatistics.StartTime}";
            yield return $"Baudrate: {SoftwareDownloadStatistics.Baudrate}";
            yield return $"Retries: {SoftwareDownloadStatistics.Retries}";
        }
    }
}
