/*
 * Runs battery-analyser checks from the health-checkup job card. Each test replays the Connect
 * script through Run, adds the steps of one test and, in most tests, opens this year's history,
 * then reads values from the screen transcript. Volts pulls a voltage out of a row in either of
 * the two layouts the pages use. Starter-motor, waveform and live values are checked against
 * ranges rather than exact numbers. GenerateReportWritesThePdf also polls the temporary session
 * folders on a second task, because the written report is only on disk while the session runs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    public class BatteryAnalyserTests
    {
        /// <summary>
        /// From the start to the vehicle page of the battery-analyser job card, connected to the analyser.
        /// </summary>
        private static readonly string[] Connect =
        {
            "type txtUserId TX1001", "tap Sign In", "tap menu", "tap Vehicle Health Checkup",
            "pick gen/2026-12-16/161226062001/000002", "wait 2", "pick Battery Analyser BA-100"
        };

        /// <summary>
        /// Picks the current year, so History finds the results just recorded whatever year the
        /// test runs in.
        /// </summary>
        private static readonly string[] History = { "tap History", "pick " + DateTime.Now.Year };

        [Fact]
        public void ConnectsToTheAnalyserAndShowsItsFirmware()
        {
            var screen = AppSession.Run(Connect);

            // The device list after the last wait names the analyser together with its hardware
            // address.
            Assert.Contains("Battery Analyser BA-100 | 5C:F2:86:4A:19:C3", AppSession.From(screen, "> wait 2", last: true));
            var vehicle = AppSession.From(screen, "> pick Battery Analyser BA-100", last: true);
            Assert.Contains("(BS6Page)", vehicle);
            Assert.Contains("V1.2.0", vehicle);
            Assert.Contains("[button] Vehicle Checkup", vehicle);
        }

        [Fact]
        public void BatteryTestShowsTheBatteryAndKeepsItInTheHistory()
        {
            var screen = Run("tap Vehicle Checkup", "tap Vehicle Health Test", "tap Battery Test", "tap Continue", "tap OK",
                "tap Continue", "tap OK", "tap TEST", "wait 2", "back", History[0], History[1]);

            // The live state of charge is shown as a row with its unit set apart.
            Assert.Contains("State of charge | 78 | %", screen);
            var result = AppSession.From(screen, "> wait 2", last: true);
            Assert.Contains("Good Battery", result);
            Assert.Contains("590A", result);
            Assert.Contains("12.54V", result);
            // The history entry repeats the health figure and status of the test just run.
            var history = AppSession.From(screen, "> " + History[1], last: true);
            Assert.Contains("- SOH | 82%", history);
            Assert.Contains("- Test Status | Good Battery", history);
        }

        [Fact]
        public void StarterMotorTestRecordsTheCrankingDip()
        {
            var screen = Run("tap Vehicle Checkup", "tap Vehicle Health Test", "tap Starter Motor Test", "tap Continue", "tap OK",
                "tap Start", "wait 5", "tap Stop", "wait 3", "back", History[0], History[1]);

            var history = AppSession.From(screen, "> " + History[1], last: true);
            Assert.Contains("Starter Motor Test", history);
            // Volts takes the first row of that name in the history slice.
            var minimum = Volts(history, "Minimum Voltage");
            var maximum = Volts(history, "Maximum Voltage");
            Assert.InRange(minimum, 6, 10.5);
            Assert.InRange(maximum, 13.5, 14.5);
            // Formatted with two decimals and a dot, the history's minimum must appear on the page
            // shown at Stop, so the recorded dip is the one that was displayed.
            Assert.Contains(minimum.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), AppSession.From(screen, "> tap Stop", last: true));
        }

        [Fact]
        public void AlternatorTestShowsTheChargingVoltages()
        {
            var screen = Run("tap Vehicle Checkup", "tap Vehicle Health Test", "tap Alternator Test", "tap Continue", "tap OK",
                "tap Continue", "tap OK", "tap TEST", "wait 3", "tap OK", "wait 2", "back", History[0], History[1]);

            var result = AppSession.From(screen, "> wait 2", last: true);
            Assert.Contains("14.06V", result);
            Assert.Contains("13.99V", result);
            Assert.Contains("Charging System Normal", result);
            var history = AppSession.From(screen, "> " + History[1], last: true);
            Assert.Contains("- Loaded Voltage | 13.99V", history);
            Assert.Contains("- Test Status | Charging System Normal", history);
        }

        [Fact]
        public void WaveTestSendsTheVoltageRange()
        {
            var screen = Run("tap Vehicle Checkup", "tap Waveform Vehicle Value", "tap Continue", "tap Start", "wait 5", "tap Stop",
                "tap OK", "back", "back", History[0], History[1]);

            // Stop both ends the capture and sends its range to the server.
            Assert.Contains("Data sent to server successfully", AppSession.From(screen, "> tap Stop", last: true));
            var history = AppSession.From(screen, "> " + History[1], last: true);
            Assert.Contains("Waveform Vehicle Value", history);
            // The waveform's range is held to the same bounds as the starter-motor test.
            Assert.InRange(Volts(history, "Minimum Voltage"), 6, 10.5);
            Assert.InRange(Volts(history, "Maximum Voltage"), 13.5, 14.5);
        }

        [Fact]
        public void NewJobCardTakesItsBatteryAndTheVehicleParametersFollowTheVoltage()
        {
            // A job card for one battery, then a second session of it for another; the analyser tests the second one's.
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Vehicle Health Checkup", "tap ic_add", "pick VDE 3718 BS6",
                "tap Select Model..", "wait 2", "pick VDE 3718 BS6", "type txtRegNo MH12AB1234", "type txtChassisNo MAT448123KZA54321", "type txtEngineNo ENG7788",
                "type txtVehModel VDE 3718", "type txtKMSCoveredNo 120500", "type txtComplaints Battery weak", "tap Battery Name", "pick EXIDE MHD1500",
                "tap Battery Voltage", "pick 12V", "tap Battery Position", "pick In-Vehicle", "tap Battery Type", "pick Ordinary Battery", "tap Continue",
                "back", "tap Battery Name", "pick Amron 75D31R", "tap Battery Voltage", "pick 24V", "tap Continue", "wait 2", "pick Battery Analyser BA-100",
                // The engine is started for the waveform, and runs on.
                "tap Vehicle Checkup", "tap Waveform Vehicle Value", "tap Continue", "tap Start", "wait 3", "tap Stop", "tap OK", "back", "back", "back",
                "tap Vehicle Parameter", "tap Continue", "tap OK", "pick Voltage#1", "pick Maximum Voltage", "pick Minimum Voltage", "tap Continue",
                "tap PlayPauseItem", "wait 5", "tap PlayPauseItem",
                // A recording is stopped after the network has gone.
                "tap RecordingItem", "wait 2", "network off", "tap RecordingItem", "wait 2");

            // The first Continue, after the battery details, leads to the device list.
            Assert.Contains("(BluetoothDevicesListPage)", AppSession.After(screen, "> tap Continue"));
            // The first back returns to the saved job card: the first battery's name is read-only,
            // and its rated value is filled in and disabled.
            var first = AppSession.After(screen, "> back");
            Assert.Contains("[entry] BattName (Battery Name) (read-only): EXIDE MHD1500", first);
            Assert.Contains("[entry] RatedValue (Rated Value) (disabled): 785", first);
            // The check-up page names 24V, the voltage chosen for the second battery, not the 12V
            // of the first.
            Assert.Contains("Vehicle Check Up (24V)", AppSession.After(screen, "> tap Vehicle Checkup"));
            var parameters = AppSession.From(screen, "> tap Vehicle Parameter");
            // Continue with no parameter picked is refused with a message.
            Assert.Contains("Please select any parameter", AppSession.After(parameters, "> tap Continue"));
            // The slice after the second play/pause tap holds the values read while playing.
            var values = AppSession.After(screen, "> tap PlayPauseItem", last: true);
            var voltage = Volts(values, "Voltage");
            var maximum = Volts(values, "Maximum Voltage");
            var minimum = Volts(values, "Minimum Voltage");
            // With the engine running on the 24V battery, the live voltage is expected between 26
            // and 29.
            Assert.InRange(voltage, 26, 29);
            // Maximum and minimum must bracket the live voltage and differ from each other, so
            // they were updated during the five seconds of play.
            Assert.True(minimum <= voltage && voltage <= maximum && minimum < maximum, "Maximum and minimum did not follow the voltage: " + values);
            // Turning the network off raises no internet warning on this page.
            Assert.DoesNotContain("Please check Internet Connection", AppSession.From(screen, "> network off"));
            var stopped = AppSession.After(screen, "> wait 2", last: true);
            // After the recording is stopped offline, the page stays on the parameter values and
            // shows the recording button with its recording icon.
            Assert.Contains("=== <- Parameter Values (VehicleParaValuePage) ===", stopped);
            Assert.Contains("[button] RecordingItem (ic_recording.png)", stopped);
        }

        [Fact]
        public async Task GenerateReportWritesThePdf()
        {
            // The session's data folder goes when it ends, so the reports are read while it runs.
            var reports = new ConcurrentDictionary<string, byte[]>();
            string screen;
            using (var stop = new CancellationTokenSource())
            {
                var reader = Task.Run(() =>
                {
                    while (!stop.IsCancellationRequested)
                    {
                        // Reading a file still being written, or a folder being removed, can
                        // throw; DirectoryNotFoundException and the other IOException cases are
                        // caught, and the scan tries again after the sleep.
                        try
                        {
                            // Scans every temp folder named beldaren-test-* and takes its
                            // Documents subfolder where one exists.
                            foreach (var folder in Directory.GetDirectories(Path.GetTempPath(), "beldaren-test-*").Select(d => Path.Combine(d, "Documents")).Where(Directory.Exists))
                            {
                                foreach (var file in Directory.GetFiles(folder, "*.pdf"))
                                {
                                    reports[file] = File.ReadAllBytes(file);
                                }
                            }
                        }
                        catch (IOException)
                        {
                        }

                        Thread.Sleep(100);
                    }
                });
                screen = Run("tap Vehicle Checkup", "tap Vehicle Health Test", "tap Battery Test", "tap Continue", "tap OK",
                    "tap Continue", "tap OK", "tap TEST", "wait 2", "tap Generate Report", "wait 2");
                // Cancelled only after Run returns, so the poller watches the folder for the whole
                // session; awaiting it keeps the dictionary unchanged during the asserts.
                stop.Cancel();
                await reader;
            }

            // Group 1 is the full path of the opened Battery Test Report, with its 8-digit and
            // 6-digit stamp, and matches the poller's keys.
            var opened = Regex.Match(AppSession.From(screen, "> tap Generate Report", last: true), @"\[open file\] (.*Battery Test Report \d{8}_\d{6}\.pdf)");
            Assert.True(opened.Success, "no report was opened");
            Assert.True(reports.TryGetValue(opened.Groups[1].Value, out var pdf), "the report was not written");
            // A PDF file starts with the bytes "%PDF".
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        }

        private static string Run(params string[] commands)
        {
            // Connect comes first, so every test starts at the vehicle page.
            return AppSession.Run(Connect.Concat(commands).ToArray());
        }

        /// <summary>
        /// The volts of a row "- name | 12.34V" (or, with its unit apart, "- name | 12.34 | V") of the screen.
        /// </summary>
        private static double Volts(string screen, string name)
        {
            // The optional " | " lets the unit stand apart: "- Minimum Voltage | 9.87V" gives 9.87
            // and "- Voltage | 27.10 | V" gives 27.10. The leading "- " keeps "Voltage" from
            // matching "- Maximum Voltage", and the first matching row wins.
            var row = Regex.Match(screen, "- " + name + @" \| (\d+\.\d+)( \| )?V");
            Assert.True(row.Success, name + " is not shown");
            // Invariant culture reads the dot as the decimal separator on any locale.
            return double.Parse(row.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
