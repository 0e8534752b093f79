/*
 * Implements the diagnostic interface over a J1587 link. It holds one open port plus a shared
 * login and log, and forwards almost every call to a static handler class together with whichever
 * of those objects that handler needs. APCIUseRp1210CommunicationEx must succeed first: it checks
 * the password, picks a port class from the adapter's driver file name, then builds the log, the
 * login and the parameter cache in that order, undoing earlier steps when a later one fails.
 * APCICloseCommunication releases the same objects and leaves the adapter ready to open again.
 * Methods that talk to the bus in this class first return PortAlreadyClosed when no port is open,
 * then SystemBlockedByUser when the matching Authorization flag is off. Broadcast control,
 * end-of-line mode and returning an ECU to normal mode are handled here rather than in a handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers;
using Torronix.ApciPlus.ApciWrapper.Communication;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.GenericRp1210;

namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// Each public method is one IApci entry and reports its outcome as an ApciDef.ReturnCode, with
    /// data carried in out and ref parameters. The port belongs to the instance, but the login, the
    /// log and the blocked flag are static, so every instance of this class shares them.
    /// </summary>
    internal partial class ApciPorted : IApci
    {
        /// <summary>
        /// Version appended to the APCI dll version when communication is opened.
        /// </summary>
        public const String APCIVERSION = "0.39.25.4"; // Always use the <dot> notation! e.g. 0.27.13.6

        /// <summary>
        /// The open connection; null means communication is closed. It is set by the open method,
        /// set back to null when a later setup step fails and on close, and the direct bus methods
        /// below test it before doing anything else.
        /// </summary>
        private Port MyPort;
        /// <summary>
        /// Built from MyPort once the port is open, and handed to the handlers that write, test or
        /// read parameters. Close disposes it and sets it back to null.
        /// </summary>
        static private Login MyLogin;
        /// <summary>
        /// Set when Authorization.SetPassword rejects the password; from then on the open method
        /// returns SystemBlockedByUser straight away. Nothing in this class clears it, so the
        /// lockout lasts as long as the static state does.
        /// </summary>
        static private bool bBlocked;
        /// <summary>
        /// Error log shared by all instances. The open method creates it before checking the port,
        /// so it already exists when port construction fails. Close disposes it.
        /// </summary>
        static private Log MyLog;

        #region APCICloseCommunication

        /// <summary>
        /// Close communication, but only if authorized
        /// </summary>
        public ApciDef.ReturnCode APCICloseCommunication()
        {
            // Closing an adapter that is not open succeeds without doing anything. Because this
            // test comes before the authorization test, that holds even when closing is not
            // authorized.
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.NoError;
            }

            // An open port with closing disabled stays open, and nothing below runs.
            if (!Authorization.ENABLE_CLOSE_COMMUNICATION)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            //Clear APCI variables

            MyLog?.Dispose();
            // Each reference is set to null right after it is released, so a later open builds
            // fresh objects and the null checks elsewhere see the adapter as closed.
            MyLog = null;

            MyLogin?.Dispose();
            MyLogin = null;

            // The port is closed only after the login that was built on it has been disposed.
            MyPort?.Close();
            MyPort = null;

            // Releases the parameter cache that the open method set up with
            // ParameterHandler.InitCache.
            ApciPortedHandlers.ParameterHandler.Dispose();

            return ApciDef.ReturnCode.NoError;
        }

        #endregion

        #region APCIGetCommunicationStatus

        /// <summary>
        /// Get communication status, 
        /// </summary>
        public ApciDef.ReturnCode APCIGetCommunicationStatus(byte clear, ref ApciDef.ComStatus comStatus)
        {
            // Unlike close, a missing port is reported here as PortAlreadyClosed rather than
            // NoError.
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            if (!Authorization.ENABLE_GET_COMMUNICATION_STATUS)
            {
                return (ApciDef.ReturnCode.SystemBlockedByUser);
            }

            // The status comes from the DSRHandler singleton, not from the port. clear is passed
            // on unchanged, and no result of the call is checked, so this method reports NoError
            // whenever both checks pass.
            DSRHandler.Instance().GetCommunicationStatus(clear, ref comStatus);

            return ApciDef.ReturnCode.NoError;
        }

        #endregion

        #region APCIGetReasonForNoDSR

        /// <summary>
        /// Reason (text and code) of why we lost connection
        /// </summary>
        public ApciDef.ReturnCode APCIGetReasonForNoDSR(ref uint pulReason, ref uint pulComProvider, StringBuilder pszReasonText)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            // Uses the same authorization flag as the status query. Unlike the status query, the
            // handler's own return code is passed back to the caller.
            if (!Authorization.ENABLE_GET_COMMUNICATION_STATUS)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            return DSRHandler.Instance().GetReasonForNoDSR(ref pulReason, ref pulComProvider, pszReasonText);
        }

        #endregion

        #region APCICreatePatchBlock

        /// <summary>
        /// Create a patch block, 
        /// </summary>
        public ApciDef.ReturnCode APCICreatePatchBlock(byte[] puchBlock,
                                                          int lSize,
                                                          StringBuilder mswPartNumber,
                                                          StringBuilder dst1Partnumber)
        {

            // Neither port nor login is passed to this call or to the clear and patch calls that
            // follow, unlike the write calls further down.
            return BlockHandler.CreatePatchBlock(puchBlock, lSize, mswPartNumber, dst1Partnumber);
        }

        #endregion

        #region APCIClearPatchBlock

        /// <summary>
        /// Stop the patch block process
        /// </summary>
        public ApciDef.ReturnCode APCIClearPatchBlock()
        {
            // Only the handler's result is returned; this class holds no patch-block state of its
            // own.
            return BlockHandler.ClearPatchBlock();
        }

        #endregion

        #region APCIPatchNumericParameter

        /// <summary>
        /// Patch a vehicle settings, for example "RepairShop telephone number".
        /// </summary>
        public ApciDef.ReturnCode APCIPatchNumericParameter(ApciDb.ParameterStruct pParameterStruct,
                                                               double[] dValue)
        {
            // dValue is an array, so the handler receives the caller's array and not a copy of its
            // elements.
            return BlockHandler.PatchNumericParameter(pParameterStruct, dValue);
        }

        #endregion

        #region APCIPatchStringParameter

        /// <summary>
        /// Patch a vehicle settings, for example "RepairShop telephone number".
        /// </summary>
        public ApciDef.ReturnCode APCIPatchStringParameter(ApciDb.ParameterStruct pParameterStruct,
                                                              StringBuilder pszString)
        {
            // The string variant passes the StringBuilder itself, so the handler works on the
            // caller's builder.
            return BlockHandler.PatchStringParameter(pParameterStruct, pszString);
        }

        #endregion

        #region APCIWritePatchBlockEx

        /// <summary>
        /// Write the patch block to the vehicle
        /// </summary>
        public ApciDef.ReturnCode APCIWritePatchBlockEx(ref ApciDef.ComProps pComStruct,
                                                           ApciDef.Fingerprint fingerprint,
                                                           uint maxBaudrate)
        {

            // The port and the shared login both go to the handler here, and pComStruct stays by
            // reference all the way to BlockHandler.
            return BlockHandler.WritePatchBlockEx(MyPort, MyLogin, ref pComStruct, fingerprint, maxBaudrate);
        }

        #endregion

        #region APCIWriteBlockEx

        /// <summary>
        /// Write a number of MID layout blocks to the vehicle. This is a big task, for example create
        /// X fault codes/strings, X configuration settings etc.
        /// </summary>
        public ApciDef.ReturnCode APCIWriteBlockEx(byte[] puchBlock,
                                                      int lSize,
                                                      ref ApciDef.ComProps pInComStruct, ApciDef.Fingerprint pFingerPrintStruct, uint ulMaxBaudrate)
        {

            // Takes the raw block bytes with lSize as their length, plus the same port and login
            // as the patch-block write.
            return BlockHandler.WriteBlockEx(MyPort, MyLogin, puchBlock, lSize, pInComStruct, pFingerPrintStruct, ulMaxBaudrate);
        }

        #endregion

        #region APCIGetWriteBlockFailureInfo

        /// <summary>
        /// When you write a block you will get some reply back about this.
        /// </summary>
        public ApciDef.ReturnCode APCIGetWriteBlockFailureInfo(out ApciDef.StatsFailureStruct pStatsFailureStruct)
        {
            // Failure details are read through the port. The out struct is always assigned on
            // return, as the language requires of the handler.
            return BlockHandler.GetWriteBlockFailureInfo(MyPort, out pStatsFailureStruct);
        }

        #endregion

        #region APCIClearBlock

        /// <summary>
        /// Clear a block, 
        /// </summary>
        public ApciDef.ReturnCode APCIClearBlock(byte[] data)
        {
            // Only the data array is given: no port, no login and no length.
            return BlockHandler.ClearBlock(data);
        }

        #endregion

        #region APCICheckWriteBlockProgress

        /// <summary>
        /// Check the progress of the block writing
        /// </summary>
        public ApciDef.ReturnCode APCICheckWriteBlockProgressEx(out byte puchPercentWorkDone,
                                                                   out uint pulPerThousandWorkDone,
                                                                   out ApciDef.ProgressStruct pProgressStruct)
        {
            // Returns a whole-percent byte, a per-thousand value and a ProgressStruct, all filled
            // by BlockHandler using the port.
            return BlockHandler.CheckWriteBlockProgressEx(MyPort, out puchPercentWorkDone, out pulPerThousandWorkDone,
                                                          out pProgressStruct);
        }

        #endregion

        #region APCICheckBlockEx

        /// <summary>
        /// Writing a MID described as a block, this function checks if it succeeded
        /// </summary>
        public ApciDef.ReturnCode APCICheckBlockEx(byte[] blockData,
                                                      out ApciDef.PackageInfo pBlockInfoStruct)
        {
            // No port is needed here; only the block bytes go to the handler, and PackageInfo
            // comes back through out.
            return BlockHandler.ApciCheckBlockEx(blockData, out pBlockInfoStruct);
        }

        #endregion

        #region APCIGetWriteBlockStatistics

        /// <summary>
        ///  Writing a MID described as a block, this function checks whith what stats (if any) we can get as a result
        /// </summary>
        public ApciDef.ReturnCode APCIGetWriteBlockStatistics(out ApciDef.StatsTotalStruct statsTotalStruct,
                                                                 out ApciDef.StatsDswStruct statsDswStruct,
                                                                 out ApciDef.StatsMswStruct statsMswStruct,
                                                                 out ApciDef.StatsDstStruct statsDstStruct,
                                                                 out byte cswCount)
        {
            // Overall, DSW, MSW and DST statistics come back in one call with cswCount beside
            // them. The per-CSW structures are not among them and come from
            // APCIGetNextWriteBlockStatisticsCSW.
            return BlockHandler.GetWriteBlockStatistics(MyPort, out statsTotalStruct, out statsDswStruct, out statsMswStruct, out statsDstStruct, out cswCount);
        }

        #endregion

        #region APCIGetNextWriteBlockStatisticsCSW

        /// <summary>
        /// Get the write block statistics of the next CSW
        /// </summary>
        public ApciDef.ReturnCode APCIGetNextWriteBlockStatisticsCSW(out ApciDef.StatsCswStruct statsCswStruct)
        {
            // Takes only the port and no index, so which CSW entry counts as next is not decided
            // in this class.
            return BlockHandler.GetNextWriteBlockStatisticsCsw(MyPort, out statsCswStruct);
        }

        #endregion

        #region APCIClearFaultCodes

        /// <summary>
        /// Clear FCs  
        /// </summary>
        public ApciDef.ReturnCode APCIClearFaultCodes(byte mid, ref ApciDef.ComProps comStruct)
        {
            // The clear and first-read fault-code calls all receive port, log, MID and
            // communication properties, so the handler can both talk to the bus and write to the
            // log.
            return FaultCodeHandler.ClearFaultCodes(MyPort, MyLog, mid, ref comStruct);
        }

        #endregion

        #region APCIClearSingleFaultCode

        /// <summary>
        /// Clear one FC
        /// </summary>
        public ApciDef.ReturnCode APCIClearSingleFaultCode(byte mid, ApciDef.FaultCode pFaultCodeStruct, ref ApciDef.ComProps pInComStruct)
        {
            // Clears only the code described by pFaultCodeStruct for the given MID; the extended
            // variant below differs only in which handler method it calls.
            return FaultCodeHandler.ClearSingleFaultCode(MyPort, MyLog, mid, pFaultCodeStruct, ref pInComStruct);
        }

        #endregion

        #region APCIClearSingleExtendedFaultCode

        /// <summary>
        /// Clear one FC-extended  
        /// </summary>
        public ApciDef.ReturnCode APCIClearSingleExtendedFaultCode(byte mid, ApciDef.FaultCode pFaultCodeStruct, ref ApciDef.ComProps pInComStruct)
        {
            return FaultCodeHandler.ClearSingleExtendedFaultCode(MyPort, MyLog, mid, pFaultCodeStruct, ref pInComStruct);
        }

        #endregion

        #region APCIReadFirstFaultCode

        /// <summary>
        /// Read first FC
        /// </summary>
        public ApciDef.ReturnCode APCIReadFirstFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, out ApciDef.FaultCode faultCode, out int count)
        {
            // wantTimes is passed on unchanged, and count is filled by the handler alongside the
            // first fault code.
            return FaultCodeHandler.ReadFirstFaultCode(MyPort, MyLog, mid, ref comProps, wantTimes, out faultCode, out count);
        }

        #endregion

        #region APCIReadFirstExtendedFaultCode

        /// <summary>
        /// Read first FC-extended
        /// </summary>
        public ApciDef.ReturnCode APCIReadFirstExtendedFaultCode(byte mid, ref ApciDef.ComProps comProps,
            byte wantTimes, out ApciDef.FaultCode faultCode, out int count)
        {
            // Same arguments as the plain first read, routed to the extended handler method.
            return FaultCodeHandler.ReadFirstExtendedFaultCode(MyPort, MyLog, mid, ref comProps, wantTimes,
                out faultCode, out count);
        }

        #endregion

        #region APCIReadNextFaultCode

        /// <summary>
        /// Read next FC
        /// </summary>
        public ApciDef.ReturnCode APCIReadNextFaultCode(out ApciDef.FaultCode faultCode)
        {
            // Receives no MID and no communication properties, only the port, so which
            // controller's codes it continues with is not chosen here.
            return FaultCodeHandler.ReadNextFaultCode(MyPort, out faultCode);
        }

        #endregion

        #region APCIReadNextExtendedFaultCode

        /// <summary>
        /// Read next FC-extended
        /// </summary>
        public ApciDef.ReturnCode APCIReadNextExtendedFaultCode(out ApciDef.FaultCode faultCode)
        {
            // Same shape as the plain next read, routed to the extended handler method.
            return FaultCodeHandler.ReadNextExtendedFaultCode(MyPort, out faultCode);
        }

        #endregion

        #region APCIGetFirstMidExcl

        /// <summary>
        /// Get the midTable
        /// </summary>
        public ApciDef.ReturnCode APCIGetFirstMidExcl(ref ApciDef.ComProps comProps, uint ecuDetectionTimeout, uint pid243Timeout, out ApciDef.MidInfo midInfo, uint noOfMIDsToExclude, uint[] MIDsToExclude, out int count)
        {
            // ecuDetectionTimeout and pid243Timeout go to MidHandler unchanged, together with the
            // exclusion array and its separately passed count. count returns the number the
            // handler reports.
            return MidHandler.GetFirstMidExcl(MyPort, MyLog, comProps, ecuDetectionTimeout, pid243Timeout, out midInfo, noOfMIDsToExclude, MIDsToExclude, out count);
        }

        #endregion

        #region APCIGetNextMID

        /// <summary>
        /// Get next MID in our list.
        /// </summary>
        public ApciDef.ReturnCode APCIGetNextMID(out ApciDef.MidInfo pMIDStruct)
        {
            // Like the next fault-code reads, only the port is passed, so the list position is not
            // kept by this class.
            return MidHandler.GetNextMid(MyPort, out pMIDStruct);
        }

        #endregion

        #region APCIGetSingleMid

        /// <summary>
        /// Get mid info for one MID
        /// </summary>
        public ApciDef.ReturnCode APCIGetSingleMid(byte mid, 
                                                   ref ApciDef.ComProps pInComStruct,
                                                   out ApciDef.MidInfo pMIDStruct)
        {
            // pInComStruct is by reference at this boundary, but it is handed on as a plain
            // argument.
            return MidHandler.GetSingleMid(MyPort, MyLog, mid, pInComStruct, out pMIDStruct);
        }
 
        #endregion

        #region APCIReadSubAssemblyPartNumber

        /// <summary>
        /// Read sub-assembly part number
        /// </summary>
        public ApciDef.ReturnCode APCIReadSubAssemblyPartNumber(byte mid, 
                                                                byte uchType, 
                                                                byte uchNumber, 
                                                                ref ApciDef.ComProps pComStruct, 
                                                                ref byte puchTotal, StringBuilder pszPartNumber)
        {
            // Both sub part number reads share MidHandler.ReadSubPartNumber. They differ only in
            // the fixed pair of numbers placed before the caller's two bytes: 42 and 236 here, 49
            // and 240 for the CSW read. puchTotal stays by reference, and the text is written into
            // pszPartNumber.
            return MidHandler.ReadSubPartNumber(MyPort, MyLog, mid, 42, 236, uchType, uchNumber, ref pComStruct, ref puchTotal, pszPartNumber);
        }

        #endregion

        #region APCIReadSubCSWPartNumber

        /// <summary>
        /// Read CSW part number
        /// </summary>
        public ApciDef.ReturnCode APCIReadSubCSWPartNumber(byte mid, 
                                                           byte uchCSWNumber, 
                                                           byte uchSubCSWNumber,
                                                           ref ApciDef.ComProps pComStruct, 
                                                           ref byte puchTotal, StringBuilder pszPartNumber)
        {
            // uchCSWNumber and uchSubCSWNumber take the places that type and number fill in the
            // sub-assembly read.
            return MidHandler.ReadSubPartNumber(MyPort, MyLog, mid, 49, 240, uchCSWNumber, uchSubCSWNumber, ref pComStruct, ref puchTotal, pszPartNumber);
        }

        #endregion

        #region APCIStartMonitoringEx

        /// <summary>
        /// Start monitoring the given PIDs and PPIDs of a MID
        /// </summary>
        public ApciDef.ReturnCode APCIStartMonitoringEx(byte mid,
                                                           List<short> pids,
                                                           List<short> ppids)
        {
            // PIDs and PPIDs arrive as separate lists for a single MID, and both go straight to
            // MonitorHandler with the port.
            return MonitorHandler.StartMonitoringEx(MyPort, mid, pids, ppids);
        }

        #endregion

        #region APCIStopMonitoring

        /// <summary>
        /// Stop monitoring a MID
        /// </summary>
        public ApciDef.ReturnCode APCIStopMonitoring(byte mid)
        {
            // Stopping takes only the MID, not the lists that were used to start monitoring.
            return MonitorHandler.StopMonitoring(MyPort, mid);
        }

        #endregion

        #region APCIStartMonitoringMIDs

        /// <summary>
        /// Start monitoring all the MIDs we have in memory
        /// </summary>
        public ApciDef.ReturnCode APCIStartMonitoringMIDs()
        {
            // Takes no list of MIDs; only the port is passed to the handler.
            return MonitorHandler.StartMonitoringMids(MyPort);
        }

        #endregion

        #region APCIStopMonitoringMIDs

        /// <summary>
        /// Stop monitoring the MIDs
        /// </summary>
        public ApciDef.ReturnCode APCIStopMonitoringMIDs()
        {
            // Counterpart of the call above, also taking only the port.
            return MonitorHandler.StopMonitoringMids(MyPort);
        }

        #endregion

        #region APCIGetMonitoredMIDs

        /// <summary>
        /// Get the monitored MIDs
        /// </summary>
        public ApciDef.ReturnCode APCIGetMonitoredMIDs(out ApciDef.MidMonitorStruct midMonitorStruct)
        {
            // The monitored set comes back through out as one MidMonitorStruct.
            return MonitorHandler.GetMonitoredMids(MyPort, out midMonitorStruct);
        }

        #endregion

        #region APCICheckMonitoredNumericPID

        /// <summary>
        /// Reads the latest monitored value of one PID into dValue. dValue is ref at the interface,
        /// but the handler receives the array reference itself, so it can fill the array but cannot
        /// replace the caller's variable. p1Time comes back through out.
        /// </summary>
        public ApciDef.ReturnCode APCICheckMonitoredNumericPID(byte mid,
                                                                 ApciDb.PIDStruct pidStruct,
                                                                 out int p1Time,
                                                                 ref double[] dValue)
        {
            return MonitorHandler.CheckMonitoredPid(MyPort, mid, pidStruct, out p1Time, dValue);
        }

        #endregion

        #region APCICheckMonitoredStringPID

        public ApciDef.ReturnCode APCICheckMonitoredStringPID(byte mid,
                                                                 ApciDb.PIDStruct pidStruct,
                                                                 out int p1Time,
                                                                 StringBuilder value,
                                                                 out byte length)
        {
            // length is always zero from this method, whatever text is returned; the text length
            // is available from the StringBuilder after the call.
            length = 0;
            return MonitorHandler.CheckMonitoredPid(MyPort, mid, pidStruct, out p1Time, value);
        }

        #endregion

        #region APCICheckMonitoredNumericPPID

        /// <summary>
        /// Same pattern as the numeric PID check: the handler can fill dValue but cannot replace
        /// it.
        /// </summary>
        public ApciDef.ReturnCode APCICheckMonitoredNumericPPID(byte mid,
                                                                  ApciDb.PPIDStruct ppidStruct,
                                                                  out int p1Time,
                                                                  ref double[] dValue)
        {
            return MonitorHandler.CheckMonitoredPpid(MyPort, mid, ppidStruct, out p1Time, dValue);
        }

        #endregion

        #region APCICheckMonitoredStringPPID

        public ApciDef.ReturnCode APCICheckMonitoredStringPPID(byte mid,
                                                                  ApciDb.PPIDStruct ppidStruct,
                                                                  out int p1Time,
                                                                  StringBuilder value,
                                                                  out byte length)
        {
            // As in the string PID check, length is always zero here.
            length = 0;
            return MonitorHandler.CheckMonitoredPpid(MyPort, mid, ppidStruct, out p1Time, value);
        }

        #endregion

        #region APCISendRequestForPID

        /// <summary>
        /// Returns only a code; no value from the controller comes back through this method.
        /// </summary>
        public ApciDef.ReturnCode APCISendRequestForPID(byte mid,
                                                           short pid,
                                                           ref ApciDef.ComProps pComStruct)
        {
            return MonitorHandler.ApciSendRequestForPid(MyPort, mid, pid, pComStruct);
        }

        #endregion

        #region APCISendRequestForPPID

        /// <summary>
        /// Send a request for a PPID
        /// </summary>
        public ApciDef.ReturnCode APCISendRequestForPPID(byte mid,
                                                           short ppid,
                                                           ref ApciDef.ComProps pComStruct)
        {
            // The PPID counterpart, with the same arguments apart from the PPID number.
            return MonitorHandler.ApciSendRequestForPpid(MyPort, mid, ppid, pComStruct);
        }

        #endregion

        #region APCIReadNumericParameter

        /// <summary>
        /// Read a number from vehicle
        /// </summary>
        public ApciDef.ReturnCode APCIReadNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct,
            double[] dValue, out uint ulTime, ApciDef.Fingerprint fingerPrint)
        {
            // Numeric and string reads share ParameterHandler.ReadParameter, with NumOrStr
            // choosing the kind. Port, login and log all go along with the fingerprint, and this
            // class always passes true as the last argument.
            return ParameterHandler.ReadParameter(MyPort, MyLogin, MyLog, ParameterHandler.NumOrStr.Numeric, param, ref comStruct, dValue,
                                                  out ulTime, fingerPrint, true);
        }

        #endregion

        #region APCIReadStringParameter

        /// <summary>
        /// Read a string from vehicle
        /// </summary>
        public ApciDef.ReturnCode APCIReadStringParameter(ApciDb.ParameterStruct param,
                                                          ref ApciDef.ComProps comStruct,
                                                          StringBuilder sValue,
                                                          ref uint ulTime,
                                                          ApciDef.Fingerprint fingerPrint)
        {
            // Same read with NumOrStr.String. The caller's ref ulTime is passed on as out, so its
            // incoming value is overwritten rather than read.
            ApciDef.ReturnCode res = ParameterHandler.ReadParameter(MyPort, MyLogin, MyLog, ParameterHandler.NumOrStr.String,
                                                                    param, ref comStruct, sValue, out ulTime,
                                                                    fingerPrint, true);

            if (res == ApciDef.ReturnCode.NoError)
            {
                // Only a successful read is trimmed; on error the builder is left exactly as the
                // handler left it.
                RemoveCharsFollowingEndChar(sValue);
            }

            return res;
        }

        /// <summary>
        /// Cuts the text at the first NUL character so that a C-style terminator ends the .NET
        /// string. For the six characters A, B, C, NUL, x, y the loop stops at index 3, and
        /// Remove(3, 3) leaves ABC. With no NUL the loop ends at Length and nothing is removed; an
        /// empty builder is left untouched.
        /// </summary>
        private static void RemoveCharsFollowingEndChar(StringBuilder sValue)
        {
            int endCharPos = 0;
            for (; endCharPos < sValue.Length; endCharPos++)
            {
                if (sValue[endCharPos] == '\0')
                {
                    break;
                }
            }

            // endCharPos equals Length only when no NUL was found.
            if (endCharPos < sValue.Length)
            {
                sValue.Remove(endCharPos, sValue.Length - endCharPos);
            }
        }

        #endregion

        #region APCIWriteNumericParameter

        /// <summary>
        /// Write a number to the vehicle
        /// </summary>
        public ApciDef.ReturnCode APCIWriteNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct,
                                                               ref double[] value, ApciDef.Fingerprint newFingerPrint,
                                                               out ApciDef.Fingerprint oldFingerPrint)
        {

            // value stays by reference all the way to the handler, so the handler can replace the
            // caller's array. oldFingerPrint is filled by the handler through out.
            return ParameterHandler.WriteNumericParameter(MyPort, MyLogin, MyLog, param, ref comStruct, ref value, newFingerPrint, out oldFingerPrint);
        }

        #endregion

        #region APCIWriteStringParameter

        /// <summary>
        /// Write a string to the vehicle
        /// </summary>
        public ApciDef.ReturnCode APCIWriteStringParameter(ApciDb.ParameterStruct parameterStruct,
                                                              ref ApciDef.ComProps comStruct, StringBuilder sValue,
                                                              ApciDef.Fingerprint newFingerPrint,
                                                              out ApciDef.Fingerprint oldFingerPrint)
        {
            // The string write passes true as its last argument, as the reads in this class do.
            return ParameterHandler.WriteStringParameter(MyPort, MyLogin, MyLog, parameterStruct, ref comStruct, sValue, newFingerPrint, out oldFingerPrint, true);
        }

        #endregion

        #region APCISetCacheProperties

        /// <summary>
        /// Set caching properties for a given MID to avoid loads of requests for the same things
        /// </summary>
        public ApciDef.ReturnCode APCISetCacheProperties(
            byte mid,
            ref ApciDef.CacheProperties cachePropertiesStruct)
        {
            // The cache calls are keyed by MID and need no port or login.
            return ParameterHandler.SetCacheProperties(mid, cachePropertiesStruct);
        }

        #endregion

        #region APCISetCacheMode

        public ApciDef.ReturnCode APCISetCacheMode(byte mid,
                                                      byte mode)
        {
            // mode is passed on unchanged, without any range check in this class.
            return ParameterHandler.SetCacheMode(mid, mode);
        }

        #endregion

        #region APCIClearCache

        public ApciDef.ReturnCode APCIClearCache(byte mid)
        {
            // Clearing and freeing the cache for a MID are separate handler calls.
            return ParameterHandler.ClearCache(mid);
        }

        #endregion

        #region APCIFreeCache

        public ApciDef.ReturnCode APCIFreeCache(byte mid)
        {
            // Takes only the MID, like the other cache calls.
            return ParameterHandler.FreeCache(mid);
        }
        #endregion

        #region APCIReadNumericPID

        /// <summary>
        /// Read a PID value, 
        /// </summary>
        public ApciDef.ReturnCode APCIReadNumericPID(byte mid,
                                                        ApciDb.PIDStruct pPIDStruct,
                                                        ref ApciDef.ComProps comStruct,
                                                        byte accessMethod,
                                                        double[] dValue)
        {
            // PID and PPID reads go to PidHandler with port and log; comStruct is by reference
            // here but is passed on as a plain argument.
            return PidHandler.ReadNumericPid(MyPort, MyLog, mid, pPIDStruct, comStruct, dValue);
        }

        #endregion

        #region APCIReadStringPID

        public ApciDef.ReturnCode APCIReadStringPID(byte mid,
                                                       ApciDb.PIDStruct pPIDStruct,
                                                       ref ApciDef.ComProps comStruct,
                                                       byte accessMethod,
                                                       StringBuilder value,
                                                       out byte length)
        {
            // Unlike the monitored string checks above, length here is filled by PidHandler.
            return PidHandler.ReadStringPid(MyPort, MyLog, mid, pPIDStruct, comStruct, value, out length);
        }

        #endregion

        #region APCIReadNumericPPID

        public ApciDef.ReturnCode APCIReadNumericPPID(byte mid,
                                                         ApciDb.PPIDStruct pPPIDStruct,
                                                         ref ApciDef.ComProps comStruct,
                                                         double[] dValue)
        {
            // Same route as the numeric PID read, for a PPID description.
            return PidHandler.ReadNumericPpid(MyPort, MyLog, mid, pPPIDStruct, comStruct, dValue);
        }

        #endregion

        #region APCIReadStringPPID

        public ApciDef.ReturnCode APCIReadStringPPID(byte mid,
                                                        ApciDb.PPIDStruct pPPIDStruct,
                                                        ref ApciDef.ComProps comStruct,
                                                        StringBuilder value,
                                                        out byte length)
        {
            // length is again filled by the handler.
            return PidHandler.ReadStringPpid(MyPort, MyLog, mid, pPPIDStruct, comStruct, value, out length);
        }

        #endregion

        #region APCIProgramNumericPPID

        public ApciDef.ReturnCode APCIProgramNumericPPID(byte mid,
                                                            ApciDb.PPIDStruct ppidStruct,
                                                            byte numberOfBytes,
                                                            double[] value,
                                                            ref ApciDef.ComProps pComStruct)
        {
            // The program calls receive neither port nor log, only the MID, the PPID description,
            // the value and the communication properties; numberOfBytes is passed on unchanged.
            return PidHandler.ProgramNumericPpid(mid, ppidStruct, numberOfBytes, value, ref pComStruct);
        }

        #endregion

        #region APCIProgramStringPPID

        public ApciDef.ReturnCode APCIProgramStringPPID(byte mid,
                                                           ApciDb.PPIDStruct ppidStruct,
                                                           StringBuilder value,
                                                           byte length,
                                                           ref ApciDef.ComProps pComStruct)
        {
            // The text goes to the handler with a separate length byte and is not measured here.
            return PidHandler.ProgramStringPpid(mid, ppidStruct, value, length, ref pComStruct);
        }

        #endregion

        #region APCIDisableBroadcast

        /// <summary>
        /// Disables communication from vehicle to PC.
        /// </summary>
        public ApciDef.ReturnCode APCIDisableBroadcast(byte mid,
                                                          ref ApciDef.ComProps pComStruct)
        {
            // Unlike most operations, broadcast control builds and sends its J1587 request in this
            // class instead of in a handler.
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            if (!Authorization.ENABLE_DISABLE_BROADCAST)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            var comStruct = pComStruct;

            // B000xxxxx: N10 implies an extra retry
            if (comStruct.numberOfRetries != 255)
            {
                // With one added, the stored value becomes the number of attempts: 0 gives 1
                // attempt and 2 gives 3. At 255 nothing is added, because the byte would wrap to 0
                // and the loop below would never run; 255 therefore gives 255 attempts.
                comStruct.numberOfRetries++;
            }

            // Two mailbox filters for the MID that differ only in 0x09 versus 0xE2, the two reply
            // codes handled below.
            var mailboxFilter = new MailboxFilter[2];

            mailboxFilter[0] = new MailboxFilter((ushort)mid, 0xfe, 0xac, 0x09, 0x270f);

            mailboxFilter[1] = new MailboxFilter((ushort)mid, 0xfe, 0xac, 0xe2, 0x270f);

            // A five-byte request: 0xAC, 0xFE, the MID, 0x01, and a final byte that is 0x37 here
            // and 0x36 in the enable request. It has the same layout as the reply checked below.
            var message = new J1587SendMessage(new byte[] { 0xac, 0xfe, mid, 0x01, 0x37 }, 
                                               1);

            // Starting from CommunicationTimeOut makes the loop run at least once, since retries
            // can never be 0 after the increment above.
            var repCode = ApciDef.ReturnCode.CommunicationTimeOut;
            byte retries = comStruct.numberOfRetries;
            J1587ReceiveMessage j1587RecMessage = null;

            // B000xxxxx: Retries if J1587_TIMEOUT or J1587_BAD_CHECKSUM
            while ((ApciDef.ReturnCode.CommunicationTimeOut == repCode || ApciDef.ReturnCode.NegativeResponse == repCode) && retries > 0)
            {
                // Only timeout and negative response are retried; any other code, including
                // NoError, ends the loop at once. With 3 attempts allowed, a timeout followed by
                // NoError makes two sends.
                repCode = MyPort.SendReceive(message, comStruct.sendTimeout, mailboxFilter, 2, comStruct.receiveTimeout, out j1587RecMessage);
                retries--;
            }

            // If every attempt failed, the last code from SendReceive is returned unchanged at the
            // end.
            if (ApciDef.ReturnCode.NoError == repCode)
            {
                // check that ecu returned in a valid way { 0xAC, 0xFE, <MID>, 0x01, 0x09:|0xE2 }
                if (j1587RecMessage.Length != 5)
                {
                    return ApciDef.ReturnCode.GeneralError;
                }

                // 0x09 is accepted and 0xE2 becomes NoAccess. Any other value is logged together
                // with the byte and reported as GeneralError.
                switch (j1587RecMessage.Message[4])
                {
                    case 0x09:
                        {
                            return ApciDef.ReturnCode.NoError;
                        }

                    case 0xe2:
                        {
                            return ApciDef.ReturnCode.NoAccess;
                        }

                    default:
                        {
                            // M2002 C0001 marks this place in the log; the enable path logs M2001
                            // C0001 instead.
                            MyLog.InsertUnexpectedError("M2002 C0001", j1587RecMessage.Message[4]);
                            return ApciDef.ReturnCode.GeneralError;
                        }
                }
            }

            return repCode;
        }

        #endregion

        #region APCIEnableBroadcast

        /// <summary>
        /// Enables communication after DisableBroadcast has been used.
        /// </summary>
        public ApciDef.ReturnCode APCIEnableBroadcast(byte mid,
                                                         ref ApciDef.ComProps pComStruct)
        {
            // Runs the same sequence as APCIDisableBroadcast with its own authorization flag, the
            // final request byte 0x36 and log code M2001; a change to one of the two methods
            // usually belongs in both.
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            if (!Authorization.ENABLE_ENABLE_BROADCAST)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            var comStruct = pComStruct;

            // B000xxxxx: N10 implies an extra retry
            if (comStruct.numberOfRetries != 255)
            {
                // Same wrap guard as in the disable path: 255 stays 255.
                comStruct.numberOfRetries++;
            }

            var mailboxFilter = new MailboxFilter[2];

            mailboxFilter[0] = new MailboxFilter((ushort)mid, 0xfe, 0xac, 0x09, 0x270f);

            mailboxFilter[1] = new MailboxFilter((ushort)mid, 0xfe, 0xac, 0xe2, 0x270f);

            var message = new J1587SendMessage(new byte[] { 0xac, 0xfe, mid, 0x01, 0x36 }, 
                                               1);

            var repCode = ApciDef.ReturnCode.CommunicationTimeOut;
            byte retries = comStruct.numberOfRetries;
            J1587ReceiveMessage j1587RecMessage = null;

            // Retries if timeout or negative response
            while ((ApciDef.ReturnCode.CommunicationTimeOut == repCode || ApciDef.ReturnCode.NegativeResponse == repCode) && retries > 0)
            {
                repCode = MyPort.SendReceive(message, comStruct.sendTimeout, mailboxFilter, 2, comStruct.receiveTimeout, out j1587RecMessage);
                retries--;
            }

            // Same reply check as the disable path: exactly five bytes, then the fifth byte
            // decides the result.
            if (ApciDef.ReturnCode.NoError == repCode)
            {
                // check that ecu returned in a valid way { 0xAC, 0xFE, <MID>, 0x01, 0x09:|0xE2 }
                if (j1587RecMessage.Length != 5)
                {
                    return ApciDef.ReturnCode.GeneralError;
                }

                switch (j1587RecMessage.Message[4])
                {
                    case 0x09:
                        {
                            return ApciDef.ReturnCode.NoError;
                        }

                    case 0xe2:
                        {
                            return ApciDef.ReturnCode.NoAccess;
                        }

                    default:
                        {
                            MyLog.InsertUnexpectedError("M2001 C0001", j1587RecMessage.Message[4]);
                            return ApciDef.ReturnCode.GeneralError;
                        }
                }
            }

            return repCode;
        }

        #endregion

        #region APCIEnterEOLMode

        /// <summary>
        /// Enter end of line mode.
        /// </summary>
        public ApciDef.ReturnCode APCIEnterEOLMode()
        {
            // End-of-line mode is switched on the port itself, without a MID or communication
            // properties.
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            if (!Authorization.ENABLE_ENTER_EOL_MODE)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            var rtCode1 = MyPort.EnterEOLMode();

            if (ApciDef.ReturnCode.NoError == rtCode1)
            {
                return ApciDef.ReturnCode.NoError;
            }

            // The port's code is written to the log as a number and then reported as GeneralError,
            // so the caller never sees the port's own code.
            MyLog.InsertUnexpectedError("M2013 C0001", (uint)rtCode1);

            return ApciDef.ReturnCode.GeneralError;
        }

        #endregion

        #region APCILeaveEOLMode

        public ApciDef.ReturnCode APCILeaveEOLMode()
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            if (!Authorization.ENABLE_LEAVE_EOL_MODE)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            // Mirrors APCIEnterEOLMode with its own flag and log code.
            var rtCode1 = MyPort.LeaveEOLMode();

            if (ApciDef.ReturnCode.NoError == rtCode1)
            {
                return ApciDef.ReturnCode.NoError;
            }
            MyLog.InsertUnexpectedError("M2014 C0001", (uint)rtCode1);

            return ApciDef.ReturnCode.GeneralError;
        }

        #endregion

        #region APCISetECUInNormalMode

        /// <summary>
        /// Sets the ECU of the given MID to normal mode
        /// </summary>
        public ApciDef.ReturnCode APCISetECUInNormalMode(byte mid,
                                                            ref ApciDef.ComProps pComStruct)
        {
            // An ECU is put back into normal mode by logging out of it through the shared login,
            // with the same extra attempt as broadcast control.
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            if (!Authorization.SET_ECU_IN_NORMAL_MODE)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            var comStruct = pComStruct;

            // B000xxxxx: N10 implies an extra retry
            if (comStruct.numberOfRetries != 255)
            {
                comStruct.numberOfRetries++;
            }

            // MyLogin is built in the same successful open that sets MyPort.
            return MyLogin.ExternalLogoutECU(mid, comStruct);
        }
        #endregion

        #region APCITestExecuteTest

        public ApciDef.ReturnCode APCITestExecuteTest(byte mid, ref ApciDef.ComProps pComStruct,
                                                        ApciDb.TestInfo pTestInfo,
                                                        ApciDef.Fingerprint pInFingerPrintStruct,
                                                        byte[] puchInData, byte uchInDataLength,
                                                        ref byte puchResponseCode,
                                                        out byte[] puchOutData,
                                                        ref byte puchOutDataLength)
        {
            // The caller's ref response code and output length are handed to the handler as out
            // arguments, so whatever the caller put in them is overwritten rather than read.
            return TestHandler.ExecuteTest(MyPort, MyLogin, MyLog, mid, ref pComStruct, pTestInfo,
                                            pInFingerPrintStruct, puchInData, uchInDataLength,
                                            out puchResponseCode, out puchOutData, out puchOutDataLength);
        }
        #endregion

        #region APCITestGetTestResult

        public ApciDef.ReturnCode APCITestGetTestResult(byte mid, ref ApciDef.ComProps pComStruct,
                                                           ApciDb.TestInfo pTestInfo,
                                                           ApciDef.Fingerprint pInFingerPrintStruct,
                                                           ref byte puchResponseCode,
                                                           out byte[] puchOutData,
                                                           ref byte puchOutDataLength)
        {
            // Same pattern as ExecuteTest, but without any input data.
            return TestHandler.GetTestResult(MyPort, MyLogin, MyLog, mid, ref pComStruct, pTestInfo,
                                              pInFingerPrintStruct, out puchResponseCode, out puchOutData,
                                              out puchOutDataLength);
        }

        #endregion

        #region APCITestExchangeData

        public ApciDef.ReturnCode APCITestExchangeData(byte mid, ref ApciDef.ComProps pComStruct,
                                                          byte[] puchInData, byte uchInDataLength,
                                                          out byte[] puchOutData,
                                                          ref byte puchOutDataLength)
        {
            // Exchanging data needs no login, test description or fingerprint, unlike the other
            // test calls.
            return TestHandler.ExchangeData(MyPort, MyLog, mid, ref pComStruct, puchInData, uchInDataLength, 
                                             out puchOutData, out puchOutDataLength);
        }

        #endregion

        #region APCITestControlOutput

        public ApciDef.ReturnCode APCITestControlOutput(byte mid,
                                                           ref ApciDef.ComProps pComStruct,
                                                           ApciDb.TestInfo pTestInfo,
                                                           ApciDef.Fingerprint pInFingerPrintStruct,
                                                           byte[] puchInData, byte uchInDataLength,
                                                           ref byte puchResponseCode,
                                                           out byte[] puchOutData,
                                                           ref byte puchOutDataLength)
        {
            // Same argument list and out handling as ExecuteTest, routed to ControlOutput.
            return TestHandler.ControlOutput(MyPort, MyLogin, MyLog, mid, ref pComStruct, pTestInfo,
                                               pInFingerPrintStruct, puchInData, uchInDataLength,
                                               out puchResponseCode, out puchOutData, out puchOutDataLength);
        }

        #endregion

        #region APCITestGetStatusInput

        public ApciDef.ReturnCode APCITestGetStatusInput(byte mid,
                                                            ref ApciDef.ComProps pComStruct,
                                                            ApciDb.TestInfo pTestInfo,
                                                            ApciDef.Fingerprint pInFingerPrintStruct,
                                                            byte[] puchInData, byte uchInDataLength,
                                                            ref byte puchResponseCode,
                                                            out byte[] puchOutData,
                                                            ref byte puchOutDataLength)
        {
            // Same argument list and out handling as ExecuteTest, routed to GetStatusInput.
            return TestHandler.GetStatusInput(MyPort, MyLogin, MyLog, mid, ref pComStruct, pTestInfo,
                                               pInFingerPrintStruct, puchInData, uchInDataLength, out puchResponseCode,
                                               out puchOutData, out puchOutDataLength);
        }

        #endregion

        #region APCISetModeForCode

        public ApciDef.ReturnCode APCISetModeForCode(byte mid, byte code, byte mode)
        {
            // mode is set per MID and code through the port; APCIResetAllCodes takes nothing but
            // the port.
            return TestHandler.SetModeForCode(MyPort, mid, code, mode);
        }

        #endregion

        #region APCIResetAllCodes

        public ApciDef.ReturnCode APCIResetAllCodes()
        {
            return TestHandler.ResetAllCodes(MyPort);
        }

        #endregion

        #region APCISoftReset

        public ApciDef.ReturnCode APCISoftReset(byte uchMid,
                                                   ApciDb.TestInfo pTestInfo,
                                                   ApciDef.Fingerprint pInFingerPrintStruct,
                                                   ref ApciDef.ComProps pComStruct)
        {
            // A soft reset goes through TestHandler with login and fingerprint, like the tests
            // that need them.
            return TestHandler.SoftReset(MyPort, MyLogin, MyLog, uchMid, pTestInfo,
                                          pInFingerPrintStruct, ref pComStruct);
        }

        #endregion

        #region APCIVCEGetFirstLogMID

        public ApciDef.ReturnCode APCIVCEGetFirstLogMID(ref ApciDef.VceMidStruct vceMidStr,
                                                           ref ApciDef.ComProps pComStruct,
                                                           ref byte puchCount)
        {
            // The VCE log calls get no port, log or login; only their own arguments go to
            // VceLogHandler.
            return VceLogHandler.VceGetFirstLogMid(ref vceMidStr, ref pComStruct, ref puchCount);
        }

        #endregion

        #region APCIVCEGetNextLogMID

        public ApciDef.ReturnCode APCIVCEGetNextLogMID(ref ApciDef.VceMidStruct vceMidStr)
        {
            // Takes no MID or communication properties, only the struct to fill.
            return VceLogHandler.VceGetNextLogMid(ref vceMidStr);
        }

        #endregion

        #region APCIVCEGetFirstLogData

        public ApciDef.ReturnCode APCIVCEGetFirstLogData(byte mid,
                                                            ref ApciDef.ComProps pComStruct,
                                                            uint ulArraySize,
                                                            ref ApciDef.VceLogXStruct pLogDataInfo,
                                                            out byte[] puchLogData)
        {
            // ulArraySize goes along with the out buffer, and the buffer is assigned by the
            // handler as out requires.
            return VceLogHandler.VceGetFirstLogData(mid, ref pComStruct, ulArraySize, ref pLogDataInfo, 
                                                    out puchLogData);
        }

        #endregion

        #region APCIVCEGetNextLogData

        public ApciDef.ReturnCode APCIVCEGetNextLogData(ref ApciDef.ComProps pComStruct,
                                                           uint ulArraySize,
                                                           ref ApciDef.VceLogXStruct pLogDataInfo,
                                                           out byte[] puchLogData)
        {

            // Takes no MID, unlike the first log data read.
            return VceLogHandler.VceGetNextLogData(ref pComStruct, ulArraySize, ref pLogDataInfo, 
                                                   out puchLogData);
        }

        #endregion

        #region APCISetLogCallbacks

        public ApciDef.ReturnCode APCISetLogCallbacks(
            ApciDef.LogMsgCallbackDelegate logMessage,
            ApciDef.LogUnexpectedErrorCallbackDelegate logUnexpectedError,
            ApciDef.LogInternalErrorCallbackDelegate logInternalError)
        {
            // Requires an open port. The callbacks are set on the shared MyLog, which the open
            // method creates before it checks the port.
            if (MyPort == null)
            {
                return (ApciDef.ReturnCode.PortAlreadyClosed);
            }

            MyLog.SetCallbacks(logMessage, logUnexpectedError, logInternalError);

            return (ApciDef.ReturnCode.NoError);
        }

        #endregion

        #region APCIGetInterfaceVersion

        /// <summary>
        /// Returns the interface version, 0x0B - V5100
        /// </summary>
        public ApciDef.ReturnCode APCIGetInterfaceVersion(out uint version)
        {
            // Fixed at 11, the same as 0x0B, and independent of connection state, so it can be
            // called before opening.
            version = 11;
            return (ApciDef.ReturnCode.NoError);
        }

        #endregion

        #region 'RP1210' methods

        #region APCIUseRp1210CommunicationEx

        /// <summary>
        /// Uses RP1210 to connect to a vehicle.
        /// </summary>
        public ApciDef.ReturnCode APCIUseRp1210CommunicationEx(IConnection connection, 
                                                               uint[] password, 
                                                               StringBuilder apciDllVersion,
                                                               StringBuilder rp1210DllVersion, 
                                                               StringBuilder rp1210ApiVersion, 
                                                               StringBuilder currentFwVersion, 
                                                               StringBuilder recommendedFwVersion)
        {
            // Runs in this order: read adapter settings, apply DSR handling, check the lockout,
            // check the password, check the open flag, build the port, then the log, login and
            // cache. A later failure undoes the earlier steps, and an already-open port returns
            // NoError without building anything new.
            string dllpath = null;
            string additional = null;
            string protocol = null;
            ApciDef.DsrHandling dsrHandling = ApciDef.DsrHandling.NotDefined;
            // Only a J1587 protocol yields a driver name and DSR handling; for any other protocol,
            // DSR handling stays NotDefined and dllpath stays null.
            if (connection.Protocol is SaeJ1587)
            {
                Rp1210Adapter adapter = connection.Adapter as Rp1210Adapter;
                Rp1210BAdapterSettings adapterSettings = connection.Settings.AdapterSettings as Rp1210BAdapterSettings;
                protocol = Rp1210ConnectionString.GetRp1210Name(connection.Protocol);


                SaeJ1587Settings j1587Settings = connection.Settings.CommunicationSettings as SaeJ1587Settings;

                // Without J1587 settings, DSR handling stays NotDefined.
                if (j1587Settings != null)
                {
                    dsrHandling = j1587Settings.DsrHandlingInApci;
                }
                else
                {
                    dsrHandling = ApciDef.DsrHandling.NotDefined;
                }

                if (adapterSettings != null)
                {
                    // Keeps the part of the adapter's connection string before the first ':'. A
                    // string without ':' splits into one piece, so the whole string is kept.
                    additional =
                    adapter.GetConnectionString(j1587Settings, adapterSettings).Split(new char[] { ':' })
                           .First();

                    // The driver file name is the adapter's Rp1210Name with its extension replaced
                    // by .dll, and it later decides which port class is built.
                    dllpath = Path.ChangeExtension(adapter.Rp1210Name, "dll");
                }
            }
            
            // DSR handling is applied before the lockout and password checks, so it changes even
            // when the open is then refused.
            DSRHandler.Instance().SetDsrHandling((int)dsrHandling);
            ApciDef.ReturnCode rtCode = ApciDef.ReturnCode.NoError;
            var tmppath = new StringBuilder();

            // Once a bad password has been seen, every later open is refused here before the
            // password is looked at.
            if (bBlocked)
            {
                return ApciDef.ReturnCode.SystemBlockedByUser;
            }

            #region GetPasswordByte

            bool PortAlreadyOpen = MyPort != null;

            // The password check is told whether a port is already open. Any result other than
            // NoError locks the adapter through bBlocked and is returned unchanged.
            rtCode = Authorization.SetPassword(password, PortAlreadyOpen);

            if (ApciDef.ReturnCode.NoError != rtCode)
            {
                bBlocked = true;

                return rtCode;
            }

            #endregion
            
            if (!Authorization.ENABLE_OPEN_COMMUNICATION)
            {
                return (ApciDef.ReturnCode.SystemBlockedByUser);
            }

            #region APCIUseRp1210CommunicationEx

            // Append adds to whatever the builder already holds, and this runs even when a port is
            // already open, so a repeated call adds the version again.
            apciDllVersion.Append(APCIVERSION);

            //If a port already exists then it should be closed prior to a call to this function.
            if (MyPort != null)
            {
                // An already-open port is kept and reported as success; the connection passed in
                // this time is not used.
                return ApciDef.ReturnCode.NoError;
            }
            
            tmppath.Append("J1708");

            if (protocol != null && !string.IsNullOrEmpty(protocol))
            {
                if (string.Compare(tmppath.ToString(), protocol) != 0)
                {
                    return (ApciDef.ReturnCode.NotImplemented);
                }
            }


            if (additional != null)
            {
                tmppath.Append(":");
                tmppath.Append(additional);
            }

            // The port class is chosen from the driver file name without its extension. An exact
            // match on v3puwa32 builds Port88890020. A name whose first eight characters equal
            // vcomII32 ignoring case, or a name equal to MSMQ in any case, builds PortVocomII, so
            // vcomii32x qualifies. Any other name builds PortRP1210.
            var filename = Path.GetFileNameWithoutExtension(dllpath);

            // UseAXCI always returns false, so this branch always runs.
            if (!UseAXCI())
            {
                if (filename == "v3puwa32")
                {
                    MyPort = new Port88890020(connection,
                                   rp1210DllVersion, rp1210ApiVersion, currentFwVersion, recommendedFwVersion, out rtCode);
                }
                else if (string.Compare(filename, 0, "vcomII32", 0, 8, StringComparison.OrdinalIgnoreCase) == 0 ||
                         string.Equals(filename, "MSMQ", StringComparison.OrdinalIgnoreCase))
                {

                    MyPort = new PortVocomII(connection, rp1210DllVersion, rp1210ApiVersion, currentFwVersion, recommendedFwVersion,
                                             out rtCode);
                }
                else
                {
                    MyPort = new PortRP1210(connection, out rtCode);
                }
            }

            // The log is created before the port is checked, so the failures that follow can be
            // written to it.
            MyLog = new Log();

            if (MyLog == null)
            {
                if (MyPort != null)
                {
                    if (!Convert.ToBoolean(rtCode))
                    {
                        MyPort.Close();
                    }
                }

                MyPort = null;

                return ApciDef.ReturnCode.GeneralError;
            }

            // This is logged as M2010 C0001 and reported as GeneralError.
            if (MyPort == null)
            {
                MyLog.InsertUnexpectedError("M2010 C0001");

                return ApciDef.ReturnCode.GeneralError;
            }

            // Convert.ToBoolean is true for any nonzero code from the port constructor. The port
            // reference is then dropped and the constructor's code is returned as it is.
            if (Convert.ToBoolean(rtCode))
            {
                MyPort = null;

                return rtCode;
            }

            // The login is built on the finished port, so it has to come after the port checks.
            MyLogin = new Login(MyPort);

            if (MyLogin == null)
            {
                MyPort.Close();

                MyPort = null;

                MyLog.InsertUnexpectedError("M2010 C0002");

                return ApciDef.ReturnCode.GeneralError;
            }

            // If the parameter cache cannot start, the login and port are dropped again so the
            // adapter counts as closed; the log stays so the error can be recorded.
            if (!ParameterHandler.InitCache())
            {
                MyLogin.Dispose();

                MyLogin = null;

                MyPort.Close();

                MyPort = null;

                MyLog.InsertUnexpectedError("M2010 C0002");

                return ApciDef.ReturnCode.GeneralError;

            }

            // Reads the communication status once with clear set to 0, then discards it before
            // reporting success.
            ApciDef.ComStatus stat = new ApciDef.ComStatus();
            DSRHandler.Instance().GetCommunicationStatus(0, ref stat);

            return ApciDef.ReturnCode.NoError;
            #endregion
        }

        #endregion

        #region UseAXCI (use Authexpert or Vectprints AXCI component)
        /// <summary>
        /// Always returns false, so the AXCI path is never taken and one of the three port classes
        /// is always built.
        /// </summary>
        private bool UseAXCI()
        {
            bool bReturnValue = false;

            return bReturnValue;
        }
        #endregion

        #endregion
    }
}
