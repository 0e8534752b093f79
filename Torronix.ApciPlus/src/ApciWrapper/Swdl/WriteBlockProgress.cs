/*
 * Progress and statistics of one software download, shared by the parser, the background run and
 * the callers that poll it. Parsing plans the images to write with their byte totals; Initialize
 * turns the plan into the steps the run goes through: the writing steps and the time steps
 * (checksum calculation, flash erase, restart), each given the delay the package sets for it. It
 * also hands this tracker to the login and the port so their retry loops report to it. The run
 * then moves from step to step in the order StepList keeps, counts acknowledged bytes, messages,
 * resends and retries, and ends with EndOk or EndFail. Overall progress is the share of planned
 * bytes written; time steps only bound the resends made while the unit is busy.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.ApciWrapper.Communication;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class WriteBlockProgress
    {
        /// <summary>
        /// The run and the polling callers use the tracker from different threads; every public
        /// method holds this lock.
        /// </summary>
        private readonly object m_lock = new object();
        private StepList m_steps;
        /// <summary>
        /// Images planned while parsing, with their byte totals; Initialize makes steps of them.
        /// </summary>
        private List<WriteBlockStep> m_planned;
        private bool m_bEnabled;
        private bool m_bEnded;
        private ApciDef.ReturnCode m_uchError;
        private ApciDef.StatsFailureStruct m_failure;
        private byte m_uchLastSentCommand;
        private uint m_ulLastSentByteChunkAddress;
        private uint m_ulBaudrate;
        /// <summary>
        /// Index of the CSW whose statistics GetNextStatisticsCSW gives next; GetStatistics
        /// restarts it.
        /// </summary>
        private int m_iNextCsw;
        private Login m_login;
        private Port m_port;
        private Log m_log;

        public WriteBlockProgress()
        {
            Reset();
        }

        /// <summary>
        /// Enabling starts a new download: the plan is cleared down to the preparation step, which
        /// starts at once.
        /// </summary>
        public void Enable(bool bEnable)
        {
            lock (m_lock)
            {
                if (bEnable)
                {
                    Reset();
                }
                m_bEnabled = bEnable;
            }
        }

        /// <summary>
        /// True from Enable(true) until the download ends.
        /// </summary>
        public bool IsActive()
        {
            lock (m_lock)
            {
                return m_bEnabled && !m_bEnded;
            }
        }

        /// <summary>
        /// Adds ulWork bytes to the image written in the step of that type and id, planning the
        /// image if it is new.
        /// </summary>
        public void IncrementWorkTotal(ApciDef.StepType uchType, uint ulWork, byte uchTypeId)
        {
            lock (m_lock)
            {
                var planned = GetPlanned(uchType, uchTypeId);
                if (planned == null)
                {
                    planned = new WriteBlockStep(uchType, uchTypeId);
                    m_planned.Add(planned);
                }
                planned.IncrementWorkTotal(ulWork);
            }
        }

        /// <summary>
        /// Checks that the run can carry out the plan: software (MSW or CSW) is written after the
        /// loader, so it needs one, and every planned image holds data.
        /// </summary>
        public ApciDef.ReturnCode ValidateSequence()
        {
            lock (m_lock)
            {
                var hasSoftware = m_planned.Exists(x => x.m_uchStepType == ApciDef.StepType.Software_MSW || x.m_uchStepType == ApciDef.StepType.Software_CSW);
                var downloader = GetPlanned(ApciDef.StepType.Downloader, 1);
                if ((hasSoftware && downloader == null) || (downloader != null && downloader.GetWorkTotal() == 0))
                {
                    return ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_DL;
                }
                foreach (var planned in m_planned)
                {
                    if (planned.GetWorkTotal() == 0)
                    {
                        return planned.m_uchStepType == ApciDef.StepType.DstWriteBlock
                            ? ApciDef.ReturnCode.ERROR_WriteBlock_Bad_CPI_Data
                            : ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_Software;
                    }
                }
                return ApciDef.ReturnCode.NOERROR;
            }
        }

        /// <summary>
        /// Called when the run starts, with the baud rates chosen. Makes the steps the run goes
        /// through: when flash is written (a loader and software), the loader's writing and
        /// completion, the MSW's erase, writing and completion, each CSW's erase, writing and
        /// completion and the MSW restart; then the dataset writing. Completion, erase and restart
        /// are time steps. From here on the login and the port report their retries to this
        /// tracker.
        /// </summary>
        public void Initialize(WRITEBLOCKSTRUCT writeBlockStruct, ApciDef.ComProps comStruct, Login login, Port port, Log log)
        {
            lock (m_lock)
            {
                var hasSoftware = m_planned.Exists(x => x.m_uchStepType == ApciDef.StepType.Software_MSW || x.m_uchStepType == ApciDef.StepType.Software_CSW);
                if (GetPlanned(ApciDef.StepType.Downloader, 1) != null && hasSoftware)
                {
                    AddTimeStep(ApciDef.StepType.ApciStepCompletingDsw, 1, writeBlockStruct.ulFLASHChecksumCalculationDelay);
                    foreach (var planned in m_planned)
                    {
                        if (planned.m_uchStepType == ApciDef.StepType.Software_MSW)
                        {
                            AddTimeStep(ApciDef.StepType.ApciStepFlashEraseMsw, 1, writeBlockStruct.ulFLASHEraseDelay);
                            AddTimeStep(ApciDef.StepType.ApciStepCompletingMsw, 1, writeBlockStruct.ulFLASHChecksumCalculationDelay);
                        }
                        else if (planned.m_uchStepType == ApciDef.StepType.Software_CSW)
                        {
                            AddTimeStep(ApciDef.StepType.ApciStepFlashEraseCsw, planned.m_uchStepTypeId, writeBlockStruct.ulFLASHEraseDelay);
                            AddTimeStep(ApciDef.StepType.ApciStepCompletingCsw, planned.m_uchStepTypeId, writeBlockStruct.ulFLASHChecksumCalculationDelay);
                        }
                        if (planned.m_uchStepType != ApciDef.StepType.DstWriteBlock)
                        {
                            AddWritingStep(planned);
                        }
                    }
                    AddTimeStep(ApciDef.StepType.ApciStepRestartingMsw, 1, writeBlockStruct.ulMSWRestartDelay);
                }
                var dataset = GetPlanned(ApciDef.StepType.DstWriteBlock, 1);
                if (dataset != null)
                {
                    AddWritingStep(dataset);
                }

                m_ulBaudrate = CBaudrate.GetCurrentBaudrate();
                m_steps.GetCurrentStep().SetBaudrate(m_ulBaudrate);
                m_login = login;
                m_port = port;
                m_log = log;
                m_login.SetProgress(this);
                m_port.SetProgress(this);
            }
        }

        /// <summary>
        /// Ends the current step and starts the next one; on the last step it stays there.
        /// </summary>
        public void MoveToNextStep()
        {
            lock (m_lock)
            {
                if (!m_bEnabled || m_bEnded || m_steps.GetCurrentStepCount() >= m_steps.GetTotalNoOfSteps())
                {
                    return;
                }
                m_steps.GetCurrentStep().End();
                m_steps.MoveNext();
                m_steps.GetCurrentStep().Start(m_ulBaudrate);
            }
        }

        /// <summary>
        /// Adds acknowledged bytes to the current step.
        /// </summary>
        public void IncrementWorkDone(uint ulWork)
        {
            lock (m_lock)
            {
                m_steps.GetCurrentStep().IncrementWorkDone(ulWork);
            }
        }

        /// <summary>
        /// Brings the elapsed time of a running time step up to date.
        /// </summary>
        public void UpdateWorkDone()
        {
            lock (m_lock)
            {
                if (m_bEnabled && !m_bEnded)
                {
                    m_steps.GetCurrentStep().UpdateWorkDone();
                }
            }
        }

        /// <summary>
        /// True while the current step is a time step, that is while the unit is erasing,
        /// calculating a checksum or restarting.
        /// </summary>
        public bool IsTimeStepActive()
        {
            lock (m_lock)
            {
                return m_bEnabled && !m_bEnded && m_steps.GetCurrentStep().IsTimeStep();
            }
        }

        /// <summary>
        /// Work left in the current step: for a time step the milliseconds of its time not yet
        /// used (as of the last UpdateWorkDone), otherwise the bytes not yet acknowledged.
        /// </summary>
        public uint GetRemainingWork()
        {
            lock (m_lock)
            {
                return m_steps.GetCurrentStep().GetRemainingWork();
            }
        }

        /// <summary>
        /// True while a time step still has time left: a resend then costs no retry, because the
        /// unit may simply still be busy. Once the time is used up, each resend counts as a retry.
        /// </summary>
        public bool UseRemainingWork()
        {
            lock (m_lock)
            {
                return IsTimeStepActive() && m_steps.GetCurrentStep().GetRemainingWork() > 0;
            }
        }

        /// <summary>
        /// Counts a retry of the current step.
        /// </summary>
        public void Retry()
        {
            lock (m_lock)
            {
                m_steps.GetCurrentStep().Retry();
            }
        }

        /// <summary>
        /// Counts a message sent in the current step and remembers its command for the failure
        /// information.
        /// </summary>
        public void MessageSent(byte uchCommand, bool bResent)
        {
            lock (m_lock)
            {
                m_steps.GetCurrentStep().MessageSent(bResent);
                m_uchLastSentCommand = uchCommand;
            }
        }

        /// <summary>
        /// As MessageSent(uchCommand, bResent), for a message that carries a chunk address, given
        /// high byte first.
        /// </summary>
        public void MessageSent(byte uchCommand, byte uchAddressHigh, byte uchAddressMiddle, byte uchAddressLow, bool bResent)
        {
            lock (m_lock)
            {
                MessageSent(uchCommand, bResent);
                m_ulLastSentByteChunkAddress = ((uint)uchAddressHigh << 16) | ((uint)uchAddressMiddle << 8) | uchAddressLow;
            }
        }

        /// <summary>
        /// Records the baud rate the bus now runs at, for the current and the following steps.
        /// </summary>
        public void SetBaudrate(uint ulBaudrate)
        {
            lock (m_lock)
            {
                m_ulBaudrate = ulBaudrate;
                m_steps.GetCurrentStep().SetBaudrate(ulBaudrate);
            }
        }

        /// <summary>
        /// The download succeeded: progress shows all work done.
        /// </summary>
        public void EndOk()
        {
            lock (m_lock)
            {
                if (m_bEnded)
                {
                    return;
                }
                m_steps.GetCurrentStep().End();
                m_bEnded = true;
                Detach();
            }
        }

        /// <summary>
        /// The download failed with uchError: from now on GetProgress returns it, and
        /// GetFailureInfo tells in which step it happened and what was sent last.
        /// </summary>
        public void EndFail(ApciDef.ReturnCode uchError)
        {
            lock (m_lock)
            {
                if (m_bEnded)
                {
                    return;
                }
                var current = m_steps.GetCurrentStep();
                current.End();
                m_uchError = uchError;
                m_failure = new ApciDef.StatsFailureStruct
                {
                    reason = (byte)uchError,
                    stepType = (byte)current.m_uchStepType,
                    stepTypeId = current.m_uchStepTypeId,
                    lastSentCommand = m_uchLastSentCommand,
                    lastSentByteChunkAddress = m_ulLastSentByteChunkAddress
                };
                m_bEnded = true;
                Detach();
            }
        }

        /// <summary>
        /// Called when the run has finished, however it finished. A run that stopped without
        /// EndOk or EndFail (an exception) is ended as failed with an internal error.
        /// </summary>
        public void CheckThatProgressEndedSuccessfully()
        {
            lock (m_lock)
            {
                if (m_bEnabled && !m_bEnded)
                {
                    m_log?.InsertInternalError("WriteBlockProgress: run ended without result");
                    EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_InternalError);
                }
            }
        }

        /// <summary>
        /// Share of the planned bytes written, and where the run is. Returns the failure code of a
        /// failed download, else NOERROR.
        /// </summary>
        public ApciDef.ReturnCode GetProgress(out byte percent, out uint perThousand, out ApciDef.ProgressStruct pProgressStruct)
        {
            lock (m_lock)
            {
                var ulWorkTotal = m_steps.GetWorkTotal();
                if (m_bEnded && m_uchError == ApciDef.ReturnCode.NOERROR)
                {
                    perThousand = 1000;
                }
                else
                {
                    perThousand = ulWorkTotal == 0 ? 0 : (uint)((ulong)m_steps.GetWorkDone() * 1000 / ulWorkTotal);
                }
                percent = (byte)(perThousand / 10);

                var current = m_steps.GetCurrentStep();
                pProgressStruct = new ApciDef.ProgressStruct
                {
                    stepCount = m_steps.GetCurrentStepCount(),
                    noOfSteps = m_steps.GetTotalNoOfSteps(),
                    stepType = (byte)current.m_uchStepType,
                    stepTypeCount = m_steps.GetCurrentStepTypeCount(),
                    noOfStepType = m_steps.GetTotalNoOfStepsOfCurrentType(),
                    stepTypeId = current.m_uchStepTypeId,
                    retry = current.GetRetry(),
                    baudrate = current.GetBaudrate(),
                    percentWorkDone = percent,
                    perThousandWorkDone = perThousand
                };
                return m_uchError;
            }
        }

        /// <summary>
        /// Totals of the whole download and of the loader (DSW), MSW and dataset (DST) steps, plus
        /// the number of CSWs; GetNextStatisticsCSW then gives the CSWs one by one.
        /// </summary>
        public ApciDef.ReturnCode GetStatistics(out ApciDef.StatsTotalStruct pStatsTotalStruct,
                out ApciDef.StatsDswStruct pStatsDSWStruct,
                out ApciDef.StatsMswStruct pStatsMSWStruct,
                out ApciDef.StatsDstStruct pStatsDSTStruct,
                out byte puchCSWCount)
        {
            lock (m_lock)
            {
                pStatsTotalStruct = new ApciDef.StatsTotalStruct
                {
                    noOfMsgsSent = m_steps.GetNoOfMsgsSent(),
                    noOfResends = m_steps.GetNoOfMsgsResent(),
                    time = m_steps.GetElapsedTime()
                };

                var dswWrite = GetStep(ApciDef.StepType.ApciStepWritingDsw, 1);
                var dswComplete = GetStep(ApciDef.StepType.ApciStepCompletingDsw, 1);
                pStatsDSWStruct = new ApciDef.StatsDswStruct
                {
                    noOfBytesToWrite = dswWrite.GetWorkTotal(),
                    noOfBytesWritten = dswWrite.GetWorkDone(),
                    baudrate = dswWrite.GetBaudrate(),
                    noOfMsgsSent = dswWrite.GetNoOfMsgsSent() + dswComplete.GetNoOfMsgsSent(),
                    noOfResends = dswWrite.GetNoOfMsgsResent() + dswComplete.GetNoOfMsgsResent(),
                    writeTime = dswWrite.GetElapsedTime(),
                    flashChecksumCalculationTime = dswComplete.GetElapsedTime()
                };

                var mswErase = GetStep(ApciDef.StepType.ApciStepFlashEraseMsw, 1);
                var mswWrite = GetStep(ApciDef.StepType.ApciStepWritingMsw, 1);
                var mswComplete = GetStep(ApciDef.StepType.ApciStepCompletingMsw, 1);
                var mswRestart = GetStep(ApciDef.StepType.ApciStepRestartingMsw, 1);
                pStatsMSWStruct = new ApciDef.StatsMswStruct
                {
                    noOfBytesToWrite = mswWrite.GetWorkTotal(),
                    noOfBytesWritten = mswWrite.GetWorkDone(),
                    baudrate = mswWrite.GetBaudrate(),
                    noOfMsgsSent = mswErase.GetNoOfMsgsSent() + mswWrite.GetNoOfMsgsSent() + mswComplete.GetNoOfMsgsSent() + mswRestart.GetNoOfMsgsSent(),
                    noOfResends = mswErase.GetNoOfMsgsResent() + mswWrite.GetNoOfMsgsResent() + mswComplete.GetNoOfMsgsResent() + mswRestart.GetNoOfMsgsResent(),
                    flashEraseTime = mswErase.GetElapsedTime(),
                    writeTime = mswWrite.GetElapsedTime(),
                    flashChecksumCalculationTime = mswComplete.GetElapsedTime(),
                    flashRestartTime = mswRestart.GetElapsedTime()
                };

                var dst = GetStep(ApciDef.StepType.ApciStepWritingDst, 1);
                pStatsDSTStruct = new ApciDef.StatsDstStruct
                {
                    noOfBytesToWrite = dst.GetWorkTotal(),
                    noOfBytesWritten = dst.GetWorkDone(),
                    baudrate = dst.GetBaudrate(),
                    noOfMsgsSent = dst.GetNoOfMsgsSent(),
                    noOfResends = dst.GetNoOfMsgsResent(),
                    time = dst.GetElapsedTime()
                };

                puchCSWCount = (byte)GetCswIds().Count;
                m_iNextCsw = 0;
                return ApciDef.ReturnCode.NOERROR;
            }
        }

        /// <summary>
        /// Statistics of the next CSW in id order; NoMoreData after the last one.
        /// </summary>
        public ApciDef.ReturnCode GetNextStatisticsCSW(out ApciDef.StatsCswStruct pStatsCSWStruct)
        {
            lock (m_lock)
            {
                var cswIds = GetCswIds();
                if (m_iNextCsw >= cswIds.Count)
                {
                    pStatsCSWStruct = new ApciDef.StatsCswStruct();
                    return ApciDef.ReturnCode.NoMoreData;
                }

                var id = cswIds[m_iNextCsw++];
                var erase = GetStep(ApciDef.StepType.ApciStepFlashEraseCsw, id);
                var write = GetStep(ApciDef.StepType.ApciStepWritingCsw, id);
                var complete = GetStep(ApciDef.StepType.ApciStepCompletingCsw, id);
                pStatsCSWStruct = new ApciDef.StatsCswStruct
                {
                    cswNo = id,
                    noOfBytesToWrite = write.GetWorkTotal(),
                    noOfBytesWritten = write.GetWorkDone(),
                    baudrate = write.GetBaudrate(),
                    noOfMsgsSent = erase.GetNoOfMsgsSent() + write.GetNoOfMsgsSent() + complete.GetNoOfMsgsSent(),
                    noOfResends = erase.GetNoOfMsgsResent() + write.GetNoOfMsgsResent() + complete.GetNoOfMsgsResent(),
                    flashEraseTime = erase.GetElapsedTime(),
                    writeTime = write.GetElapsedTime(),
                    flashChecksumCalculationTime = complete.GetElapsedTime()
                };
                return ApciDef.ReturnCode.NOERROR;
            }
        }

        /// <summary>
        /// Where a failed download stopped; NoMoreData (and an empty struct) when none failed.
        /// </summary>
        public ApciDef.ReturnCode GetFailureInfo(out ApciDef.StatsFailureStruct pStatsFailureStruct)
        {
            lock (m_lock)
            {
                if (m_failure == null)
                {
                    pStatsFailureStruct = new ApciDef.StatsFailureStruct();
                    return ApciDef.ReturnCode.NoMoreData;
                }

                pStatsFailureStruct = new ApciDef.StatsFailureStruct
                {
                    reason = m_failure.reason,
                    stepType = m_failure.stepType,
                    stepTypeId = m_failure.stepTypeId,
                    lastSentCommand = m_failure.lastSentCommand,
                    lastSentByteChunkAddress = m_failure.lastSentByteChunkAddress
                };
                return ApciDef.ReturnCode.NOERROR;
            }
        }

        private void Reset()
        {
            m_steps = new StepList();
            m_steps.AddStep(ApciDef.StepType.ApciStepPreparation);
            m_steps.GetStep(ApciDef.StepType.ApciStepPreparation).IncrementWorkTotal(1);
            m_steps.InitiateCurrentStep();
            m_planned = new List<WriteBlockStep>();
            m_ulBaudrate = CBaudrate.GetCurrentBaudrate();
            m_steps.GetCurrentStep().Start(m_ulBaudrate);
            m_bEnded = false;
            m_uchError = ApciDef.ReturnCode.NOERROR;
            m_failure = null;
            m_uchLastSentCommand = 0;
            m_ulLastSentByteChunkAddress = 0;
            m_iNextCsw = 0;
        }

        private WriteBlockStep GetPlanned(ApciDef.StepType uchType, byte uchTypeId)
        {
            return m_planned.Find(x => x.m_uchStepType == uchType && x.m_uchStepTypeId == uchTypeId);
        }

        private void AddWritingStep(WriteBlockStep planned)
        {
            m_steps.AddStep(planned.m_uchStepType, planned.m_uchStepTypeId);
            m_steps.GetStep(planned.m_uchStepType, planned.m_uchStepTypeId).IncrementWorkTotal(planned.GetWorkTotal());
        }

        private void AddTimeStep(ApciDef.StepType uchType, byte uchTypeId, uint ulTime)
        {
            m_steps.AddStep(uchType, uchTypeId);
            m_steps.GetStep(uchType, uchTypeId).SetTimeWork(ulTime);
        }

        /// <summary>
        /// A step that is not planned reads as an empty one, so its statistics are all zero.
        /// </summary>
        private WriteBlockStep GetStep(ApciDef.StepType uchType, byte uchTypeId)
        {
            return m_steps.GetStep(uchType, uchTypeId) ?? new WriteBlockStep(uchType, uchTypeId);
        }

        private List<byte> GetCswIds()
        {
            var ids = new List<byte>();
            for (var step = m_steps.GetFirst(); step != null; step = m_steps.GetNext())
            {
                if (step.m_uchStepType == ApciDef.StepType.ApciStepWritingCsw)
                {
                    ids.Add(step.m_uchStepTypeId);
                }
            }
            return ids;
        }

        /// <summary>
        /// The login and the port stop reporting to this tracker once the download has ended.
        /// </summary>
        private void Detach()
        {
            m_login?.SetProgress(null);
            m_port?.SetProgress(null);
        }
    }
}
