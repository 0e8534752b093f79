/*
 * Programs a unit in up to two sequential phases, an optional bootloader download followed by a
 * software download, each one a ProgrammingPhaseOneTask built from its own slice of the download
 * specification. When both phases exist, a check placed between them inspects the finished
 * bootloader phase and records its first error. The new-task handler keeps currentPhase pointing
 * at whichever phase is running, and GetProgress and PopProgressItems read from it. Progress is
 * one 0–10000 figure that gives the first phase a share weighted by the two phases' estimated
 * times. Results from both phases are returned together.
 */
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.Securities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
  class ServerProgrammingTask : SequentialTaskSet
  {
    private readonly ProgrammingPhaseOneTask bootloaderPhase;
    private readonly ProgrammingPhaseOneTask softwaresPhase;
    private readonly ProgrammingPhaseOneTask firstPhase;
    private ProgrammingPhaseOneTask currentPhase;

    /// <summary>
    /// Share of overall progress given to the first phase, out of 10000. It stays 10000 when there
    /// is only one phase, so that phase's progress passes through unchanged.
    /// </summary>
    private long firstPhaseBasisPonts = 10000L;


    internal ServerProgrammingTask(IDiagnosticServices appLayer, ushort sa, bool abortOnNodeError, ISequenceControl sequenceControl, int priority,
      Fingerprint writeFingerprint, IDownloadSpecification specification, bool eraseMemoryOnly, GetKeyForPrimaryBootloaderApproval getKeyForPrimaryBootloaderApproval)
      : base(priority)
    {
      // Only a package whose Bootloader is set can start the bootloader phase, and more than one
      // such package is rejected.
      var bootloaderPackages = specification.Packages.Where(p => p.Value.Bootloader != null).ToArray();
      if (bootloaderPackages.Length > 1)
        throw new InvalidOperationException("Specification must not contain more than one package with a bootloader.");

      // Subscribed before any phase is added, so currentPhase follows each phase as it starts.
      NewTaskEvent += NewTaskHandler;

      if (bootloaderPackages.Any())
      {
        var newSpecification = CreateNewSpecification();

        var package = bootloaderPackages.Single();
        // The bootloader phase gets only the package's Bootloader, keyed by the same node.
        newSpecification.Packages.Add(package.Key, (IProgrammingPackage)package.Value.Bootloader);
        bootloaderPhase = CreateTask(appLayer, sa, abortOnNodeError, sequenceControl, priority, writeFingerprint, eraseMemoryOnly, getKeyForPrimaryBootloaderApproval, newSpecification,
          SoftwareDownloadPhase.Bootloader);
        Add(bootloaderPhase);
      }

      {
        // The software phase takes packages that carry software or a secondary bootloader.
        var bootloaderSoftwareDirectoryPackages = specification.Packages.Where(p => (p.Value.Softwares != null && p.Value.Softwares.Any()) || ((IProgrammingPackage)p.Value).SecondaryBootloader != null).ToArray();
        // The phase is also created when there is no bootloader phase. This guarantees at least
        // one task, so Tasks.First() below always finds one.
        if (bootloaderSoftwareDirectoryPackages.Any() || !(bootloaderPackages.Any()))
        {
          var newSpecification = CreateNewSpecification();

          foreach (var package in bootloaderSoftwareDirectoryPackages)
            newSpecification.Packages.Add(package.Key, (IProgrammingPackage)package.Value);

          softwaresPhase = CreateTask(appLayer, sa, abortOnNodeError, sequenceControl, priority, writeFingerprint, eraseMemoryOnly, getKeyForPrimaryBootloaderApproval,
            newSpecification, SoftwareDownloadPhase.Softwares);

          if (bootloaderPhase != null)
          {
            // Needs both phases to exist, so it runs only after softwaresPhase has been built.
            EstimatePhaseTimes();

            Add(new Cliff<ProgrammingPhaseOneTask>(bootloaderPhase, this.EvaluateBootloaderPhase));
          }

          Add(softwaresPhase);
        }
      }

      // The first added task is the bootloader phase if it exists, otherwise the software phase.
      // GetProgress tells the phases apart by this reference.
      firstPhase = (ProgrammingPhaseOneTask)Tasks.First();
      currentPhase = firstPhase;
    }

    private void EstimatePhaseTimes()
    {
      long bootTime = bootloaderPhase.EstimateTimeMs();
      long softTime = softwaresPhase.EstimateTimeMs();

      // Skipped when both estimates are zero, which avoids dividing by zero and keeps the 10000
      // default. Example: 2000 ms and 8000 ms give 2000 basis points.
      if (bootTime + softTime > 0)
        firstPhaseBasisPonts = (10000L * bootTime) / (bootTime + softTime);
    }


    private void EvaluateBootloaderPhase(ProgrammingPhaseOneTask bootloaderTask)
    {
      // Expects a single result from the bootloader step. A null step or null result leads to the
      // fallback checks below.
      var bootloaderDownloadResult = bootloaderTask.programmingStep?.GetResult()?.SingleOrDefault();


      if (bootloaderDownloadResult != null)
      {
        // A download error is recorded and ends the check, so post-programming errors are not
        // looked at.
        if (bootloaderDownloadResult.Error != null)
        {
          Set(bootloaderDownloadResult.Error);
          return;
        }
      }
      else if (bootloaderTask.preProgrammingStep?.Exception != null)
      {
        Set(bootloaderTask.preProgrammingStep.Exception);
      }
      else
      {
        Set(new Exception("No bootloader programming result found."));
      }

      // Reached after a successful download and after the fallback cases. Only the first
      // post-programming error is recorded.
      if (bootloaderTask.postProgrammingStep != null)
      {
        var postErrors = bootloaderTask.postProgrammingStep.PostProgrammingErrors.ToList();

        if (postErrors.Any())
        {
          Set(postErrors.First());
          return;
        }
      }
    }


    private void NewTaskHandler(ITask task)
    {
      // Other tasks, such as the check placed between the phases, leave currentPhase unchanged.
      if (task is ProgrammingPhaseOneTask programmingTask)
        currentPhase = programmingTask;
    }


    private static ProgrammingSpecification CreateNewSpecification()
    {
      return new ProgrammingSpecification
      {
        Packages = new Dictionary<INode, IProgrammingPackage>()
      };
    }


    private static ProgrammingPhaseOneTask CreateTask(IDiagnosticServices appLayer, ushort sa, bool abortOnNodeError, ISequenceControl sequenceControl, int priority,
      Fingerprint writeFingerprint, bool eraseMemoryOnly, GetKeyForPrimaryBootloaderApproval getKeyForPrimaryBootloaderApproval,
      ProgrammingSpecification programmingSpecification, SoftwareDownloadPhase phase)
    {
      return new ProgrammingPhaseOneTask(appLayer, sa, abortOnNodeError, sequenceControl, priority, writeFingerprint, programmingSpecification,
        eraseMemoryOnly, getKeyForPrimaryBootloaderApproval, phase);
    }


    public override Progress GetProgress()
    {
      var currentPhaseProgress = currentPhase.GetProgress();
      var stageDetails = (SoftwareDownloadStage)currentPhaseProgress.Details;

      long basis = 0;
      if (currentPhase == firstPhase)
      {
        // Scales the phase's own progress into the first share. With a share of 2000 and the phase
        // at 5000, the result is 1000.
        basis = firstPhaseBasisPonts * stageDetails.PhaseBasisPoints / 10000L;
      }
      else
      {
        // Fills the remaining share after the first. With a share of 2000 and the phase at 5000,
        // the result is 2000 + 8000 × 5000 / 10000 = 6000.
        basis = firstPhaseBasisPonts + ((10000L - firstPhaseBasisPonts) * stageDetails.PhaseBasisPoints / 10000L);
      }

      return new Progress(currentPhaseProgress, (int)basis);
    }


    internal SoftwareDownloadResults GetResult()
    {
      // A phase that was never created gives a null result.
      var bootloaderResult = bootloaderPhase?.GetResult();
      var softwareResult = softwaresPhase?.GetResult();

      return new SoftwareDownloadResults(bootloaderResult, softwareResult);
    }


    public override object PopProgressItems()
    {
      // Only the running phase's items are returned.
      return currentPhase.PopProgressItems();
    }
  }
}
