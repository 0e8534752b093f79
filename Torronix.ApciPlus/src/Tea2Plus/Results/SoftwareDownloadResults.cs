/*
 * Results of a Tea2Plus software download. ProgrammingResults holds, for one phase, the result of
 * each node and the errors of the pre- and post-programming steps; SoftwareDownloadResults joins
 * the bootloader phase (BootloaderResults) and the software phase (the results themselves). A
 * statistics report lists per node the time each programming step took.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Statistics;

namespace Torronix.ApciPlus.Tea2Plus.Results
{
    public class PreProgrammingResult : IPreProgrammingResult
    {
        public PreProgrammingResult(IEnumerable<Exception> errors)
        {
            // A null sequence becomes an empty list. Errors is a mutable IList, so callers can
            // still add to it.
            Errors = new List<Exception>(errors ?? Enumerable.Empty<Exception>());
        }

        public IList<Exception> Errors { get; }
    }

    public class PostProgrammingResult : IPostProgrammingResult
    {
        public PostProgrammingResult(IEnumerable<Exception> errors)
        {
            Errors = new List<Exception>(errors ?? Enumerable.Empty<Exception>());
        }

        public IList<Exception> Errors { get; }
    }

    public class ProgrammingResults : IProgrammingResults
    {
        private readonly List<ISoftwareDownloadNodeResult> results;

        public ProgrammingResults(IEnumerable<ISoftwareDownloadNodeResult> results, IPreProgrammingResult preProgrammingResult, IPostProgrammingResult postProgrammingResult)
        {
            // Null node results become an empty list. The pre- and post-programming results are
            // stored as given and may stay null.
            this.results = new List<ISoftwareDownloadNodeResult>(results ?? Enumerable.Empty<ISoftwareDownloadNodeResult>());
            PreProgrammingResult = preProgrammingResult;
            PostProgrammingResult = postProgrammingResult;
        }

        public int Count => results.Count;

        public ISoftwareDownloadNodeResult this[int index] => results[index];

        /// <summary>
        /// Results without a NodeId are skipped. The first match wins, and null is returned when no
        /// result has the id.
        /// </summary>
        public ISoftwareDownloadNodeResult this[INodeId nodeId] => results.FirstOrDefault(r => r.NodeId != null && r.NodeId.Equals(nodeId));

        public bool Contains(INodeId nodeId)
        {
            return results.Any(r => r.NodeId != null && r.NodeId.Equals(nodeId));
        }

        public IPostProgrammingResult PostProgrammingResult { get; }

        public IPreProgrammingResult PreProgrammingResult { get; }

        /// <summary>
        /// A software download changes nothing in the vehicle model.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
        }

        /// <summary>
        /// One line per node and measured step, times in milliseconds.
        /// </summary>
        public IEnumerable<string> CreateStatisticsReport()
        {
            // The report is built eagerly into a list, so it reflects the statistics at the time
            // of the call.
            var lines = new List<string>();
            // OfType keeps only the concrete SoftwareDownloadNodeResult. Any other
            // ISoftwareDownloadNodeResult gets no line at all, not even the status line.
            foreach (SoftwareDownloadNodeResult result in results.OfType<SoftwareDownloadNodeResult>())
            {
                ProgrammingStepNodeStatistics statistics = result.Statistics;
                // Each node starts with a status line: "OK" when Error is null, otherwise the
                // error's message.
                lines.Add(string.Format(CultureInfo.InvariantCulture, "Node {0}: {1}", result.NodeId, result.Error == null ? "OK" : result.Error.Message));
                // A node without statistics contributes only its status line.
                if (statistics == null)
                {
                    continue;
                }

                lines.Add(Line("  Total", statistics.TotalTicks));
                if (statistics.Security != null)
                {
                    lines.Add(Line("  Security access", statistics.Security.SecurityAccessTicks));
                    lines.Add(Line("  Write fingerprint", statistics.Security.WriteFingerprintTicks));
                }

                if (statistics.SecondaryBootloader != null)
                {
                    lines.Add(Line("  Secondary bootloader", statistics.SecondaryBootloader.TotalTicks));
                }

                // A null MemoryErases list counts as empty. The identifier prints as two hex
                // digits and the address as eight; for example, identifier 1 at 0x8000 gives
                // "Erase 0x01:0x00008000".
                foreach (MemoryEraseStatistics erase in statistics.MemoryErases ?? Enumerable.Empty<MemoryEraseStatistics>())
                {
                    lines.Add(Line(string.Format(CultureInfo.InvariantCulture, "  Erase 0x{0:X2}:0x{1:X8} ({2} bytes)", erase.MemoryIdentifier, erase.Address, erase.Size), erase.Ticks));
                }

                foreach (ModuleDownloadStatistics module in statistics.ModuleDownloads ?? Enumerable.Empty<ModuleDownloadStatistics>())
                {
                    // When Software is null, the ?. yields null and the line reads "Module : ..."
                    // with no name.
                    lines.Add(Line(string.Format(CultureInfo.InvariantCulture, "  Module {0}", module.Software?.ModuleType), module.TotalTicks));
                    // Blocks is iterated directly with no null fallback, so each module must carry
                    // a Blocks sequence.
                    foreach (BlockTransferStatistics block in module.Blocks)
                    {
                        lines.Add(Line(string.Format(CultureInfo.InvariantCulture, "    Block 0x{0:X8} ({1} bytes, {2} requests, {3} resent)", block.Address, block.Size,
                                                     block.TransferDataServiceCount, block.TransferDataServiceResendCount), block.TotalTicks));
                    }

                    if (module.CheckDownloadOfModule != null)
                    {
                        lines.Add(Line("    Check download", module.CheckDownloadOfModule.Ticks));
                    }
                }

                if (statistics.PblApprovalStatistics != null)
                {
                    lines.Add(Line("  Bootloader approval", statistics.PblApprovalStatistics.Ticks));
                }

                if (statistics.CheckProgrammingDependencies != null)
                {
                    lines.Add(Line("  Check programming dependencies", statistics.CheckProgrammingDependencies.Ticks));
                }
            }

            return lines;
        }

        private static string Line(string what, long ticks)
        {
            // The statistics are in TimeSpan ticks of 100 ns. For example, 25,000 ticks becomes
            // 2.5 and prints "2.5 ms", with a dot because of the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1} ms", what, TimeSpan.FromTicks(ticks).TotalMilliseconds);
        }

        public IEnumerator<ISoftwareDownloadNodeResult> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SoftwareDownloadResults : ISoftwareDownloadResults
    {
        private readonly ProgrammingResults softwareResults;

        /// <summary>
        /// Either phase may be missing (null); a missing software phase reads as no node results.
        /// </summary>
        public SoftwareDownloadResults(ProgrammingResults bootloaderResults, ProgrammingResults softwareResults)
        {
            BootloaderResults = bootloaderResults;
            this.softwareResults = softwareResults ?? new ProgrammingResults(null, null, null);
        }

        public IProgrammingResults BootloaderResults { get; }

        public int Count => softwareResults.Count;

        public ISoftwareDownloadNodeResult this[int index] => softwareResults[index];

        public ISoftwareDownloadNodeResult this[INodeId nodeId] => softwareResults[nodeId];

        public bool Contains(INodeId nodeId)
        {
            return softwareResults.Contains(nodeId);
        }

        public IPostProgrammingResult PostProgrammingResult => softwareResults.PostProgrammingResult;

        public IPreProgrammingResult PreProgrammingResult => softwareResults.PreProgrammingResult;

        public void Fill(IVehicle vehicle)
        {
        }

        public IEnumerable<string> CreateStatisticsReport()
        {
            // Bootloader lines appear only when that phase exists, under a "Bootloader phase"
            // heading. The software lines follow with no heading of their own.
            IEnumerable<string> bootloader = BootloaderResults == null
                                                 ? Enumerable.Empty<string>()
                                                 : new[] { "Bootloader phase" }.Concat(BootloaderResults.CreateStatisticsReport());
            // ToList fixes the combined report when it is called instead of re-running both
            // reports on each enumeration.
            return bootloader.Concat(softwareResults.CreateStatisticsReport()).ToList();
        }

        public IEnumerator<ISoftwareDownloadNodeResult> GetEnumerator()
        {
            return softwareResults.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
