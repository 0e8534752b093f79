/*
 * Gathers the statistics for programming one node: total ticks, security access, the secondary
 * bootloader download, each memory erase, each module download, PBL approval and the dependency
 * check. The constructor takes every part at once. The collections are read-only wrappers supplied
 * by the caller, and any argument passed as null stays null.
 */
using System;
using System.Collections.ObjectModel;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class ProgrammingStepNodeStatistics
    {
        internal ProgrammingStepNodeStatistics(Int64 totalTicks, SecurityStatistics security, ModuleDownloadStatistics secondaryBootloader, ReadOnlyCollection<MemoryEraseStatistics> memoryErases, ReadOnlyCollection<ModuleDownloadStatistics> moduleDownloads, PblApprovalStatistics pblApprovalStatistics, CheckProgrammingDependenciesStatistics checkProgrammingDependencies)
        {
            this.TotalTicks = totalTicks;
            this.Security = security;
            this.SecondaryBootloader = secondaryBootloader;
            this.MemoryErases = memoryErases;
            this.ModuleDownloads = moduleDownloads;
            this.PblApprovalStatistics = pblApprovalStatistics;
            this.CheckProgrammingDependencies = checkProgrammingDependencies;
        }

        public Int64 TotalTicks { get; private set; }
        public SecurityStatistics Security { get; private set; }
        public ModuleDownloadStatistics SecondaryBootloader { get; private set; }
        public ReadOnlyCollection<MemoryEraseStatistics> MemoryErases { get; private set; }
        public ReadOnlyCollection<ModuleDownloadStatistics> ModuleDownloads { get; private set; }
        public PblApprovalStatistics PblApprovalStatistics { get; private set; }
        /// <summary>
        /// Unlike the other parts, this one has an internal setter, so assembly code can attach or
        /// replace the dependency check result after the node statistics are built.
        /// </summary>
        public CheckProgrammingDependenciesStatistics CheckProgrammingDependencies { get; internal set; }
    }
}
